using System.Web.Http;

namespace Spark
{
    /// <summary>
    /// The Web API configuration of the application: Application_Start and the tests call Register.
    /// </summary>
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.MapHttpAttributeRoutes();
            config.Routes.MapHttpRoute("ActionApi", "api/{controller}/{action}");
            config.Routes.MapHttpRoute("Files", "Files/{action}/{*PathFile}", new { controller = "Files" });
            config.Formatters.Remove(config.Formatters.XmlFormatter);
        }
    }
}
