using System;
using Hl7.Fhir.Model;
using Hl7.Fhir.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Spark.Models
{
    /// <summary>
    /// Reads and writes a FHIR resource in its FHIR JSON form: the resources of the FHIR model are
    /// read-only dictionaries to Json.NET, which can't fill them.
    /// </summary>
    public class FhirResourceConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => typeof(Resource).IsAssignableFrom(objectType);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            var dates = reader.DateParseHandling;
            reader.DateParseHandling = DateParseHandling.None; // FHIR dates and times stay as written
            var json = JToken.Load(reader).ToString();
            reader.DateParseHandling = dates;
            return new FhirJsonParser().Parse(json, objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
            writer.WriteRawValue(new FhirJsonSerializer().SerializeToString((Resource)value));
    }
}
