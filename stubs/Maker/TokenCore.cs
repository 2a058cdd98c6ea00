// Stand-in for the maker's token library (namespaces Inventec.Token.Core and Inventec.Core; the code
// also names it Renvelio), which no registry serves: the token that the access-control service
// answers, in the envelope it answers with.
using System;

namespace Inventec.Token.Core
{
    public class TokenData
    {
        public string TokenCode { get; set; }
        public DateTime ExpireTime { get; set; }
        // The user the token was issued to: the controllers store the whole entry as the user of
        // their tracking records.
        public string LoginName { get; set; }
    }
}

namespace Inventec.Core
{
    public class ApiResultObject<T>
    {
        public T Data { get; set; }
    }
}
