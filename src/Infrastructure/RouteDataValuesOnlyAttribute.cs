/*
 * Marks a Web API controller so that its per-controller configuration replaces the value provider
 * factories with a single route-data factory. Simple action parameters then bind only from route
 * values.
 */
using System;
using System.Web.Http.Controllers;

namespace Spark.Infrastructure
{
    public class RouteDataValuesOnlyAttribute : Attribute, IControllerConfiguration
    {
        public void Initialize(HttpControllerSettings controllerSettings,
                               HttpControllerDescriptor controllerDescriptor)
        {
            controllerSettings.Services.Replace(typeof(System.Web.Http.ValueProviders.ValueProviderFactory),
                            new System.Web.Http.ValueProviders.Providers.RouteDataValueProviderFactory());
        }
    }
}
