// Stand-in for the Spark FHIR engine's small types that the controllers call (the engine is not
// served): Key, FhirResponse, ConditionalHeaderParameters, GetParameter, FhirParameterParser.
using System.Linq;
using System.Net;
using System.Net.Http;
using Hl7.Fhir.Model;

namespace Spark.Engine.Core
{
    /// <summary>A resource's type and id.</summary>
    public class Key
    {
        public string TypeName { get; private set; }
        public string ResourceId { get; private set; }

        public static Key Create(string type, string id) => new Key { TypeName = type, ResourceId = id };
    }

    /// <summary>The engine's answer: a status and the resource (a Bundle for a search).</summary>
    public class FhirResponse
    {
        public FhirResponse(HttpStatusCode statusCode, Resource resource = null)
        {
            StatusCode = statusCode;
            Resource = resource;
        }

        public HttpStatusCode StatusCode { get; private set; }
        public Resource Resource { get; private set; }
    }

    /// <summary>The conditional headers of a request; this stand-in reads resources unconditionally.</summary>
    public class ConditionalHeaderParameters
    {
        public ConditionalHeaderParameters(HttpRequestMessage request) { }
    }
}

namespace Spark.Engine.Extensions
{
    public static class HttpRequestExtensions
    {
        /// <summary>The first value of a query parameter, null when it is absent.</summary>
        public static string GetParameter(this HttpRequestMessage request, string name) =>
            request.GetQueryNameValuePairs().Where(p => p.Key == name).Select(p => p.Value).FirstOrDefault();
    }
}

namespace Spark.Engine.Utility
{
    public static class FhirParameterParser
    {
        public static int? ParseIntParameter(string value) => int.TryParse(value, out var result) ? result : (int?)null;
    }
}
