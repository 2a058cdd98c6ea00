// Stands in for the CDA document classes of the maker's HL7 SDK (MedilinkHL7.SDK.Xml.Cda): the members
// the code reads, and every other member of a posted document kept as it came, in JSON and in Mongo.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MedilinkHL7.SDK.Xml.Cda
{
    /// <summary>
    /// An element of a CDA document. ExtraElements holds the members that no property names, as plain
    /// values (dictionaries, lists, strings, numbers), so that Newtonsoft.Json and MongoDB.Bson (by its
    /// ExtraElements naming convention) both write them back as they came.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public abstract class CdaElement
    {
        [JsonExtensionData]
        public IDictionary<string, object> ExtraElements { get; set; }

        [OnDeserialized]
        private void KeepPlain(StreamingContext context)
        {
            foreach (var name in ExtraElements?.Keys.ToList() ?? new List<string>())
                ExtraElements[name] = Plain(ExtraElements[name]);
        }

        private static object Plain(object value) =>
            value is JObject o ? o.Properties().ToDictionary(p => p.Name, p => Plain(p.Value))
            : value is JArray a ? a.Select(Plain).ToList()
            : value is JValue v ? v.Value
            : value;
    }

    /// <summary>An instance identifier: extension within the namespace root.</summary>
    public class II : CdaElement
    {
        public string extension { get; set; }
    }

    public class POCD_HD000040ClinicalDocument : CdaElement
    {
        public II id { get; set; }
        public POCD_HD000040Custodian custodian { get; set; }
    }

    public class POCD_HD000040Custodian : CdaElement
    {
        public POCD_HD000040AssignedCustodian assignedCustodian { get; set; }
    }

    public class POCD_HD000040AssignedCustodian : CdaElement
    {
        public POCD_HD000040CustodianOrganization representedCustodianOrganization { get; set; }
    }

    public class POCD_HD000040CustodianOrganization : CdaElement
    {
        public II[] id { get; set; }
    }
}
