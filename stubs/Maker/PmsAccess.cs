// Stand-in for the maker's library PMS.Access (not served by any registry): ThuVien (Vietnamese
// full names split into parts, dd/MM/yyyy dates, the MMYY month list of the HIS tables) and the
// ThuVienExtensions the controllers and models call.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace PMS.Access
{
    public static class ThuVien
    {
        /// <summary>"Nguyễn Văn An" gives ho "Nguyễn", tenDem "Văn", ten "An"; a one-word name is ten only.</summary>
        public static void SplitHoTenBN(string hoTen, ref string ho, ref string tenDem, ref string ten)
        {
            var words = (hoTen ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            ho = words.Length > 1 ? words[0] : "";
            tenDem = words.Length > 2 ? string.Join(" ", words, 1, words.Length - 2) : "";
            ten = words.Length > 0 ? words[words.Length - 1] : "";
        }

        /// <summary>A date written dd/MM/yyyy; throws when it is none.</summary>
        public static DateTime ToDate(string value)
            => DateTime.ParseExact(value.Trim(), new[] { "dd/MM/yyyy", "d/M/yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None);

        public static string MMYY(string tuNgay, string denNgay) => MMYY(ToDate(tuNgay), ToDate(denNgay));

        /// <summary>The months from tuNgay to denNgay as a SQL list of MMyy texts: '1124','1224','0125'.</summary>
        public static string MMYY(DateTime tuNgay, DateTime denNgay)
        {
            var months = new List<string>();
            for (var month = new DateTime(tuNgay.Year, tuNgay.Month, 1); month <= denNgay; month = month.AddMonths(1))
                months.Add("'" + month.ToString("MMyy") + "'");
            if (months.Count == 0) months.Add("'" + tuNgay.ToString("MMyy") + "'");
            return string.Join(",", months);
        }
    }

    public static class ThuVienExtensions
    {
        /// <summary>A table without rows, or what Cda2Fhir.Core.Extension.LibraryExtension counts empty.</summary>
        public static bool IsNullOrEmpty(this object value)
            => value is DataTable table ? table.Rows.Count == 0 : Cda2Fhir.Core.Extension.LibraryExtension.IsNullOrEmpty(value);

        public static bool IsNotNullOrEmpty(this object value) => !value.IsNullOrEmpty();

        public static string ToDDMMYYYY(this DateTime value) => value.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);

        /// <summary>A date written dd/MM/yyyy, yyyyMMdd or ISO (time optional); null when it is none.</summary>
        public static DateTime? ToDateTime(this string value)
        {
            var formats = new[] { "dd/MM/yyyy", "d/M/yyyy", "dd/MM/yyyy HH:mm:ss", "yyyyMMdd", "yyyyMMddHHmmss", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss" };
            return DateTime.TryParseExact((value ?? "").Trim(), formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : (DateTime?)null;
        }
    }
}
