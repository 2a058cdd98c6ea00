<%@ Application Codebehind="Global.asax.cs" Inherits="Spark.WebApiApplication" Language="C#" %>
