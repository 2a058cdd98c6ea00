using System;
using System.Text;
using System.Web.Http;


 
namespace Spark.Controllers
{
    public class TokenController: ApiController
    {
        [Route("api/Token/Get")]
        [HttpGet]
        public Spark.Models.TokensManager Get([FromUri]string Email,[FromUri] string Password)
        {
            try
            {
                string realm = Guid.NewGuid().ToString() + Guid.NewGuid().ToString();
                byte[] realmBytes = Encoding.UTF8.GetBytes(realm);
                Spark.Models.TokensManager tokensManager = new Spark.Models.TokensManager()
                {
                    TokenKey = Convert.ToBase64String(realmBytes),
                    CreatedOn = DateTime.Now,
                    ExpiresOn = DateTime.Now.AddDays(1),                   
                };
                return tokensManager;
            }
            catch (Exception)
            {
                return new Models.TokensManager();
            }
          
        }
      
    }
}
