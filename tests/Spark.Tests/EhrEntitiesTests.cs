/*
 * Round-trips the EHR model against the EHR catalog. One context adds two provinces and one
 * personal record, and a second context reads them back through LINQ, through raw SQL mapped to
 * the entity, and after a raw update. Codes from EhrData.Code keep the rows apart from those of
 * earlier runs.
 */
using System;
using System.Data.Entity;
using System.Linq;
using EHR.DataService;
using Xunit;

namespace Spark.Tests
{
    public class EhrEntitiesTests
    {
        // The form EHRController.GetConnectionString builds.
        private static EHREntities Open() => EhrData.Open("EHR");

        [Fact]
        public void SavesAProvinceAndARecord_ThenReadsAndChangesThem()
        {
            string code = EhrData.Code(), other = EhrData.Code();
            var id = Guid.NewGuid();
            using (var db = Open())
            {
                db.TINHs.Add(new TINH { MA_TINH = code, TEN_TINH = "Tỉnh thử", servername = "127.0.0.1" });
                db.TINHs.Add(new TINH { MA_TINH = other, TEN_TINH = "Tỉnh khác" });
                db.HSSK_CN.Add(new HSSK_CN { HSSK_Id = id, HO_TEN = "NGUYỄN VĂN A", NAM_SINH = 1980, GIOI_TINH = 1, MA_TINH = code, cannang = 61.5m, ngaycapnhat = new DateTime(2024, 5, 1, 8, 30, 0), InActive = false });
                db.SaveChanges();
            }
            // A second context makes the reads come from the database rather than from the first
            // context's tracked entities.
            using (var db = Open())
            {
                Assert.Equal("Tỉnh thử", db.TINHs.Where(t => t.MA_TINH == code).FirstOrDefault().TEN_TINH);
                // Both codes come back in sorted order, and only the two rows added above are
                // matched.
                Assert.Equal(new[] { code, other }.OrderBy(c => c), db.TINHs.Where(t => t.MA_TINH == code || t.MA_TINH == other).OrderBy(t => t.MA_TINH).Select(t => t.MA_TINH).ToList());
                var record = db.HSSK_CN.FirstOrDefault(x => x.HSSK_Id == id);
                Assert.Equal(61.5m, record.cannang);
                Assert.Equal(new DateTime(2024, 5, 1, 8, 30, 0), record.ngaycapnhat);
                Assert.False(record.InActive);
                Assert.Equal(1, db.HSSK_CN.Count(x => x.MA_TINH == code && x.NAM_SINH == 1980));
                Assert.True(db.HSSK_CN.Any(x => x.MA_TINH == code));
                // The record belongs only to the first province, so the second has none.
                Assert.False(db.HSSK_CN.Any(x => x.MA_TINH == other));

                // SqlQuery maps the selected columns onto HSSK_CN by name, outside change
                // tracking.
                Assert.Equal(id, db.Database.SqlQuery<HSSK_CN>("select * from HSSK_CN where MA_TINH = {0} and NAM_SINH = {1}", code, 1980).Single().HSSK_Id);
                // ExecuteSqlCommand answers the number of rows changed, here the one record.
                Assert.Equal(1, db.Database.ExecuteSqlCommand("update hssk_cn set ho_ten = {0} where hssk_id = {1}", "TRẦN THỊ B", id));
                // The record loaded above is tracked in this context, so a tracked query would
                // return that same instance with the old name; AsNoTracking reads the updated row.
                Assert.Equal("TRẦN THỊ B", db.HSSK_CN.AsNoTracking().Single(x => x.HSSK_Id == id).HO_TEN);
            }
        }
    }
}
