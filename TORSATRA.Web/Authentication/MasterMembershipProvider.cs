/*
 * Checks a user name and password against the master database and, on success, makes that name the
 * current request's user. ValidateUser loads the user by exact name and hands the stored hash to
 * VerifyHashedPassword. VerifyHashedPassword rebuilds the PBKDF2 subkey from the stored salt and
 * compares it with the stored subkey. Apart from validation, ApplicationName and the fixed
 * settings, each member throws NotSupportedException.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Security.Cryptography;
using System.Web.Security;
using TORSATRA.Entity.TORSATRAMaster;

namespace TORSATRA.Authentication
{
    /// <summary>
    /// Validates sign-ins against the master database's Users, whose PasswordHash is in the
    /// ASP.NET Identity 2 format. Only validation is offered; users are managed elsewhere.
    /// </summary>
    public class MasterMembershipProvider : MembershipProvider
    {
        public override bool ValidateUser(string username, string password)
        {
            // A null password is refused here, but an empty one goes on to the hash check.
            if (string.IsNullOrEmpty(username) || password == null)
            {
                return false;
            }
            using (var context = new TORSATRAMasterEntities())
            {
                // FirstOrDefault takes the first row with that exact name; a missing user and a
                // wrong password both give false.
                var user = context.Users.FirstOrDefault(x => x.UserName == username);
                if (user == null || !VerifyHashedPassword(user.PasswordHash, password))
                {
                    return false;
                }
                // The user is the request's user from here on, so the facility services give the
                // user's profile before the sign-in cookie comes back (the EMS logon asks at once).
                HttpContext.Current.User = new GenericPrincipal(new GenericIdentity(username, "Forms"), new string[0]);
                return true;
            }
        }

        /// <summary>
        /// Identity 2 hash: a zero byte, a 16-byte salt and the 32-byte PBKDF2 (HMAC-SHA1, 1000
        /// rounds) subkey, in base 64.
        /// </summary>
        public static bool VerifyHashedPassword(string hashedPassword, string password)
        {
            if (string.IsNullOrEmpty(hashedPassword))
            {
                return false;
            }
            byte[] bytes;
            try
            {
                // A stored hash that is not valid base 64 counts as a failed sign-in rather than
                // an error.
                bytes = Convert.FromBase64String(hashedPassword);
            }
            catch (FormatException)
            {
                return false;
            }
            // 49 bytes is 1 format byte, 16 salt bytes and 32 subkey bytes. Any other length, or a
            // non-zero first byte, is another format and is refused.
            if (bytes.Length != 49 || bytes[0] != 0)
            {
                return false;
            }
            var salt = new byte[16];
            Buffer.BlockCopy(bytes, 1, salt, 0, 16);
            byte[] subkey;
            // Rfc2898DeriveBytes is PBKDF2 with HMAC-SHA1; the same password, salt and 1000 rounds
            // always give the same 32 bytes.
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, 1000))
            {
                subkey = pbkdf2.GetBytes(32);
            }
            // Differences are ORed together over every byte pair, so the loop runs all 32 steps
            // wherever the first mismatch is. A single differing bit leaves the result non-zero.
            var difference = 0;
            for (var i = 0; i < 32; i++)
            {
                // The stored subkey starts after the format byte and the salt, at index 17 (1 +
                // 16).
                difference |= subkey[i] ^ bytes[17 + i];
            }
            return difference == 0;
        }

        public override string ApplicationName { get; set; }
        /// <summary>
        /// Retrieval, reset and question-and-answer are off, and the lockout and strength limits
        /// are 0 or null, as fits a provider that only validates.
        /// </summary>
        public override bool EnablePasswordRetrieval { get { return false; } }
        public override bool EnablePasswordReset { get { return false; } }
        public override bool RequiresQuestionAndAnswer { get { return false; } }
        public override int MaxInvalidPasswordAttempts { get { return 0; } }
        public override int PasswordAttemptWindow { get { return 0; } }
        public override bool RequiresUniqueEmail { get { return false; } }
        public override MembershipPasswordFormat PasswordFormat { get { return MembershipPasswordFormat.Hashed; } }
        public override int MinRequiredPasswordLength { get { return 0; } }
        public override int MinRequiredNonAlphanumericCharacters { get { return 0; } }
        public override string PasswordStrengthRegularExpression { get { return null; } }

        /// <summary>
        /// Each management call throws NotSupportedException, so Membership.CreateUser, GetUser and
        /// the like fail when they reach this provider.
        /// </summary>
        public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status) { throw new NotSupportedException(); }
        public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer) { throw new NotSupportedException(); }
        public override string GetPassword(string username, string answer) { throw new NotSupportedException(); }
        public override bool ChangePassword(string username, string oldPassword, string newPassword) { throw new NotSupportedException(); }
        public override string ResetPassword(string username, string answer) { throw new NotSupportedException(); }
        public override void UpdateUser(MembershipUser user) { throw new NotSupportedException(); }
        public override bool UnlockUser(string userName) { throw new NotSupportedException(); }
        public override MembershipUser GetUser(object providerUserKey, bool userIsOnline) { throw new NotSupportedException(); }
        public override MembershipUser GetUser(string username, bool userIsOnline) { throw new NotSupportedException(); }
        public override string GetUserNameByEmail(string email) { throw new NotSupportedException(); }
        public override bool DeleteUser(string username, bool deleteAllRelatedData) { throw new NotSupportedException(); }
        public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords) { throw new NotSupportedException(); }
        public override int GetNumberOfUsersOnline() { throw new NotSupportedException(); }
        public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords) { throw new NotSupportedException(); }
        public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords) { throw new NotSupportedException(); }
    }
}
