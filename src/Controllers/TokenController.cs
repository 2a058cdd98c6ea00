/*
 * Creates a new random token key with a one-day lifetime on each GET call; nothing is stored here.
 */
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
                // Two GUID strings of 36 characters each give 72 characters, hence 72 UTF-8 bytes
                // and a 96-character Base64 TokenKey.
                string key = Guid.NewGuid().ToString() + Guid.NewGuid().ToString();
                byte[] keyBytes = Encoding.UTF8.GetBytes(key);
                Spark.Models.TokensManager tokensManager = new Spark.Models.TokensManager()
                {
                    TokenKey = Convert.ToBase64String(keyBytes),
                    CreatedOn = DateTime.Now,
                    ExpiresOn = DateTime.Now.AddDays(1),                   
                };
                return tokensManager;
            }
            catch (Exception)
            {
                // On any exception an empty TokensManager with default values is returned instead
                // of an error.
                return new Models.TokensManager();
            }
          
        }
      
    }
}
