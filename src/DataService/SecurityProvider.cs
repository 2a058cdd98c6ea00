using System;
using System.Linq;

namespace EHR.DataService
{
    /// <summary>The users of the PHR database.</summary>
    public class SecurityProvider
    {
        /// <summary>
        /// Inserts or updates a user, found by UserID (an empty one gets a new id), and its account
        /// when given. Answers the error text, or "" once saved; a user name that another user has is
        /// refused.
        /// </summary>
        public string UserSave(EHREntities ctx, User user, PHR_ACOUNT acount = null)
        {
            if (user == null) return "Thông tin người dùng đang rỗng";
            if (string.IsNullOrEmpty(user.UserName)) return "Tên đăng nhập không được trống";
            try
            {
                if (user.UserID == Guid.Empty) user.UserID = Guid.NewGuid();
                string userName = user.UserName;
                Guid userId = user.UserID;
                if (ctx.Users.Any(u => u.UserName == userName && u.UserID != userId)) return $"Tên đăng nhập '{userName}' đã có người dùng";
                var existing = ctx.Users.Find(userId);
                if (existing == null) ctx.Users.Add(user);
                else ctx.Entry(existing).CurrentValues.SetValues(user);
                if (acount != null)
                {
                    acount.UserName = userName;
                    var existingAcount = ctx.PHR_ACOUNT.Find(userName);
                    if (existingAcount == null) ctx.PHR_ACOUNT.Add(acount);
                    else ctx.Entry(existingAcount).CurrentValues.SetValues(acount);
                }
                ctx.SaveChanges();
                return "";
            }
            catch (Exception ex)
            {
                return ex.GetBaseException().Message;
            }
        }
    }
}
