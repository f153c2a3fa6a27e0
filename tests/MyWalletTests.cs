/*
 * Tests the wallet endpoints for password change, profile update, leaving, the coin auto-exchange
 * setting and temporary passwords, checking each change through a later read or a login. Login
 * sends and checks a fresh login code and then returns the login's ResultCode, so tests can assert
 * either success or refusal. The temporary password tests read delivered mail through Site.Mails.
 */
using System.Linq;
using System.Text.RegularExpressions;
using static Belnenix.Tests.Site;

namespace Belnenix.Tests
{
    public class MyWalletTests
    {
        /// <summary>
        /// Each call gets a new checked code with auth_type 2, so one test can log in several
        /// times.
        /// </summary>
        static int Login(string phone, string pwd)
        {
            var (auth_idx, code) = CheckedCode("send_sms_for_login", 2, phone);
            return Code(Post("User/Set_Userinfo_Login", new { auth_idx, phone, auth_num = code, pwd, device_id = "d", os_type = "android" }));
        }

        [Fact]
        public void PasswordUpdate_ChecksTheOldPassword_AndTheNewOneLogsIn()
        {
            string phone = NewPhone();
            int u_idx = Join(phone, "old");
            // -3 answers a new password that differs from its confirmation, and -22 answers a
            // wrong current password.
            Assert.Equal(-3, Code(Post("MyWallet/Set_Userinfo_Password_update", new { u_idx, pwd = "old", newPwd = "new", newPwd2 = "other" })));
            Assert.Equal(-22, Code(Post("MyWallet/Set_Userinfo_Password_update", new { u_idx, pwd = "bad", newPwd = "new", newPwd2 = "new" })));
            Assert.Equal(1, Code(Post("MyWallet/Set_Userinfo_Password_update", new { u_idx, pwd = "old", newPwd = "new", newPwd2 = "new" })));
            // After the update, the old password is refused with -22 and the new one logs in.
            Assert.Equal(-22, Login(phone, "old"));
            Assert.Equal(1, Login(phone, "new"));
        }

        [Fact]
        public void UserinfoUpdate_IsShownByGetUserinfo()
        {
            int u_idx = Join(NewPhone(), "pw");
            Assert.Equal(1, Code(Post("MyWallet/Set_Userinfo_update", new { u_idx, sex = "M", birth_Year = "1988", birth_Month = "07", Birth_Day = "21", addr = "Seoul" })));
            // The posted fields come back from User/Get_Userinfo under lowercase names such as
            // birth_year and birth_day.
            var user = Get($"User/Get_Userinfo?u_idx={u_idx}")["ResultData"][0];
            Assert.Equal(new[] { "M", "1988", "07", "21", "Seoul" },
                new[] { (string)user["sex"], (string)user["birth_year"], (string)user["birth_month"], (string)user["birth_day"], (string)user["addr"] });
        }

        [Fact]
        public void UserLeave_WithThePassword_GivesADeleteDate_AndAWrongPasswordIsRefused()
        {
            int u_idx = Join(NewPhone(), "pw");
            Assert.Equal(-22, Code(Post("MyWallet/Set_User_Leave", new { u_idx, pwd = "bad" })));
            var left = Post("MyWallet/Set_User_Leave", new { u_idx, pwd = "pw" });
            Assert.Equal(1, Code(left));
            // deleteDate begins with a yyyy-MM-dd date followed by a space.
            Assert.Matches(@"^\d{4}-\d{2}-\d{2} ", (string)left["deleteDate"]);
            // A member who left reads back with u_status -3.
            Assert.Equal(-3, (int)Get($"User/Get_Userinfo?u_idx={u_idx}")["ResultData"][0]["u_status"]);
        }

        [Fact]
        public void CoinAutoExchangeUpdate_IsShownInTheUsersSettings()
        {
            int u_idx = Join(NewPhone(), "pw");
            Assert.Equal(1, Code(Post("MyWallet/Set_CoinAutoExchange_Update", new { u_idx, coin_auto_exchange = "Y" })));
            // The setting posted as coin_auto_exchange is read back as is_auto_exchange_coin.
            Assert.Equal("Y", (string)Get($"App/Get_Userinfo?u_idx={u_idx}")["ResultData"]["is_auto_exchange_coin"]);
        }

        [Fact]
        public void TempPasswordUpdate_MailsATempPasswordThatLogsIn_AndAnswersParameterAndDatabaseErrors()
        {
            string phone = NewPhone();
            Join(phone, "forgotten");
            // Password codes are checked with auth_type 5.
            var (auth_idx, code) = CheckedCode("send_sms_for_password", 5, phone);
            string mail = $"user{phone}@example.org";
            // A non-numeric auth_idx gives -10, the code doubled gives -14, and only the checked
            // code with its own auth_idx succeeds.
            Assert.Equal(-10, Code(Get($"User/Set_Userinfo_TempPassword_update?auth_idx=x&auth_phone={phone}&auth_num={code}&userMail={mail}")));
            Assert.Equal(-14, Code(Get($"User/Set_Userinfo_TempPassword_update?auth_idx={auth_idx}&auth_phone={phone}&auth_num={code}{code}&userMail={mail}")));
            Assert.Equal(1, Code(Get($"User/Set_Userinfo_TempPassword_update?auth_idx={auth_idx}&auth_phone={phone}&auth_num={code}&userMail={mail}")));

            // The mail body carries the temporary password as eight lowercase hex characters in
            // square brackets. Single also asserts that exactly one mail reached this address.
            string temp = Regex.Match(Mails(mail).Single(), @"\[([0-9a-f]{8})\]").Groups[1].Value;
            Assert.Equal(1, Login(phone, temp));
            Assert.Equal(-22, Login(phone, "forgotten"));
        }

        [Fact]
        public void SendTempPassword_DeliversTheMail_AndAnswersTheAddress()
        {
            string mail = $"someone{NewPhone()}@example.org";
            // This action answers the address in data rather than a ResultCode.
            Assert.Equal(mail, (string)Post("User/SendTempPassword", new { email = mail })["data"]);
            Assert.Single(Mails(mail));
        }
    }
}
