using System.Configuration;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace Spark.Tests
{
    internal static class TestConfiguration
    {
        /// <summary>
        /// Under Mono the first use of System.Web.Hosting (Entity Framework and the controllers make
        /// it) hands ConfigurationManager to ASP.NET's configuration, which outside a host has no
        /// appSettings; the tests keep reading their own configuration, src/Web.config.
        /// </summary>
        [ModuleInitializer]
        internal static void Keep()
        {
            var field = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            var own = field?.GetValue(null);
            if (own == null) return;
            _ = System.Web.Hosting.HostingEnvironment.IsHosted;
            field.SetValue(null, own);
        }
    }
}
