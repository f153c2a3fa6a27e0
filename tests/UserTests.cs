/*
 * Tests the SMS authentication and account lifecycle endpoints. A send_sms action creates an auth
 * record and answers its auth_idx, SmsCode reads the texted code, and Set_Auth_CheckProcess checks
 * it with an auth_type before an action such as join, login, hold or transfer accepts the same
 * auth_idx and code. These tests use auth_type 1 for join, 2 for login and 3 for leave. The
 * assertions pin the result codes: -20 for a joined phone, -21 for an unknown phone, -22 for a
 * wrong password, -23 for an unchecked or wrong code, -24 for a blocked phone, -26 for a member on
 * hold, and -10 for a missing or invalid parameter.
 */
using static Belnenix.Tests.Site;

namespace Belnenix.Tests
{
    public class UserTests
    {
        [Fact]
        public void SendSmsForJoin_TextsANewPhoneACode_AndAnswersAlreadyJoinWithOnlyTheStatusOfAMember()
        {
            string phone = NewPhone();
            var sent = Get($"User/send_sms_for_join?auth_phone={phone}");
            Assert.Equal(1, Code(sent));
            Assert.True((int)sent["auth_idx"] > 0);
            // A first send to a new phone reports auth_count 1.
            Assert.Equal(1, (int)sent["auth_count"]);
            Assert.Matches(@"^\d{6}$", SmsCode(phone));

            Join(phone, "pw");
            var again = Get($"User/send_sms_for_join?auth_phone={phone}");
            Assert.Equal(-20, Code(again));
            // The exact JSON comparison proves the already-joined answer carries nothing but the
            // member's status.
            Assert.Equal("[{\"u_status\":1}]", again["ResultData"].ToJsonString());
        }

        [Fact]
        public void SendSmsForLoginRejoinPassword_TextAMember_AndRejoinPasswordRefuseAnUnknownPhone()
        {
            string phone = NewPhone();
            Join(phone, "pw");
            foreach (var action in new[] { "send_sms_for_login", "send_sms_for_rejoin", "send_sms_for_password" })
            {
                var sent = Get($"User/{action}?auth_phone={phone}");
                Assert.Equal(1, Code(sent));
                Assert.True((int)sent["auth_idx"] > 0);
            }
            // Rejoin and password codes are refused with -21 for a phone with no member. The login
            // send is not checked for that case.
            Assert.Equal(-21, Code(Get($"User/send_sms_for_rejoin?auth_phone={NewPhone()}")));
            Assert.Equal(-21, Code(Get($"User/send_sms_for_password?auth_phone={NewPhone()}")));
        }

        [Fact]
        public void SendSmsForLeave_TextsAnActiveMember_AndRefusesNoUserAnotherPhoneAndAMemberOnHold()
        {
            string phone = NewPhone();
            int u_idx = Join(phone, "pw");
            // Leave codes need a real u_idx, and the phone must belong to that member.
            Assert.Equal(-10, Code(Get($"User/send_sms_for_leave?u_idx=0&auth_phone={phone}")));
            Assert.Equal(-30001, Code(Get($"User/send_sms_for_leave?u_idx={u_idx}&auth_phone={NewPhone()}")));
            var (auth_idx, code) = CheckedCode("send_sms_for_leave", 3, phone, u_idx);

            Assert.Equal(1, Code(Get($"User/Set_Userinfo_Hold?auth_idx={auth_idx}&phone={phone}&auth_num={code}")));
            // Once on hold, the member can no longer ask for a leave code.
            Assert.Equal(-26, Code(Get($"User/send_sms_for_leave?u_idx={u_idx}&auth_phone={phone}")));
        }

