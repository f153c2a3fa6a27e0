namespace Belnenix.Models
{
    // A beacon seen by the app: beacon_uuid, Major and Minor name the shop.
    public class CheckinModel
    {
        public int u_idx { get; set; }
        public string beacon_uuid { get; set; }
        public int Major { get; set; }
        public int Minor { get; set; }
        public string check_ip { get; set; }
        public string la { get; set; }
        public string lo { get; set; }
        public string gps_enable { get; set; }
    }

    public class CheckUpdateModel : CheckinModel
    {
        public string check_certkey { get; set; }
        public string exchange_yn { get; set; }
    }

    public class CheckOutModel : CheckUpdateModel
    {
    }
}
