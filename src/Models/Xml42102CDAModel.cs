/*
 * Upload form model for a 4210 XML file and a CDA XML file. Each file has a path string and an
 * uploaded file; MVC binds the uploaded file from the multipart form field with the same name.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace Spark.Models
{
    public class Xml42102CDAModel
    {
        [DisplayName("File 4210")]
        public string PathFileXML4210 { get; set; }

        [DataType(DataType.Upload)]
        public HttpPostedFileBase ThongTinFile { get; set; }

        [DisplayName("File CDA xml")]
        public string PathFileCDAXML { get; set; }

        [DataType(DataType.Upload)]
        public HttpPostedFileBase ThongTinFileCDA { get; set; }

    }
}
