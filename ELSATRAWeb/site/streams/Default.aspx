<%@ Page Language="C#" AutoEventWireup="true" Inherits="streams_Default" %>
