/*
 * Subclasses the SDK Output, adding only the JsonObject attribute.
 */
using Newtonsoft.Json;
using System;

namespace Spark.Models
{
    [JsonObject]
    public class Output1 : MedilinkHL7.SDK.Output
    {
    }
}
