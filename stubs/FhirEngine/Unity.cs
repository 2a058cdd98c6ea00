// Stand-in for Unity's (Microsoft.Practices.Unity) InjectionConstructor attribute, which is not
// served: a plain marker. Spark.WebApiConfig's controller activator creates such controllers.
using System;

namespace Microsoft.Practices.Unity
{
    [AttributeUsage(AttributeTargets.Constructor)]
    public sealed class InjectionConstructorAttribute : Attribute
    {
    }
}
