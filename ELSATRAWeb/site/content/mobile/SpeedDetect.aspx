<%@ Page Language="C#" AutoEventWireup="true" Inherits="content_mobile_SpeedDetect" %>
