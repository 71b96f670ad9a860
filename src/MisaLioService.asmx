<%@ WebService Language="C#" Class="MisaLio.MisaLioService" %>
