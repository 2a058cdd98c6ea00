/*
 * ASP.NET Core middleware that issues JWT access tokens. Invoke sends every other path to the next
 * middleware. At the configured path it rejects anything but a form POST with 400, then
 * GenerateToken reads the credentials and GetIdentity looks up a matching Account in MongoDB. The
 * resulting claims are signed into a token returned as JSON. TokenProviderOptions supplies the
 * path, lifetime and signing credentials, read once in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Filters;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using Microsoft.Extensions.Options;
using Spark.Models;
using FendavexDatabases;

namespace Spark.Provider
{
    public class TokenProviderMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly TokenProviderOptions _options;

        public TokenProviderMiddleware(
            RequestDelegate next,
            IOptions<TokenProviderOptions> options)
        {
            _next = next;
            _options = options.Value;
        }

        /// <summary>
        /// The path comparison is ordinal, so "/Token" does not match the default "/token" and
        /// falls through. The method check is case-sensitive, so "post" gets 400.
        /// </summary>
        public Task Invoke(HttpContext context)
        {
            // If the request path doesn't match, skip
            if (!context.Request.Path.Equals(_options.Path, StringComparison.Ordinal))
            {
                return _next(context);
            }

            // Request must be POST with Content-Type: application/x-www-form-urlencoded
            if (!context.Request.Method.Equals("POST")
               || !context.Request.HasFormContentType)
            {
                context.Response.StatusCode = 400;
                return context.Response.WriteAsync("Bad request.");
            }

            return GenerateToken(context);
        }
        private async Task GenerateToken(HttpContext context)
        {
            // A missing field converts to null, and repeated fields join with commas.
            var username = context.Request.Form["username"];
            var password = context.Request.Form["password"];

            var identity = await GetIdentity(username, password);           
            if (identity == null)
            {
                context.Response.StatusCode = 400;
                await context.Response.WriteAsync("Invalid username or password.");
                return;
            }

            // notBefore and expires share one timestamp, so the default one-day Expiration gives
            // exactly 86400 seconds, the same figure sent as expires_in. No issuer or audience is
            // set.
            var now = DateTime.UtcNow;
            var jwt = new JwtSecurityToken(
                issuer: null,
                audience: null,
                claims: identity.Claims,
                notBefore: now,
                expires: now.Add(_options.Expiration),
                signingCredentials: _options.SigningCredentials);
            var encodedJwt = new JwtSecurityTokenHandler().WriteToken(jwt);
            var response = new
            {
                access_token = encodedJwt,
                expires_in = (int)_options.Expiration.TotalSeconds
            };

            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync(JsonConvert.SerializeObject(response, new JsonSerializerSettings { Formatting = Newtonsoft.Json.Formatting.Indented }));
        }

        private Task<ClaimsIdentity> GetIdentity(string mail, string password)
        {
            // A form without the username field has no e-mail to look up.
            if (mail == null)
                return Task.FromResult<ClaimsIdentity>(null);
            // The stored Password must hold the Database.EnCode form of the password. The e-mail
            // match ignores case by lowering both sides, and the first match wins.
            var pass = Database.EnCode(password);
            var url = new MongoUrl(Settings.MongoUrl);
            var client = new MongoClient(url);
            var server = client.GetServer();
            var database = server.GetDatabase(url.DatabaseName);
            var accounts = database.GetCollection<Account>("Account");
            var account = accounts.AsQueryable().Where(w => (w.Email.ToLower() == mail.ToLower() && w.Password == pass)).FirstOrDefault();
            if (account == null)
                return Task.FromResult<ClaimsIdentity>(null);

            IList<System.Security.Claims.Claim> claims = new List<System.Security.Claims.Claim>();

            claims.Add(new System.Security.Claims.Claim(System.Security.Claims.ClaimTypes.NameIdentifier, account.Email, null, "LOCAL AUTHORITY", "Provider"));


            // The e-mail serves as both NameIdentifier and Username, and the Name claim carries a
            // trailing space.
            claims.Add(new System.Security.Claims.Claim(System.Security.Claims.ClaimTypes.Name, account.HoVaTen + " ", null, "LOCAL AUTHORITY", "Provider"));

            claims.Add(new System.Security.Claims.Claim("Username", account.Email));
            // The lookup runs synchronously; only the result is wrapped in a completed task.
            return Task.FromResult(new ClaimsIdentity(claims, "Bearer"));
        }


    }
    public class TokenProviderOptions
    {
        public string Path { get; set; } = "/token";
        public TimeSpan Expiration { get; set; } = TimeSpan.FromDays(1);
        public SigningCredentials SigningCredentials { get; set; }

    }


}