        [Fact]
        public void AuthCheckProcess_CountsWrongCodes_AndBlocksThePhoneAtTheFifth()
        {
            string phone = NewPhone();
            int auth_idx = (int)Get($"User/send_sms_for_join?auth_phone={phone}")["auth_idx"];
            string code = SmsCode(phone);
            // Picks a code that surely differs from the texted one, even when the texted code is
            // 000000.
            string wrong = code == "000000" ? "111111" : "000000";
            for (int i = 1; i <= 4; i++)
            {
                var failed = Get($"User/Set_Auth_CheckProcess?auth_idx={auth_idx}&auth_type=1&auth_phone={phone}&auth_num={wrong}");
                Assert.Equal(-23, Code(failed));
                // Each of the first four wrong codes returns -23 and raises auth_count to 1, 2, 3
                // and 4.
                Assert.Equal(i, (int)failed["auth_count"]);
            }
            Assert.Equal(-24, Code(Get($"User/Set_Auth_CheckProcess?auth_idx={auth_idx}&auth_type=1&auth_phone={phone}&auth_num={wrong}")));
            var blocked = Get($"User/Set_Auth_CheckProcess?auth_idx={auth_idx}&auth_type=1&auth_phone={phone}&auth_num={code}");
            // The fifth wrong code blocks the phone. From then on even the right code gets -24,
            // along with a non-empty block_endDate.
            Assert.Equal(-24, Code(blocked));
            Assert.NotEqual("", (string)blocked["block_endDate"]);
        }

        [Fact]
        public void UserinfoInsert_JoinsAfterACheckedCode_AndRefusesOtherPasswordsAnUncheckedCodeAndAJoinedPhone_GetUserinfoShowsIt()
        {
            string phone = NewPhone();
            int auth_idx = (int)Get($"User/send_sms_for_join?auth_phone={phone}")["auth_idx"];
            string code = SmsCode(phone);
            // Joining before the code is checked is refused with -23. After the check, mismatched
            // passwords get -22.
            Assert.Equal(-23, Code(Post("User/Set_Userinfo_Insert", new { auth_idx, phone, auth_num = code, pwd = "a", pwd2 = "a" })));
            Assert.Equal(1, Code(Get($"User/Set_Auth_CheckProcess?auth_idx={auth_idx}&auth_type=1&auth_phone={phone}&auth_num={code}")));
            Assert.Equal(-22, Code(Post("User/Set_Userinfo_Insert", new { auth_idx, phone, auth_num = code, pwd = "a", pwd2 = "b" })));

            var joined = Post("User/Set_Userinfo_Insert", new { auth_idx, phone, auth_num = code, pwd = "a", pwd2 = "a", email = "a@example.org" });
            Assert.Equal(1, Code(joined));
            var user = Get($"User/Get_Userinfo?u_idx={(int)joined["u_idx"]}")["ResultData"][0];
            Assert.Equal(phone, (string)user["phone"]);
            Assert.Equal(1, (int)user["u_status"]);
            Assert.Equal(-10, Code(Get("User/Get_Userinfo?u_idx=0")));
            // Reusing the same auth for the phone that just joined gives -20.
            Assert.Equal(-20, Code(Post("User/Set_Userinfo_Insert", new { auth_idx, phone, auth_num = code, pwd = "a", pwd2 = "a" })));
        }

        [Fact]
        public void UserinfoLogin_WithTheRightPassword_StoresTheDevice_AndAWrongPasswordIsRefused()
        {
            string phone = NewPhone();
            int u_idx = Join(phone, "secret");
            var (auth_idx, code) = CheckedCode("send_sms_for_login", 2, phone);
            Assert.Equal(-22, Code(Post("User/Set_Userinfo_Login", new { auth_idx, phone, auth_num = code, pwd = "wrong", device_id = "d2" })));

            // The refused login did not use up the checked code, since the same auth_idx and code
            // still log in. The login also stores the device, push id and OS shown by
            // Get_Userinfo.
            var login = Post("User/Set_Userinfo_Login", new { auth_idx, phone, auth_num = code, pwd = "secret", device_id = "phone-2", app_id = "push-2", os_type = "ios" });
            Assert.Equal(1, Code(login));
            Assert.Equal(u_idx, (int)login["u_idx"]);
            var user = Get($"User/Get_Userinfo?u_idx={u_idx}")["ResultData"][0];
            Assert.Equal(new[] { "phone-2", "push-2", "ios" }, new[] { (string)user["device_id"], (string)user["app_id"], (string)user["os_type"] });
        }

