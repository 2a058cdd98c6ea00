using Newtonsoft.Json;
using System;

namespace Spark.Models
{
    [JsonObject]
    public class Output1
    {
        public bool Success { get; set; }
        public Exception Error { get; set; }
        public object Data { get; set; }
    }
}
