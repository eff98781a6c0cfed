<%@ Application Inherits="NetUFO.View.Global" %>
