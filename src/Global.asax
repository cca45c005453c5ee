<%@ Application Inherits="DaltaRix.MvcApplication" Language="C#" %>
