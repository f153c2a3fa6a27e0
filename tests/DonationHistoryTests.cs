/*
 * Exercises the donation and history endpoints of the running site over HTTP, seeding balances and
 * history rows straight into the database with Scalar so each check starts from known numbers.
 * Member joins a fresh phone through the full SMS flow and then overwrites its coin column.
 * Balance, Raised and Ids pull one value or one id column out of an answer's ResultData. The tests
 * lean on the seeded campaigns 1 to 3 and shop 1, and each test makes its own members so per-user
 * counts are not disturbed by other tests.
 */
using System.Linq;
using System.Text.Json.Nodes;
using static Belnenix.Tests.Site;

namespace Belnenix.Tests
{
    public class DonationHistoryTests
    {
        static int Member(int coin)
        {
            int u_idx = Join(NewPhone(), "pw");
            // Sets the balance after joining, so Member(50) yields a user holding exactly 50 coins
            // whatever the join flow left in the column.
            Scalar("UPDATE tb_user SET coin = @c WHERE u_idx = @u", ("@c", coin), ("@u", u_idx));
            return u_idx;
        }

        static int Balance(int u_idx)
        {
            // The App userinfo answer carries ResultData as a single object, so coin is read
            // without the [0] that the User/Get_Userinfo answers need.
            return (int)Get($"App/Get_Userinfo?u_idx={u_idx}")["ResultData"]["coin"];
        }

        static int Raised(int d_idx)
        {
            // The campaign detail answers a list, and its first row's sum_coin is taken as the
            // campaign's running total.
            return (int)Get($"Donation/Get_Donation_detail?d_idx={d_idx}")["ResultData"][0]["sum_coin"];
        }

        static int[] Ids(JsonNode list, string column)
        {
            // Keeps the rows in answer order, so comparing the result with an array also checks
            // the ordering the endpoint returns.
            return list["ResultData"].AsArray().Select(r => (int)r[column]).ToArray();
        }

        [Fact]
        public void DonationList_AnswersTheSeededCampaignsOfThePage()
        {
            var list = Get("Donation/Get_Donation_list?page=1");
            Assert.Equal(1, Code(list));
            Assert.True((int)list["totalpage"] >= 1);
            Assert.Contains(2, Ids(list, "d_idx"));
            // Asking for the page after the last one still succeeds at the HTTP level, which Get
            // asserts, and yields an empty ResultData rather than an error code.
            Assert.Empty(Get($"Donation/Get_Donation_list?page={(int)list["totalpage"] + 1}")["ResultData"].AsArray());
        }

        [Fact]
        public void DonationUse_MovesCoinsToTheCampaign_AndRefusesMoreThanTheBalance()
        {
            int u_idx = Member(50);
            int before = Raised(2);
            // Donating 30 of 50 coins leaves 50 - 30 = 20.
            Assert.Equal(1, Code(Get($"Donation/Set_Donation_Use?u_idx={u_idx}&d_idx=2&coin=30")));
            Assert.Equal(20, Balance(u_idx));
            // Uses >= because campaign 2 is shared, so other donations may land between the two
            // reads.
            Assert.True(Raised(2) >= before + 30);

            // 21 is one more than the remaining 20, so the request is refused and the balance
            // stays at 20.
            Assert.NotEqual(1, Code(Get($"Donation/Set_Donation_Use?u_idx={u_idx}&d_idx=2&coin=21")));
            Assert.Equal(20, Balance(u_idx));
            // The newest coin history row is still the -30 donation, so the refused attempt wrote
            // no history row.
            Assert.Equal(-30, (int)Get($"History/Get_History_Coin_List?u_idx={u_idx}")["ResultData"][0]["coin"]);
        }

        [Fact]
        public void DonationHistory_ListsWhoGave_AndTheUsersDonationListSumsThem()
        {
            int u_idx = Member(100);
            Get($"Donation/Set_Donation_Use?u_idx={u_idx}&d_idx=3&coin=10");
            // Campaign 3 gets its donation first and campaign 1 second. Their answers are not
            // checked here, though Get still requires an HTTP success.
            Get($"Donation/Set_Donation_Use?u_idx={u_idx}&d_idx=1&coin=15");

            var givers = Get("Donation/Get_Donation_History?d_idx=3&page=1");
            Assert.Equal(1, Code(givers));
            Assert.True((int)givers["totalPage"] >= 1);
            // This member's donation must be row 0 of campaign 3's givers.
            Assert.Equal(u_idx, (int)givers["ResultData"][0]["u_idx"]);

            var mine = Get($"History/Get_History_Donation_List?u_idx={u_idx}&page=1");
            Assert.Equal(new[] { 1, 3 }, Ids(mine, "d_idx"));
            // SumCoin totals the member's donations, 10 + 15 = 25, and both rows fit on one page.
            Assert.Equal(25, (int)mine["SumCoin"]);
            Assert.Equal(1, (int)mine["totalpage"]);
        }

