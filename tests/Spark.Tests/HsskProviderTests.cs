/*
 * Runs HSSKProvider and SecurityProvider directly against the EHR database. Each test writes rows
 * under codes from EhrData.Code, then opens another context to read them back, so the results come
 * from the database and not from entities the writing context still tracks. SaveHSSK is driven by
 * a section name and a list passed by ref. The reads cover lookup by code, the history of a
 * person's records filtered by source, the HoSo831 assembly, and the search by name, birth date
 * and phone or card.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EHR.DataService;
using Xunit;

namespace Spark.Tests
{
    public class HsskProviderTests
    {
        // The form EHRController.GetConnectionString builds.
        private static EHREntities Open() => EhrData.Open("EHR");

        /// <summary>
        /// Builds a personal record with a fixed name prefix, birth date and sex. The code goes
        /// into the registration card field and ma into MA_HSSKCN; nguon and ngaycapnhat let each
        /// test set the source and the update time.
        /// </summary>
        private static HSSK_CN Record(string code, string ma, int nguon, DateTime ngaycapnhat) => new HSSK_CN
        {
            HSSK_Id = Guid.NewGuid(), MA_HSSKCN = ma, HO_TEN = "LÊ VĂN " + code, NAM_SINH = 1985, THANG_SINH = 3, NGAY_SINH = 9, GIOI_TINH = 1,
            COS_MATHE_DANGKY = code, NGUON_NHAP = nguon, ngaycapnhat = ngaycapnhat
        };

        [Fact]
        public void ASectionIsSavedByItsKey_AndReadBackByTheCode()
        {
            var p = new HSSKProvider();
            string code = EhrData.Code();
            var id = Guid.NewGuid();
            int vanDeId;
            using (var db = Open())
            {
                // The section lists are typed IList because SaveHSSK takes them by ref.
                IList cn = new List<HSSK_CN> { new HSSK_CN { HSSK_Id = id, MA_HSSKCN = code, HO_TEN = "TRẦN THỊ D", NAM_SINH = 1985, GIOI_TINH = 2, COS_MATHE_DANGKY = code } };
                p.SaveHSSK(db, id, LoaiHoSo.BMDK.Description(), ref cn);
                IList ytsk = new List<HSSK_YTSK> { new HSSK_YTSK { HSSK_Id = id, YTSK_Id = 1, MO_TA = "hút thuốc" }, new HSSK_YTSK { HSSK_Id = id, YTSK_Id = 2 } };
                p.SaveHSSK(db, id, LoaiHoSo.YTData.Description(), ref ytsk);
                IList vanDe = new List<HSSK_VANDE_KHAC> { new HSSK_VANDE_KHAC { HSSK_Id = id }, new HSSK_VANDE_KHAC { HSSK_Id = id } };
                p.SaveHSSK(db, id, LoaiHoSo.HSSK_VANDE_KHAC.Description(), ref vanDe);
                // The generated VANDE_KHAC_Id is read from the list after saving, so SaveHSSK
                // writes the database keys back into the entities it was given. The next context
                // needs this key to address the same row.
                vanDeId = ((List<HSSK_VANDE_KHAC>)vanDe)[0].VANDE_KHAC_Id;
            }
            using (var db = Open())
            {
                // The same key again is an update, not a second row.
                IList ytsk = new List<HSSK_YTSK> { new HSSK_YTSK { HSSK_Id = id, YTSK_Id = 1, MO_TA = "đã bỏ", DA_BO = true } };
                p.SaveHSSK(db, id, LoaiHoSo.YTData.Description(), ref ytsk);
                // Supplying VANDE_KHAC_Id makes this an update of the first row. The second row is
                // left alone and keeps a null nguoinhap.
                IList vanDe = new List<HSSK_VANDE_KHAC> { new HSSK_VANDE_KHAC { VANDE_KHAC_Id = vanDeId, HSSK_Id = id, nguoinhap = "sửa" } };
                p.SaveHSSK(db, id, LoaiHoSo.HSSK_VANDE_KHAC.Description(), ref vanDe);
            }
            using (var db = Open())
            {
                // Ordered by key, the first row holds the edited nguoinhap and the second is still
                // null. So the update added no row and did not touch the other one.
                Assert.Equal(new[] { "sửa", null }, db.HSSK_VANDE_KHAC.Where(x => x.HSSK_Id == id).OrderBy(x => x.VANDE_KHAC_Id).Select(x => x.nguoinhap));
                var record = p.GetHSSK_CN(db, code);
                Assert.Equal(id, record.HSSK_Id);
                // ngaycapnhat was never set on the entity, so a non-null value means the save
                // stamped it.
                Assert.NotNull(record.ngaycapnhat);
                // GetListHSSKID turns the code into the person's record ids, and GetHistory
                // collects the YTSK rows under them. YTSK_Id 1 carries the new description, and
                // the entry with no MO_TA is unchanged.
                var rows = p.GetHistory<HSSK_YTSK>(db, p.GetListHSSKID(db, code), NguonEHR.HPHR);
                Assert.Equal(new[] { "đã bỏ", null }, rows.OrderBy(r => r.YTSK_Id).Select(r => r.MO_TA));
                // An unknown code and an empty code both give null instead of throwing.
                Assert.Null(p.GetHSSK_CN(db, EhrData.Code()));
                Assert.Null(p.GetHSSK_CN(db, ""));
            }
        }

        [Fact]
        public void AHoSo831IsBuiltFromTheNewestRecord_WithTheTreatmentsOfAllTheRecords()
        {
            var p = new HSSKProvider();
            string code = EhrData.Code();
            // Both records share one registration code and source 1 but differ in ngaycapnhat, so
            // the newer one must supply the administrative part.
            var old = Record(code, code, 1, new DateTime(2023, 1, 1));
            var newest = Record(code, code, 1, new DateTime(2024, 1, 1));
            Guid visit = Guid.NewGuid(), stay = Guid.NewGuid(), lab = Guid.NewGuid();
            using (var db = Open())
            {
                db.HSSK_CN.Add(old);
                db.HSSK_CN.Add(newest);
                db.HSSK_DIUNG.Add(new HSSK_DIUNG { HSSK_Id = newest.HSSK_Id, DIUNG_Id = 4, MOTA = "penicillin" });
                db.SaveChanges();
                // The visit hangs off the older record. The stay, lab order and lab result chain
                // under it by hs_id, hs_dt_id and hs_can_lamsang_id, so the treatment can only be
                // reached by following every record of the code.
                db.Database.ExecuteSqlCommand("insert into HS_khambenh (hs_id, hssk_id, ma_lk, ma_cskcb, ngay_batdau) values ({0}, {1}, {2}, '79001', {3})", visit, old.HSSK_Id, code, new DateTime(2023, 2, 1));
                db.Database.ExecuteSqlCommand("insert into HS_khambenh_dt (hs_dt_id, hs_id, ma_khoa, ten_benh) values ({0}, {1}, 'K01', N'Viêm phổi')", stay, visit);
                db.Database.ExecuteSqlCommand("insert into HS_can_lamsang (hs_can_lamsang_id, hs_dt_id, ten_xetnghiem) values ({0}, {1}, N'Công thức máu')", lab, stay);
                db.Database.ExecuteSqlCommand("insert into KQ_can_lam_sang (kq_can_lamsang_id, hs_can_lamsang_id, ma_ketqua, gia_tri) values ({0}, {1}, 'WBC', '12')", Guid.NewGuid(), lab);
            }
            using (var db = Open())
            {
                // Single shows that the two records of one code come back as one HoSo831.
                var hoSo = p.GetHoSo831ByMaDangKy(db, code, false, true).Single();
                Assert.Equal(newest.HSSK_Id, hoSo.ThongTinHanhChinh.HSSK_Id);
                Assert.Equal(new DateTime(2024, 1, 1), hoSo.ThongTinHanhChinh.NgayCapNhat);
                // The treatment belongs to the older record, yet it appears in the HoSo built from
                // the newest, and its lab result comes with it.
                var dieuTri = hoSo.ThongTinDieuTri.Single();
                Assert.Equal(old.HSSK_Id, dieuTri.hssk_id);
                Assert.Equal("Viêm phổi", dieuTri.ten_benh);
                Assert.Equal("12", hoSo.KetQuaCanLamSang.Single().gia_tri);
                Assert.Equal("penicillin", hoSo.DIUNG.Single().MOTA);

                // Called directly with both record ids and false for treatments: no treatments are
                // returned, but the newest record's allergy is still included.
                var withoutTreatments = p.GetHoSo831(db, newest, new List<string> { old.HSSK_Id.ToString(), newest.HSSK_Id.ToString() }, false, false);
                Assert.Empty(withoutTreatments.ThongTinDieuTri);
                Assert.Single(withoutTreatments.DIUNG);
                // With true as the third argument and no id list, only the administrative part is
                // filled. The allergy list stays empty while the card code is set.
                var hanhChinh = p.GetHoSo831(db, newest, null, true);
                Assert.Empty(hanhChinh.DIUNG);
                Assert.Equal(code, hanhChinh.ThongTinHanhChinh.COS_MATHE_DANGKY);
            }
        }

        [Fact]
        public void TheHistoryGathersTheRecords_ButWhatTheAskingSourceEntered()
        {
            var p = new HSSKProvider();
            string code = EhrData.Code();
            // The two records share COS_MATHE_DANGKY, have different MA_HSSKCN values, and differ
            // in source.
            var fromPhr = Record(code, EhrData.Code(), (int)NguonEHR.PHR, DateTime.Now);
            var fromHphr = Record(code, EhrData.Code(), (int)NguonEHR.HPHR, DateTime.Now);
            using (var db = Open())
            {
                db.HSSK_CN.Add(fromPhr);
                db.HSSK_CN.Add(fromHphr);
                db.SaveChanges();
            }
            using (var db = Open())
            {
                // Asked on behalf of HPHR, GetListHSSKIDOfHSSK_CN returns only the PHR record's id
                // and leaves out the record HPHR entered itself.
                Assert.Equal(new[] { fromPhr.HSSK_Id.ToString() }, p.GetListHSSKIDOfHSSK_CN(db, code, NguonEHR.HPHR));
                var ids = p.GetListHSSKID(db, code);
                Assert.Equal(2, ids.Count);
                // GetListHSSKID finds both records, but GetHistory for HPHR keeps only one,
                // applying the same exclusion to the rows.
                Assert.Single(p.GetHistory<HSSK_CN>(db, ids, NguonEHR.HPHR));
            }
        }

        [Fact]
        public void APersonIsFoundByNameBirthAndPhoneOrCard()
        {
            var p = new HSSKProvider();
            string code = EhrData.Code();
            var person = Record(code, code, 1, DateTime.Now);
            // The phone number reuses the code, so a search by phone matches this person alone.
            person.DIEN_THOAI_DD = code;
            using (var db = Open())
            {
                db.HSSK_CN.Add(person);
                db.HSSK_BHYT.Add(new HSSK_BHYT { BHYT_ID = Guid.NewGuid(), HSSK_Id = person.HSSK_Id, MA_THE = "DN" + code });
                db.SaveChanges();
            }
            using (var db = Open())
            {
                var byName = new BoHanhChanhTimKiem { HoVaTen = person.HO_TEN, NgaySinh = new DateTime(1985, 3, 9), GioiTinh = 1 };
                // Name, birth date and sex are not enough; the search also needs a phone number or
                // an insurance card.
                Assert.False(byName.IsValid());
                byName.SoDienThoai = code;
                Assert.Equal(person.HSSK_Id, p.GetHSSK_CN(db, byName).Single().HSSK_Id);
                byName.SoDienThoai = null;
                // With the phone cleared, the insurance card number does the matching.
                byName.SoTheBHYT = "DN" + code;
                Assert.Single(p.GetHSSK_CN(db, byName));
                // A birth date one day later than the stored one excludes the person, even though
                // the card still matches.
                byName.NgaySinh = new DateTime(1985, 3, 10);
                Assert.Empty(p.GetHSSK_CN(db, byName));
            }
        }

        [Fact]
        public void AUserIsSaved_AndAUserNameOfAnotherUserIsRefused()
        {
            var security = new SecurityProvider();
            string name = EhrData.Code();
            var id = Guid.NewGuid();
            using (var db = Open())
            {
                // An empty string means success. Saving the same UserID twice updates that user in
                // place, while a different UserID with the same name is refused with a message
                // that contains the name.
                Assert.Equal("", security.UserSave(db, new User { UserID = id, UserName = name, FullName = "A" }, null));
                Assert.Equal("", security.UserSave(db, new User { UserID = id, UserName = name, FullName = "B" }, null));
                Assert.Contains(name, security.UserSave(db, new User { UserID = Guid.NewGuid(), UserName = name }, null));
            }
            using (var db = Open())
            {
                // Read from a new context: exactly one row has the name, and it holds the second
                // FullName.
                Assert.Equal("B", db.Users.Single(u => u.UserName == name).FullName);
            }
        }
    }
}
