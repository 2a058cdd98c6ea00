// Stand-in for the maker's HL7 SDK MedilinkHL7.SDK (also named FendavexHL7.SDK; not served by any
// registry): Output, the answer of the PACS, HIS and EHR actions, and UnitOfWork, the scope the
// XPO queries run in.
using System;

namespace MedilinkHL7.SDK
{
    public class Output
    {
        public bool Success { get; set; }
        public Exception Error { get; set; }
        public string Message { get; set; }
        public object Data { get; set; }
    }

    /// <summary>A scope of database work; the callers work through an XPO session of their own inside it.</summary>
    public class UnitOfWork : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
