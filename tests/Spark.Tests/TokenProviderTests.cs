/*
 * Seeds accounts straight into the MongoDB "Account" collection, then posts form credentials to
 * the token endpoint and checks the answer. A correct login must return a signed JWT that lasts
 * one day and carries the account's email and name as claims. A wrong password or a GET must
 * return 400 with a fixed message.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Text;
using FendavexDatabases;
using Microsoft.IdentityModel.Tokens;
using MongoDB.Driver;
using Newtonsoft.Json.Linq;
using Spark.Models;
using Xunit;

namespace Spark.Tests
{
    public class TokenProviderTests
    {
        private static string Seed(string password)
        {
            // A fresh address on each call keeps seeded accounts from clashing, and the "N" format
            // gives 32 hex digits with no hyphens.
            var email = Guid.NewGuid().ToString("N") + "@Spark.vn";
            var url = new MongoUrl(Settings.MongoUrl);
            new MongoClient(url).GetServer().GetDatabase(url.DatabaseName).GetCollection<Account>("Account")
                .Insert(new Account { ID = Guid.NewGuid(), Email = email, HoVaTen = "Nguyễn Văn An", Password = Database.EnCode(password) });
            return email;
        }

        private static HttpResponseMessage Post(string username, string password) => Api.Send(HttpMethod.Post, "token",
            new FormUrlEncodedContent(new Dictionary<string, string> { ["username"] = username, ["password"] = password }));

        [Fact]
        public void Post_AnswersASignedTokenOfADayWithTheAccountsClaims()
        {
            var email = Seed("matkhau1");

            // Lowercasing turns "@Spark.vn" into "@spark.vn", yet the NameIdentifier claim must
            // still equal the stored mixed-case address, so the test requires a login that ignores
            // case.
            var answer = JObject.Parse(Post(email.ToLower(), "matkhau1").Content.ReadAsStringAsync().Result);

            // 86400 seconds is 24 × 60 × 60, one day.
            Assert.Equal(86400, (int)answer["expires_in"]);
            // Only the signature and lifetime are checked, using the UTF-8 bytes of the configured
            // key, and ValidateToken throws if either fails.
            var user = new JwtSecurityTokenHandler().ValidateToken((string)answer["access_token"], new TokenValidationParameters
            {
                ValidateIssuer = false,
                ValidateAudience = false,
                IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Settings.TokenSigningKey))
            }, out var token);
            Assert.Equal(email, user.FindFirst(ClaimTypes.NameIdentifier).Value);
            Assert.Equal("Nguyễn Văn An ", user.FindFirst(ClaimTypes.Name).Value);
            Assert.Equal(TimeSpan.FromDays(1), token.ValidTo - token.ValidFrom);
        }

        [Fact]
        public void Post_WithAWrongPassword_AnswersInvalid()
        {
            var response = Post(Seed("matkhau1"), "matkhau2");

            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal("Invalid username or password.", response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void Get_AnswersBadRequest()
        {
            var response = Api.Send(HttpMethod.Get, "token");

            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal("Bad request.", response.Content.ReadAsStringAsync().Result);
        }
    }
}
