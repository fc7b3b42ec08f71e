<%@ WebService Language="C#" Class="ODataSample.WebService" %>
