namespace Spark.Models
{
    /// <summary>
    /// A client's key pair, as Repository.IAuthenticate and IClientKeys hand it around; no code
    /// reads its parts.
    /// </summary>
    public class ClientKey
    {
    }
}
