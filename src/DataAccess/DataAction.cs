using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Cda2Fhir.Core.Models.EHRDataPHR;
using Cda2Fhir.Core.Models.PHRHSSK_TT_LUC_SINH;

namespace PHR.DataAccess.ADO
{
    /// <summary>
    /// The DHTH insert layer over a province's PHR database, whose connection string (ADO or Entity
    /// Framework form) the given function answers for a MaTinhThanhSoYTe (the default PHR database for none).
    /// </summary>
    public class DataAction
    {
        public DataAction(Func<string, string> connectionStringPHR)
        {
            PHRDHTH_HSSK_CN = new PHRDHTH_HSSK_CN(connectionStringPHR);
            PHRDHTH_HSSK_TT_LUC_SINH = new PHRDHTH_HSSK_TT_LUC_SINH(connectionStringPHR);
        }

        public PHRDHTH_HSSK_CN PHRDHTH_HSSK_CN { get; }
        public PHRDHTH_HSSK_TT_LUC_SINH PHRDHTH_HSSK_TT_LUC_SINH { get; }
    }

    public class PHRDHTH_HSSK_CN : PHRDHTH
    {
        public PHRDHTH_HSSK_CN(Func<string, string> connectionStringPHR) : base(connectionStringPHR) { }

        /// <summary>
        /// Writes the person (tied to the record's HOSOSUCKHOEID), the record and, when it has its
        /// HOSOSUCKHOEID, the body; answers their new ids in that order.
        /// </summary>
        public Task<List<string>> InsertHSSK_CNSAsync(HSSK_LINK_HSSK_CN link, HSSK_CN cn, HSSK_CN_BODY body,
            string ApplicationCode, string MaTinhThanhSoYTe, string token, string apiName) =>
            InsertAsync(ApplicationCode, MaTinhThanhSoYTe, token, apiName,
                ("DHTH_HSSK_LINK_HSSK_CN", cn.HOSOSUCKHOEID, link),
                ("DHTH_HSSK_CN", cn.HOSOSUCKHOEID, cn),
                ("DHTH_HSSK_CN_BODY", body.HOSOSUCKHOEID, body));
    }

    public class PHRDHTH_HSSK_TT_LUC_SINH : PHRDHTH
    {
        public PHRDHTH_HSSK_TT_LUC_SINH(Func<string, string> connectionStringPHR) : base(connectionStringPHR) { }

        /// <summary>Writes the newborn and the birth, each when it has its HOSOSUCKHOEID; answers their new ids.</summary>
        public Task<List<string>> InsertHSSK_TT_LUC_SINHSAsync(EHR.DataService.HSSK_TAM_THOI_BE_MOI_SINH beMoiSinh, HSSK_TT_LUC_SINH lucSinh,
            string ApplicationCode, string MaTinhThanhSoYTe, string token, string apiName) =>
            InsertAsync(ApplicationCode, MaTinhThanhSoYTe, token, apiName,
                ("DHTH_HSSK_TAM_THOI_BE_MOI_SINH", beMoiSinh.HOSOSUCKHOEID, beMoiSinh),
                ("DHTH_HSSK_TT_LUC_SINH", lucSinh.HOSOSUCKHOEID, lucSinh));
    }

    public abstract class PHRDHTH
    {
        private readonly Func<string, string> connectionStringPHR;

        protected PHRDHTH(Func<string, string> connectionStringPHR)
        {
            this.connectionStringPHR = connectionStringPHR;
        }

        /// <summary>
        /// Inserts, in one transaction, one row per part that has a HOSOSUCKHOEID: a new ID, the
        /// HOSOSUCKHOEID, each text field (a block's as BLOCK_FIELD), who sent it (the start of
        /// its token), by which API and when. Answers the new ids, or null when the province has
        /// no PHR database.
        /// </summary>
        protected async Task<List<string>> InsertAsync(string ApplicationCode, string MaTinhThanhSoYTe, string token, string apiName,
            params (string Table, string HOSOSUCKHOEID, object Part)[] rows)
        {
            var connectionString = connectionStringPHR(MaTinhThanhSoYTe);
            if (string.IsNullOrEmpty(connectionString)) return null;
            // An Entity Framework connection string carries the database's own one inside.
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            if (builder.TryGetValue("provider connection string", out var provider)) connectionString = (string)provider;
            var ids = new List<string>();
            using (var connection = DbProviderFactories.GetFactory("System.Data.SqlClient").CreateConnection())
            {
                connection.ConnectionString = connectionString;
                await connection.OpenAsync();
                using (var transaction = connection.BeginTransaction())
                {
                    foreach (var row in rows.Where(r => !string.IsNullOrEmpty(r.HOSOSUCKHOEID)))
                    {
                        var id = Guid.NewGuid().ToString();
                        var columns = new Dictionary<string, object> { ["ID"] = id, ["HOSOSUCKHOEID"] = row.HOSOSUCKHOEID };
                        Fields(row.Part, "", columns);
                        columns["ApplicationCode"] = ApplicationCode;
                        // The sender's token is kept only masked, as the tracking entries keep it.
                        columns["nguoinhap"] = string.IsNullOrEmpty(token) || token.Length <= 4 ? "***" : token.Substring(0, 4) + "***";
                        columns["api"] = apiName;
                        columns["ngaynhap"] = DateTime.Now;
                        using (var command = connection.CreateCommand())
                        {
                            command.Transaction = transaction;
                            command.CommandText = "INSERT INTO [dbo].[" + row.Table + "] (" + string.Join(", ", columns.Keys.Select(c => "[" + c + "]"))
                                + ") VALUES (" + string.Join(", ", columns.Keys.Select(c => "@" + c)) + ")";
                            foreach (var column in columns)
                            {
                                var parameter = command.CreateParameter();
                                parameter.ParameterName = "@" + column.Key;
                                parameter.Value = column.Value ?? DBNull.Value;
                                command.Parameters.Add(parameter);
                            }
                            await command.ExecuteNonQueryAsync();
                        }
                        ids.Add(id);
                    }
                    transaction.Commit();
                }
            }
            return ids;
        }

        private static void Fields(object part, string prefix, IDictionary<string, object> columns)
        {
            foreach (var property in part.GetType().GetProperties())
            {
                var value = property.GetValue(part);
                if (property.PropertyType == typeof(string)) columns[prefix + property.Name] = value;
                else if (value != null) Fields(value, prefix + property.Name + "_", columns);
            }
        }
    }
}

namespace EHR.DataService
{
    /// <summary>The newborn row of a birth record (the DHTH newborn with its record's HOSOSUCKHOEID).</summary>
    public class HSSK_TAM_THOI_BE_MOI_SINH : Cda2Fhir.Core.Models.PHRHSSK_TT_LUC_SINH.HSSK_TAM_THOI_BE_MOI_SINH
    {
    }
}
