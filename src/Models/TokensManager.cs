/*
 * Token record with issue, expiry and creation times and the owner's email. It carries both a
 * MongoDB key (_id) and Data Annotations keys ([Table] and [Key] on TokenID), so the same class
 * can serve either store.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace Spark.Models
{
    [Table("TokensManager")]
    public class TokensManager
    {
        [BsonId]
        public ObjectId _id { get; set; }

        /// <summary>
        /// Primary key for the [Table] mapping; _id above is the separate MongoDB key.
        /// </summary>
        [Key]
        public Guid TokenID { get; set; }

        public string TokenKey { get; set; }

        public DateTime IssuedOn { get; set; }

        public DateTime ExpiresOn { get; set; }

        public DateTime CreatedOn { get; set; }
        /// <summary>
        /// thông tin email
        /// </summary>
        public string Email { get; set; }
    }
}
