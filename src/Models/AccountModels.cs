/*
 * Account data for sign-in, registration, editing and password reset. Account is the stored shape:
 * BsonId marks the MongoDB key, and data annotations drive MVC validation and labels.
 * AccountEditModel reuses Account and adds a confirmation field that is checked on the form but
 * never persisted. The remaining classes are form models for filtering, login, registration and
 * reset; they carry only what each screen posts back and are not mapped to storage.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace Spark.Models
{
    public class Account
    {
        /// <summary>
        /// MongoDB document key; ID below is a separate Guid that the driver stores as an ordinary
        /// field.
        /// </summary>
        [BsonId]
        public ObjectId _id { get; set; }

        public Guid ID { get; set; }

        [Required]
        [Display(Name = "Họ và Tên*:")]
        [StringLength(500, ErrorMessage = " {0} thông tin bắt buộc, vui lòng không để trống.")]
        public string HoVaTen { get; set; }

        /// <summary>
        /// Limits length to 500 characters; the DataType hint only affects rendering, while format
        /// checking comes from [EmailAddress] on the login and register models.
        /// </summary>
        [Required]
        [Display(Name = "Email*:")]
        [DataType(DataType.EmailAddress)]
        [StringLength(500, ErrorMessage = " {0} thông tin bắt buộc, vui lòng không để trống.")]
        public string Email { get; set; }

        /// <summary>
        /// StringLength formats {0} as the display name and {2} as MinimumLength, so a 5-character
        /// value shows the "at least 6" message, and a 21-character value also fails.
        /// </summary>
        [Required(ErrorMessage = " {0} thông tin bắt buộc, vui lòng không để trống.")]
        [DataType(DataType.Password)]
        [Display(Name = "Mật khẩu*:")]
        [StringLength(20, ErrorMessage = " {0} ít nhất phải có {2} kí tự.", MinimumLength = 6)]
        public string Password { get; set; }
        /// <summary>
        /// BsonDefaultValue sets the value used when a stored document lacks this field, while
        /// DefaultValue is only component-model metadata and does not initialize the property, so a
        /// newly constructed Account still starts with false.
        /// </summary>
        [BsonDefaultValue(true)]
        [DefaultValue(true)]
        [Display(Name = "Khóa")]
        public bool Lock { get; set; }

        public string Computer { get; set; }

        [Display(Name = "Mã đơn vị")]
        public string MaCoSoKCB { get; set; }

        [Display(Name = "Đơn vị")]
        public string TenCoSoKCB { get; set; }

        [Display(Name = "Ngày tạo")]
        public DateTime NgayTao { get; set; }
        /// <summary>
        /// Read as false from documents without this field, so older records load as
        /// non-administrators.
        /// </summary>
        [BsonDefaultValue(false)]
        [DefaultValue(false)]
        [Display(Name = "Quản trị")]
        public bool QuanTriHeThong { get; set; }
    }

    /// <summary>
    /// Inherits every stored field; BsonIgnore keeps ConfirmPassword out of the MongoDB document,
    /// and Compare fails validation unless it equals Password exactly.
    /// </summary>
    public class AccountEditModel : Account
    {
        [DataType(DataType.Password)]
        [Display(Name = "Nhập lại mật khẩu*:")]
        [Compare("Password", ErrorMessage = "Mật khẩu không trùng khớp.")]
        [BsonIgnore]
        public string ConfirmPassword { get; set; }
    }

    public class AccountFilterModel
    {
        [Display(Name = "Lọc:")]
        public string Content { get; set; }
    }

    public class ExternalLoginListViewModel
    {
        public string ReturnUrl { get; set; }
    }

    public class LoginViewModel
    {
        [Required(ErrorMessage = "Vui lòng nhập {0} của bạn.")]
        [Display(Name = "Email:")]
        [EmailAddress]
        public string Email { get; set; }

        [Required(ErrorMessage = "Vui lòng nhập {0} của bạn.")]
        [DataType(DataType.Password)]
        [Display(Name = "Mật khẩu:")]
        public string Password { get; set; }

        [Display(Name = "Nhớ thông tin?")]
        public bool RememberMe { get; set; }
    }


    public class RegisterViewModel
    {

        /// <summary>
        /// MinimumLength 1 together with Required rejects an empty name and caps it at 250
        /// characters.
        /// </summary>
        [Required(ErrorMessage = "Vui lòng nhập {0}. Thông tin bắc buộc")]
        [StringLength(250, ErrorMessage = " {0} không được để trống.", MinimumLength = 1)]
        [Display(Name = "Họ và tên*:")]
        public string HoTen { get; set; }

        [Required(ErrorMessage = "Vui lòng nhập {0}. Thông tin bắc buộc")]
        [EmailAddress]
        [Display(Name = "Email*:")]
        public string Email { get; set; }

        /// <summary>
        /// Same 6 to 20 character rule as Account.Password; ConfirmPassword below must match it.
        /// </summary>
        [StringLength(20, ErrorMessage = " {0} ít nhất phải có {2} kí tự.", MinimumLength = 6)]
        [DataType(DataType.Password)]
        [Display(Name = "Mật khẩu*:")]
        public string Password { get; set; }

        [DataType(DataType.Password)]
        [Display(Name = "Nhập lại mật khẩu*:")]
        [Compare("Password", ErrorMessage = "Mật khẩu không trùng khớp.")]
        public string ConfirmPassword { get; set; }

        [Display(Name = "Mã đơn vị")]
        public string MaCoSoKCB { get; set; }

        [Display(Name = "Đơn vị")]
        public string TenCoSoKCB { get; set; }
    }

    public class ResetPasswordViewModel
    {
        [Required(ErrorMessage = "Vui lòng nhập thông tin {0}. Thông tin bắt buộc")]
        [EmailAddress]
        [Display(Name = "Email*:")]
        public string Email { get; set; }
        [Required(ErrorMessage = "Vui lòng nhập thông tin {0}. Thông tin bắt buộc")]
        [DataType(DataType.Password)]
        [Display(Name = "Mật khẩu hiện tại*:")]
        public string OldPassword { get; set; }

        [Required(ErrorMessage = "Vui lòng nhập thông tin {0}. Thông tin bắt buộc")]
        [StringLength(20, ErrorMessage = "{0} ít nhất phải có {2} kí tự.", MinimumLength = 6)]
        [DataType(DataType.Password)]
        [Display(Name = "Mật khẩu mới*:")]
        public string Password { get; set; }

        [DataType(DataType.Password)]
        [Display(Name = "Nhập lại mật khẩu:")]
        [Compare("Password", ErrorMessage = "Mật khẩu không khớp.")]
        public string ConfirmPassword { get; set; }

        /// <summary>
        /// Posted back with the form alongside the email and passwords.
        /// </summary>
        public string Code { get; set; }
    }


}
