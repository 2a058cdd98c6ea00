using System.Web.Http;
using PHR.DataAccess.ADO;

namespace Spark.Controllers
{
    public partial class EHRController : ApiController
    {
        /// <summary>The DHTH insert layer, on the PHR database of the province GetConnectionStringPHR picks.</summary>
        private DataAction _DataAction => new DataAction(GetConnectionStringPHR);
    }
}
