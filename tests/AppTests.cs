/*
 * End-to-end tests that call the site's App actions over HTTP, then check the JSON answers and
 * some database rows through the Site helpers. Each test makes its own user or device from
 * NewPhone. The log checks count tb_log rows before and after a failing call rather than expecting
 * a fixed number, so rows left by earlier runs do not matter.
 */
using static Belnenix.Tests.Site;

namespace Belnenix.Tests
{
    public class AppTests
    {
        [Fact]
        public void VersionCheck_AnswersTheSeededVersion_AndLogsAnEmptyOsType()
        {
            var android = Get("App/Get_AppVersionCheck?os_type=android");
            Assert.Equal(1, Code(android));
            Assert.Equal("1.0.3", (string)android["ResultData"]["app_version"]);

            // Counts the -11 rows for this page first, so the check below expects exactly one new
            // row from the empty os_type call.
            long logged = (long)Scalar("SELECT COUNT(*) FROM tb_log WHERE page = 'App/Get_AppVersionCheck' AND result_code = -11");
            Assert.Equal(-11, Code(Get("App/Get_AppVersionCheck?os_type=")));
            Assert.Equal(logged + 1, (long)Scalar("SELECT COUNT(*) FROM tb_log WHERE page = 'App/Get_AppVersionCheck' AND result_code = -11"));
        }

        [Fact]
        public void GetUserinfo_AnswersTheUser_AndErrParamForNoUser()
        {
            string phone = NewPhone();
            int u_idx = Join(phone, "pw");
            var answer = Get($"App/Get_Userinfo?u_idx={u_idx}");
            Assert.Equal(1, Code(answer));
            Assert.Equal(phone, (string)answer["ResultData"]["phone"]);
            // u_idx=0 matches no user, and the action answers -11 (Err_param).
            Assert.Equal(-11, Code(Get("App/Get_Userinfo?u_idx=0")));
        }

        [Fact]
        public void TempuserInsert_MakesOneTempUserADevice()
        {
            string device = "dev-" + NewPhone();
            var first = Get($"App/Set_Userinfo_Tempuser_Insert?device_id={device}&os_type=android&app_id=push");
            Assert.Equal(1, Code(first));
            Assert.Equal(0, (int)first["result"]["u_status"]);
            Assert.Equal(device, (string)first["result"]["device_id"]);
            // A second call with the same device_id and no app_id must return the same o_uidx as
            // the first.
            Assert.Equal((int)first["o_uidx"], (int)Get($"App/Set_Userinfo_Tempuser_Insert?device_id={device}&os_type=android")["o_uidx"]);
        }

        [Fact]
        public void AppidUpdate_StoresThePushId_AndLogsAnUnknownUser()
        {
            int u_idx = Join(NewPhone(), "pw");
            Assert.Equal(1, Code(Get($"App/Set_Appid_update?app_id=push-9&u_idx={u_idx}")));
            Assert.Equal("push-9", (string)Get($"App/Get_Userinfo?u_idx={u_idx}")["ResultData"]["app_id"]);

            long logged = (long)Scalar("SELECT COUNT(*) FROM tb_log WHERE page = 'App/Set_Appid_update'");
            // 999999 matches no user: the action answers -21 (NotRegistered) and adds one tb_log
            // row for this page.
            Assert.Equal(-21, Code(Get("App/Set_Appid_update?app_id=x&u_idx=999999")));
            Assert.Equal(logged + 1, (long)Scalar("SELECT COUNT(*) FROM tb_log WHERE page = 'App/Set_Appid_update'"));
        }

        [Fact]
        public void CheckInsert_OpensAVisitAtASeededBeacon_AndRefusesAnUnknownBeacon()
        {
            int u_idx = Join(NewPhone(), "pw");
            var opened = Get($"App/Set_Check_Insert?u_idx={u_idx}&{Beacon}");
            Assert.Equal(1, Code(opened));
            Assert.Equal(1, (int)opened["shop_idx"]);
            Assert.Equal("Cafe Gangnam", (string)opened["shop_name"]);
            // The returned certkey is 32 characters long and is later passed back as
            // check_certkey.
            Assert.Equal(32, ((string)opened["check_certkey"]).Length);
            Assert.NotEqual(1, Code(Get($"App/Set_Check_Insert?u_idx={u_idx}&beacon_uuid=E2C56DB5-DFFB-48D2-B060-D0F5A71096E0&Major=9&Minor=9")));
        }

