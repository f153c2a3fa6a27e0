/*
 * Target of ToModel for Usp_Web_Get_Userinfo_By_idx. Each property is filled from the result
 * column of the same name and converted with Convert.ChangeType. A property whose column is
 * missing or NULL keeps its default, so int properties such as u_status and coin need columns
 * convertible to int.
 */
namespace Velveria.Framework.Entities
{
    // One user as Usp_Web_Get_Userinfo_By_idx returns it (no password).
    public class UserInfoViewModel
    {
        public int u_idx { get; set; }
        public int u_status { get; set; }
        public string phone { get; set; }
        public string email { get; set; }
        public string sex { get; set; }
        public string birth_year { get; set; }
        public string birth_month { get; set; }
        public string birth_day { get; set; }
        public string addr { get; set; }
        public string device_id { get; set; }
        public string app_id { get; set; }
        public string os_type { get; set; }
        public int coin { get; set; }
        public string is_notice { get; set; }
        public string is_push { get; set; }
        public string is_auto_exchange_coin { get; set; }
        public string is_auto_checkin { get; set; }
        public string reg_date { get; set; }
        public string delete_date { get; set; }
    }
}
