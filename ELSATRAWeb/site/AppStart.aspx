<%@ Page Language="C#" AutoEventWireup="true" Inherits="ELSATRAAppStart" %>