        [Fact]
        public void TempuserJoin_TurnsTheTempUserIntoAMember_AndAnswersAlreadyJoinForAJoinedPhone()
        {
            int u_idx = (int)Get($"App/Set_Userinfo_Tempuser_Insert?device_id=dev-{NewPhone()}&os_type=android")["o_uidx"];
            string phone = NewPhone();
            var (auth_idx, code) = CheckedCode("send_sms_for_join", 1, phone);
            var joined = Post("User/Set_Userinfo_Tempuser_Join", new { u_idx, auth_idx, phone, auth_num = code, pwd = "pw", pwd2 = "pw", os_type = "android" });
            Assert.Equal(1, Code(joined));
            // The temporary user keeps its u_idx and becomes an active member with u_status 1 and
            // the phone.
            Assert.Equal(u_idx, (int)joined["u_idx"]);
            var user = Get($"User/Get_Userinfo?u_idx={u_idx}")["ResultData"][0];
            Assert.Equal(1, (int)user["u_status"]);
            Assert.Equal(phone, (string)user["phone"]);

            int other = (int)Get($"App/Set_Userinfo_Tempuser_Insert?device_id=dev-{NewPhone()}&os_type=android")["o_uidx"];
            // A second temporary user cannot join with a phone that is already a member's.
            Assert.Equal(-20, Code(Post("User/Set_Userinfo_Tempuser_Join", new { u_idx = other, auth_idx, phone, auth_num = code, pwd = "pw", pwd2 = "pw" })));
        }

        [Fact]
        public void TempuserTransfer_MovesTheTempUsersCoinsToTheMember_AndAWrongPasswordIsRefused()
        {
            string phone = NewPhone();
            int member = Join(phone, "pw");
            int temp = (int)Get($"App/Set_Userinfo_Tempuser_Insert?device_id=dev-{NewPhone()}&os_type=ios")["o_uidx"];
            // The temporary user gets 7 coins. The transfer then uses a login code (auth_type 2)
            // for the member's phone.
            Scalar("UPDATE tb_user SET coin = 7 WHERE u_idx = @u", ("@u", temp));
            var (auth_idx, code) = CheckedCode("send_sms_for_login", 2, phone);
            Assert.Equal(-22, Code(Post("User/Set_Userinfo_Tempuser_Transfer", new { u_idx = temp, auth_idx, phone, auth_num = code, pwd = "bad" })));

            var moved = Post("User/Set_Userinfo_Tempuser_Transfer", new { u_idx = temp, auth_idx, phone, auth_num = code, pwd = "pw", device_id = "new-device" });
            Assert.Equal(1, Code(moved));
            Assert.Equal(member, (int)moved["u_idx"]);
            var user = Get($"User/Get_Userinfo?u_idx={member}")["ResultData"][0];
            // The fresh member ends with exactly the 7 moved coins and the new device_id, and the
            // temporary user is marked with u_status -1.
            Assert.Equal(7, (int)user["coin"]);
            Assert.Equal("new-device", (string)user["device_id"]);
            Assert.Equal(-1, (int)Get($"User/Get_Userinfo?u_idx={temp}")["ResultData"][0]["u_status"]);
        }

        [Fact]
        public void UserinfoHold_PutsTheMemberOnHold_AndWantsTheCode()
        {
            string phone = NewPhone();
            int u_idx = Join(phone, "pw");
            var (auth_idx, code) = CheckedCode("send_sms_for_leave", 3, phone, u_idx);
            // Without auth_num the hold is refused with -10. With the checked code it succeeds and
            // sets u_status to -3.
            Assert.Equal(-10, Code(Get($"User/Set_Userinfo_Hold?auth_idx={auth_idx}&phone={phone}")));
            Assert.Equal(1, Code(Get($"User/Set_Userinfo_Hold?auth_idx={auth_idx}&phone={phone}&auth_num={code}")));
            Assert.Equal(-3, (int)Get($"User/Get_Userinfo?u_idx={u_idx}")["ResultData"][0]["u_status"]);
        }
    }
}