        [Fact]
        public void HistoryLists_AreNewestFirstAndPaged()
        {
            int u_idx = Member(0);
            // Eleven coupon rows with a page size of 10 give totalpage 2. Page 1 starts with the
            // newest, "coupon 11", and page 2 holds only the oldest, "coupon 1".
            for (int i = 1; i <= 11; i++)
                Scalar("INSERT INTO tb_hist_coupon (u_idx, coupon_name) VALUES (@u, @n)", ("@u", u_idx), ("@n", "coupon " + i));
            var first = Get($"History/Get_History_Coupon_List?u_idx={u_idx}&page=1");
            Assert.Equal(2, (int)first["totalpage"]);
            Assert.Equal("coupon 11", (string)first["ResultData"][0]["coupon_name"]);
            Assert.Equal(10, first["ResultData"].AsArray().Count);
            Assert.Equal("coupon 1", (string)Get($"History/Get_History_Coupon_List?u_idx={u_idx}&page=2")["ResultData"][0]["coupon_name"]);

            // The visits start 61 and 5 minutes back and are checked out in that order, so a
            // newest-first minute list reads 5 then 61.
            var visits = new[] { Visit(u_idx, 61), Visit(u_idx, 5) };
            foreach (var certkey in visits)
                Get($"App/Set_Check_Out?u_idx={u_idx}&check_certkey={certkey}&exchange_yn=Y");
            Assert.Equal(new[] { 5, 61 }, Get($"History/Get_History_min_List?u_idx={u_idx}")["ResultData"].AsArray().Select(r => (int)r["use_min"]).ToArray());
            // The member started at zero coins, so the two coin rows are one for each checkout
            // made with exchange_yn=Y.
            Assert.Equal(2, Get($"History/Get_History_Coin_List?u_idx={u_idx}")["ResultData"].AsArray().Count);
        }

        [Fact]
        public void HistoryDeletes_RemoveTheUsersListedRows_AndRefuseAnotherUsersRow()
        {
            int u_idx = Member(0), other = Member(0);
            // u_idx appears twice, so this member gets two rows in each history table and the
            // other member gets one.
            foreach (var user in new[] { u_idx, u_idx, other })
            {
                Scalar("INSERT INTO tb_hist_coupon (u_idx, coupon_name) VALUES (@u, 'c')", ("@u", user));
                Scalar("INSERT INTO tb_hist_min (u_idx, shop_idx, use_min) VALUES (@u, 1, 5)", ("@u", user));
                Scalar("INSERT INTO tb_hist_coin (u_idx, coin, hist_type) VALUES (@u, 1, 'checkin')", ("@u", user));
            }
            // Each pair holds the delete action's name and the list action's name, which differ in
            // case for the minute history.
            foreach (var (kind, list) in new[] { ("Coupon", "Coupon"), ("Min", "min"), ("Coin", "Coin") })
            {
                int[] mine = Ids(Get($"History/Get_History_{list}_List?u_idx={u_idx}"), "hist_idx");
                int theirs = Ids(Get($"History/Get_History_{list}_List?u_idx={other}"), "hist_idx")[0];

                // A delete list that mixes one of this member's rows with another member's row is
                // refused as a whole. The member keeps both rows and the other member keeps
                // theirs.
                Assert.NotEqual(1, Code(Post($"History/Set_History_{kind}_Delete", new { u_idx, history_idx = $"{mine[0]},{theirs}" })));
                Assert.Equal(2, Ids(Get($"History/Get_History_{list}_List?u_idx={u_idx}"), "hist_idx").Length);
                Assert.Single(Ids(Get($"History/Get_History_{list}_List?u_idx={other}"), "hist_idx"));

                // Deleting only the member's own ids, comma-joined, succeeds and empties that
                // list.
                Assert.Equal(1, Code(Post($"History/Set_History_{kind}_Delete", new { u_idx, history_idx = string.Join(",", mine) })));
                Assert.Empty(Ids(Get($"History/Get_History_{list}_List?u_idx={u_idx}"), "hist_idx"));
            }
        }
    }
}
