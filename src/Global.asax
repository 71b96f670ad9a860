<%@ Application Inherits="MisaLio.Global" Language="C#" %>
