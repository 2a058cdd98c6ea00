using System;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;
using Spark.Service;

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
            config.Routes.MapHttpRoute("Token", Provider.TokenProviderHandler.Options.Path.TrimStart('/'), null, null, new Provider.TokenProviderHandler());
            config.Formatters.Remove(config.Formatters.XmlFormatter);
            config.Services.Replace(typeof(IHttpControllerActivator), new ControllerActivator());
        }

        /// <summary>
        /// Creates a controller whose constructor takes the FHIR engine's service with one on
        /// Settings.MongoUrl, and any other controller as Web API does.
        /// </summary>
        private class ControllerActivator : IHttpControllerActivator
        {
            private readonly IHttpControllerActivator defaultActivator = new DefaultHttpControllerActivator();

            public IHttpController Create(HttpRequestMessage request, HttpControllerDescriptor descriptor, Type type)
            {
                var constructor = type.GetConstructor(new[] { typeof(IFhirService) });
                return constructor == null
                    ? defaultActivator.Create(request, descriptor, type)
                    : (IHttpController)constructor.Invoke(new object[] { new FhirService(Settings.MongoUrl) });
            }
        }
    }
}