        [Fact]
        public void CheckUpdate_CountsLevelsAndDeposit_ExchangesOnY_AndRefusesAWrongCertkey()
        {
            int u_idx = Join(NewPhone(), "pw");
            // After Visit(u_idx, 125), the update is expected to report use_hour 2 and check_level
            // 2, with 20 coins deposited and earned and nothing exchanged under exchange_yn=N.
            string certkey = Visit(u_idx, 125);
            var kept = Get($"App/Set_Check_Update?u_idx={u_idx}&{Beacon}&check_certkey={certkey}&exchange_yn=N");
            Assert.Equal(1, Code(kept));
            Assert.Equal(new[] { 2, 2, 20, 20, 0 }, new[] { (int)kept["use_hour"], (int)kept["check_level"], (int)kept["deposit_coin"], (int)kept["get_mintcoin"], (int)kept["exchange_coin"] });

            // exchange_yn=Y moves the 20 deposited coins to the user, leaving deposit_coin 0 and a
            // balance of 20; a repeat exchanges 0.
            var exchanged = Get($"App/Set_Check_Update?u_idx={u_idx}&{Beacon}&check_certkey={certkey}&exchange_yn=Y");
            Assert.Equal(20, (int)exchanged["exchange_coin"]);
            Assert.Equal(0, (int)exchanged["deposit_coin"]);
            Assert.NotEqual("", (string)exchanged["exchange_datetime"]);
            Assert.Equal(20, (int)Get($"App/Get_Userinfo?u_idx={u_idx}")["ResultData"]["coin"]);
            Assert.Equal(0, (int)Get($"App/Set_Check_Update?u_idx={u_idx}&{Beacon}&check_certkey={certkey}&exchange_yn=Y")["exchange_coin"]);

            var wrong = Get($"App/Set_Check_Update?u_idx={u_idx}&{Beacon}&check_certkey=nope&exchange_yn=Y");
            Assert.NotEqual(1, Code(wrong));
            Assert.NotEqual("", (string)wrong["error"]);
        }

        [Fact]
        public void CheckOut_ClosesTheVisit_AndWritesItsTimeAndCoinHistory()
        {
            int u_idx = Join(NewPhone(), "pw");
            string certkey = Visit(u_idx, 70);
            // After Visit(u_idx, 70), checkout earns 10 coins and log_hist_idx holds two numbers
            // joined by a comma; the minute history then shows 70 and the coin history 10.
            var closed = Get($"App/Set_Check_Out?u_idx={u_idx}&{Beacon}&check_certkey={certkey}&exchange_yn=Y");
            Assert.Equal(1, Code(closed));
            Assert.Equal(10, (int)closed["get_mintcoin"]);
            Assert.Matches(@"^\d+,\d+$", (string)closed["log_hist_idx"]);
            Assert.Equal(10, (int)Get($"App/Get_Userinfo?u_idx={u_idx}")["ResultData"]["coin"]);
            Assert.Equal(70, (int)Get($"History/Get_History_min_List?u_idx={u_idx}")["ResultData"][0]["use_min"]);
            Assert.Equal(10, (int)Get($"History/Get_History_Coin_List?u_idx={u_idx}")["ResultData"][0]["coin"]);
            // The visit is closed, so checking out again with the same certkey fails.
            Assert.NotEqual(1, Code(Get($"App/Set_Check_Out?u_idx={u_idx}&{Beacon}&check_certkey={certkey}&exchange_yn=Y")));
        }

        [Fact]
        public void UserConfigUpdate_StoresTheGivenSettings_AndKeepsTheEmptyOnes()
        {
            int u_idx = Join(NewPhone(), "pw");
            // Only isPush and isAutoCheckin are sent; the other two must keep the new user's
            // values, expected as Y for is_notice and N for is_auto_exchange_coin.
            Assert.Equal(1, Code(Get($"App/Usp_Web_Set_User_Config_Update?u_idx={u_idx}&isPush=N&isAutoCheckin=N")));
            var user = Get($"App/Get_Userinfo?u_idx={u_idx}")["ResultData"];
            Assert.Equal(new[] { "Y", "N", "N", "N" }, new[] { (string)user["is_notice"], (string)user["is_push"], (string)user["is_auto_exchange_coin"], (string)user["is_auto_checkin"] });
        }
    }
}
