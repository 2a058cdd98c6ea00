/*
 * Reads the full DanhMucBenhVien collection from MongoDB. Each method builds its own client from
 * Settings.MongoUrl, takes the database named in that URL through the GetServer API, and loads
 * every document into a list. On any exception both methods return null rather than throwing, so
 * callers must check for null as well as for an empty list.
 */
using MDB;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Spark.Models
{
    public class DanhMucBenhVienModel
    {
        /// <summary>
        /// Instance variant that passes the caught exception to LogError before returning null.
        /// </summary>
        public List<DanhMucBenhVien> LoadALL()
        {
            try
            {
                var url = new MongoUrl(Settings.MongoUrl);
                var client = new MongoClient(url);
                var database = client.GetServer().GetDatabase(url.DatabaseName);
                return database.GetCollection<DanhMucBenhVien>("DanhMucBenhVien").FindAll().ToList();
            }
            catch (Exception ex)
            {
                this.LogError(ex);
            }
            return null;
        }

        /// <summary>
        /// Static variant that discards the exception without logging it and returns null.
        /// </summary>
        public static IEnumerable<DanhMucBenhVien> ListDanhMucBenhVien()
        {
            try
            {
                var url = new MongoUrl(Settings.MongoUrl);
                var client = new MongoClient(url);
                var database = client.GetServer().GetDatabase(url.DatabaseName);
                return database.GetCollection<DanhMucBenhVien>("DanhMucBenhVien").FindAll().ToList();
            }
            catch (Exception)
            {
                return null;
            }
        }

    }
}
