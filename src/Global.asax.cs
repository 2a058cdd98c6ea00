using System;
using System.IO;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;

namespace Spark
{
    public class WebApiApplication : HttpApplication
    {
        private static DateTime started;

        protected void Application_Start()
        {
            started = DateTime.UtcNow;
            GlobalConfiguration.Configure(WebApiConfig.Register);
            // The MVC pages; MVC's own controller factory creates HomeController on Settings.MongoUrl.
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}", new { controller = "Home", action = "Index" });
            DependencyResolver.SetResolver(type => type == typeof(Controllers.HomeController) ? new Controllers.HomeController(Settings.MongoUrl) : null, type => new object[0]);
        }

        // IIS restarts the application when Web.config changes; Mono does not when the application saves it
        // (HomeController.SaveCauHinh), so the restart that brings in the new settings comes once the answer is sent.
        protected void Application_EndRequest()
        {
            if (File.GetLastWriteTimeUtc(Server.MapPath("~/Web.config")) <= started) return;
            Response.Flush();
            HttpRuntime.UnloadAppDomain();
        }
    }
}
