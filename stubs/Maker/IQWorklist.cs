// Stand-in for the worklist part of the maker's HL7 SDK, MedilinkHL7.SDK.IQWorklist (not served by
// any registry): SendRequest hands a request for an imaging study to the worklist listener of the
// imaging devices at an address and port. The request goes over TCP as one line of JSON; the
// listener answers one line, the id under which it keeps the request.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;

namespace MedilinkHL7.SDK.IQWorklist
{
    /// <summary>A request for an imaging study of a patient.</summary>
    public class ThongTinYeuCau
    {
        /// <summary>The master patient id.</summary>
        public string MaMS { get; set; }
        public string PatientID { get; set; }
        public string PatientName { get; set; }
        public string PatientSex { get; set; }
        /// <summary>The birth date, written dd/MM/yyyy.</summary>
        public string NgaySinh { get; set; }
        /// <summary>The kind of device asked for (CT, MR, US, DX, ...).</summary>
        public string Modality { get; set; }
    }

    public class SendRequest
    {
        /// <summary>Sends the request to the listener; Data of the answer is the id it keeps it under.</summary>
        public Output SendRequestToCloud(ThongTinYeuCau thongTinYeuCau, string ipListener, int portListener)
        {
            using (var client = new TcpClient(ipListener, portListener))
            using (var stream = client.GetStream())
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true })
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                writer.WriteLine(JsonConvert.SerializeObject(thongTinYeuCau));
                var id = reader.ReadLine();
                return string.IsNullOrEmpty(id)
                    ? new Output { Success = false, Error = new Exception("The worklist listener did not acknowledge the request") }
                    : new Output { Success = true, Data = id };
            }
        }
    }
}
