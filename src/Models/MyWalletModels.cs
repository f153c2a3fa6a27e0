/*
 * Request models bound for the wallet actions: leaving, password change, profile update and the
 * auto-exchange setting. MyWalletUserPasswordUpdate inherits u_idx and pwd from MyWalletUserLeave,
 * so it carries the current password together with the two new ones.
 */
namespace Belnenix.Models
{
    public class MyWalletUserLeave
    {
        public int u_idx { get; set; }
        public string pwd { get; set; }
    }

    public class MyWalletUserPasswordUpdate : MyWalletUserLeave
    {
        public string newPwd { get; set; }
        public string newPwd2 { get; set; }
    }

    public class MyWalletUserinfoUpdate
    {
        public int u_idx { get; set; }
        public string sex { get; set; }
        public string birth_Year { get; set; }
        public string birth_Month { get; set; }
        public string Birth_Day { get; set; }
        public string addr { get; set; }
    }

    public class CoinAutoExchangeUpdate
    {
        public int u_idx { get; set; }
        public string coin_auto_exchange { get; set; }
    }
}
