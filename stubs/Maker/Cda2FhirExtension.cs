// Stand-in for the maker's library Cda2Fhir.Core.Extension (not served by any registry): the
// LibraryExtension helpers the controllers call (emptiness tests, Vietnamese text without
// diacritics, number and dd/MM/yyyy date parsing, FHIR references). LoaiHoSo's Description() is
// EHR.DataService's own.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Text;
using Hl7.Fhir.Model;

namespace Cda2Fhir.Core.Extension
{
    public static class LibraryExtension
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

        public static bool IsNullOrEmpty(this Guid value) => value == Guid.Empty;

        /// <summary>Null, DBNull, an empty text, an empty Guid or an empty list.</summary>
        public static bool IsNullOrEmpty(this object value)
        {
            switch (value)
            {
                case null: return true;
                case DBNull _: return true;
                case string text: return text.Length == 0;
                case Guid guid: return guid == Guid.Empty;
                case IEnumerable list: return !list.GetEnumerator().MoveNext();
                default: return false;
            }
        }

        public static bool IsNotNullAndNotEmpty(this string value) => !string.IsNullOrEmpty(value);

        public static bool IsNotNullAndNotEmpty(this Guid value) => value != Guid.Empty;

        /// <summary>An int setting is empty when it is 0 (unset or not a number).</summary>
        public static bool IsNotNullAndNotEmpty(this int value) => value != 0;

        public static bool IsNotNullAndNotEmpty(this object value) => !value.IsNullOrEmpty();

        /// <summary>Vietnamese text without its diacritics ("Viên nén" gives "Vien nen").</summary>
        public static string KhongDau(this string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            var text = new StringBuilder();
            foreach (var c in value.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark) continue;
                text.Append(c == 'đ' ? 'd' : c == 'Đ' ? 'D' : c);
            }
            return text.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>A number written with a dot or a comma as decimal mark; throws when it is none.</summary>
        public static decimal ToDecimal(this string value)
            => decimal.Parse(value.Trim().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture);

        /// <summary>A date written dd/MM/yyyy (time optional); throws when it is none.</summary>
        public static DateTime ToDateTime(this string value)
            => DateTime.ParseExact(value.Trim(), new[] { "dd/MM/yyyy", "d/M/yyyy", "dd/MM/yyyy HH:mm", "dd/MM/yyyy HH:mm:ss" },
                CultureInfo.InvariantCulture, DateTimeStyles.None);

        /// <summary>A reference "Type/id" to the resource.</summary>
        public static ResourceReference GetResourceReference(this Resource resource)
            => new ResourceReference(resource.TypeName + "/" + resource.Id);
    }
}
