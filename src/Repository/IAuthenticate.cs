/*
 * Defines how a ClientKey is found and validated by client ID and secret. It also covers checking,
 * deleting and inserting tokens per CompanyID, and building a token string.
 */
using Spark.Models;
using System;

namespace Spark.Repository
{
    public interface IAuthenticate
    {
        ClientKey GetClientKeysDetailsbyCLientIDandClientSecert(string clientID, string clientSecert);
        bool ValidateKeys(ClientKey ClientKeys);
        bool IsTokenAlreadyExists(Guid CompanyID);
        int DeleteGenerateToken(Guid CompanyID);
        int InsertToken(TokensManager token);
        string GenerateToken(ClientKey ClientKeys, DateTime IssuedOn);
    }
}
