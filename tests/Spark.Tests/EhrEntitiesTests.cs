using System;
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;
using System.Linq;
using EHR.DataService;
using Xunit;

namespace Spark.Tests
{
    public class EhrEntitiesTests
    {
        // The form EHRController.GetConnectionString builds.
        private static EHREntities Open() => new EHREntities(new EntityConnectionStringBuilder
        {
            Provider = "System.Data.SqlClient",
            Metadata = "res://*/EHRModel.csdl|res://*/EHRModel.ssdl|res://*/EHRModel.msl",
            ProviderConnectionString = "data source=127.0.0.1;initial catalog=EHR;persist security info=True;user id=sa;password=x;MultipleActiveResultSets=True;App=EntityFramework"
        }.ConnectionString);

        private static string Code() => Guid.NewGuid().ToString("N").Substring(0, 10);

        [Fact]
        public void SavesAProvinceAndARecord_ThenReadsAndChangesThem()
        {
            string code = Code(), other = Code();
            var id = Guid.NewGuid();
            using (var db = Open())
            {
                db.TINHs.Add(new TINH { MA_TINH = code, TEN_TINH = "Tỉnh thử", servername = "127.0.0.1" });
                db.TINHs.Add(new TINH { MA_TINH = other, TEN_TINH = "Tỉnh khác" });
                db.HSSK_CN.Add(new HSSK_CN { HSSK_Id = id, HO_TEN = "NGUYỄN VĂN A", NAM_SINH = 1980, GIOI_TINH = 1, MA_TINH = code, cannang = 61.5m, ngaycapnhat = new DateTime(2024, 5, 1, 8, 30, 0), InActive = false });
                db.SaveChanges();
            }
            using (var db = Open())
            {
                Assert.Equal("Tỉnh thử", db.TINHs.Where(t => t.MA_TINH == code).FirstOrDefault().TEN_TINH);
                Assert.Equal(new[] { code, other }.OrderBy(c => c), db.TINHs.Where(t => t.MA_TINH == code || t.MA_TINH == other).OrderBy(t => t.MA_TINH).Select(t => t.MA_TINH).ToList());
                var record = db.HSSK_CN.FirstOrDefault(x => x.HSSK_Id == id);
                Assert.Equal(61.5m, record.cannang);
                Assert.Equal(new DateTime(2024, 5, 1, 8, 30, 0), record.ngaycapnhat);
                Assert.False(record.InActive);
                Assert.Equal(1, db.HSSK_CN.Count(x => x.MA_TINH == code && x.NAM_SINH == 1980));
                Assert.True(db.HSSK_CN.Any(x => x.MA_TINH == code));
                Assert.False(db.HSSK_CN.Any(x => x.MA_TINH == other));

                Assert.Equal(id, db.Database.SqlQuery<HSSK_CN>("select * from HSSK_CN where MA_TINH = {0} and NAM_SINH = {1}", code, 1980).Single().HSSK_Id);
                Assert.Equal(1, db.Database.ExecuteSqlCommand("update hssk_cn set ho_ten = {0} where hssk_id = {1}", "TRẦN THỊ B", id));
                Assert.Equal("TRẦN THỊ B", db.HSSK_CN.AsNoTracking().Single(x => x.HSSK_Id == id).HO_TEN);
            }
        }

        [Fact]
        public void TSqlRunsWithSqlServersMeaning()
        {
            string first = Code(), second = Code();
            var id = Guid.NewGuid();
            using (var db = Open())
            {
                // INSERT without INTO, N'' literals, [dbo]. names, DELETE without FROM.
                db.Database.ExecuteSqlCommand("INSERT [dbo].[KHOA] ([MA_KHOA], [DIEN_GIAI]) VALUES ({0}, N'Khoa Nội'), ({1}, N'Khoa Ngoại')", first, second);
                // TOP (n) limits its own SELECT, here a subquery, not the outer one.
                var top = db.Database.SqlQuery<string>("select DIEN_GIAI from (select top (1) * from KHOA where MA_KHOA in ({0}, {1}) order by MA_KHOA desc) k order by DIEN_GIAI", first, second).ToList();
                Assert.Equal(new[] { string.CompareOrdinal(first, second) > 0 ? "Khoa Nội" : "Khoa Ngoại" }, top);
                Assert.Equal(1, db.Database.ExecuteSqlCommand("DELETE [dbo].[KHOA] WHERE MA_KHOA = {0}", first.ToUpper()));

                // Text and uniqueidentifier columns compare regardless of case, as under SQL Server's collation.
                db.HSSK_CN.Add(new HSSK_CN { HSSK_Id = id, HO_TEN = "LE VAN C", NAM_SINH = 1990 });
                // An identity key comes back from the database.
                db.locators.Add(new locator { hssk_id = id.ToString() });
                db.locators.Add(new locator { hssk_id = id.ToString() });
                db.SaveChanges();
                Assert.Equal(1, db.Database.SqlQuery<int>("select count(*) from HSSK_CN where ho_ten = {0} and hssk_id = {1}", "le van c", id.ToString().ToUpper()).Single());
                var ids = db.locators.Where(l => l.hssk_id == id.ToString()).Select(l => l.id).ToList();
                Assert.Equal(2, ids.Distinct().Count(i => i > 0));
            }
        }
    }
}
