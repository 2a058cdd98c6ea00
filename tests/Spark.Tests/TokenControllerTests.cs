/*
 * Checks that the token API issues a different token on each call and that each token expires one
 * day after it was created.
 */
using System;
using Xunit;

namespace Spark.Tests
{
    public class TokenControllerTests
    {
        [Fact]
        public void Get_IssuesAFreshTokenValidForADay()
        {
            var first = Api.Get("api/Token/Get?Email=a@b.vn&Password=x");
            var second = Api.Get("api/Token/Get?Email=a@b.vn&Password=x");

            // The same credentials sent twice must still give two different keys.
            Assert.NotEqual((string)first["TokenKey"], (string)second["TokenKey"]);
            var created = (DateTime)first["CreatedOn"];
            Assert.InRange(DateTime.Now - created, TimeSpan.Zero, TimeSpan.FromMinutes(1));
            Assert.Equal(created.AddDays(1), (DateTime)first["ExpiresOn"], TimeSpan.FromSeconds(1));
        }
    }
}
