<%@ WebService Class="NetUFO.View.WebServices" %>
