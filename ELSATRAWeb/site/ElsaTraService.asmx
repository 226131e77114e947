<%@ WebService Language="C#" Class="_30WebService" %>
