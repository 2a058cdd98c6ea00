using System.Configuration;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xunit;

// Mono lets other threads run the tests' code while this module's initializer still runs, so the
// tests run one at a time (they also share the data folder).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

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
        /// appSettings; the tests keep reading their own configuration, src/Web.config. And as
        /// ASP.NET does before the application starts, the SQL Server stand-in registers its factory.
        /// </summary>
        [ModuleInitializer]
        internal static void Keep()
        {
            var field = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            var own = field?.GetValue(null);
            if (own == null) return;
            _ = System.Web.Hosting.HostingEnvironment.IsHosted;
            field.SetValue(null, own);
            SqlServer.SqlServerFactory.Register();
        }
    }
}
