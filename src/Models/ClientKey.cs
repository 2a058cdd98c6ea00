using System;

namespace Spark.Models
{
    /// <summary>
    /// A client's key pair, as Repository.IAuthenticate and IClientKeys hand it around.
    /// </summary>
    public class ClientKey
    {
        public Guid UserID { get; set; }
        public string ClientID { get; set; }
        public string ClientSecert { get; set; }
    }
}
