/*
 * Defines client credential handling per UserID: checking for and fetching a ClientKey, generating
 * an ID and secret through out parameters, and saving or updating them.
 */
using Spark.Models;
using System;

namespace Spark.Repository
{
    public interface IClientKeys
    {
        bool IsUniqueKeyAlreadyGenerate(Guid UserID);
        void GenerateUniqueKey(out string ClientID, out string ClientSecert);
        int SaveClientIDandClientSecert(ClientKey ClientKeys);
        int UpdateClientIDandClientSecert(ClientKey ClientKeys);
        ClientKey GetGenerateUniqueKeyByUserID(Guid UserID);
    }
}
