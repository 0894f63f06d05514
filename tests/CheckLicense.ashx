<%@ WebHandler Language="C#" Class="SeldeRio.CheckLicense" %>
