/*
 * Request models bound for the SMS and account actions. LoginModel and JoinModel extend
 * UserHoldModel, so they carry auth_idx, phone and auth_num along with their own fields.
 * JoinTemptransferModel and JoinTempModel add the u_idx of a temporary user on top. CheckSMSModel
 * and UserTempPwdUpdateModel name the phone field auth_phone rather than phone.
 */
namespace Belnenix.Models
{
    public class SendSMSModel
    {
        public int u_idx { get; set; }
        public string auth_phone { get; set; }
    }

    public class CheckSMSModel
    {
        public int auth_idx { get; set; }
        public int auth_type { get; set; }
        public string auth_phone { get; set; }
        public string auth_num { get; set; }
    }

    // A checked SMS code (auth_idx, phone, auth_num) comes with each of the models below.
    public class UserHoldModel
    {
        public int auth_idx { get; set; }
        public string phone { get; set; }
        public string auth_num { get; set; }
    }

    public class LoginModel : UserHoldModel
    {
        public string pwd { get; set; }
        public string new_phone { get; set; }
        public string device_id { get; set; }
        public string app_id { get; set; }
        public string os_type { get; set; }
    }

    /// <summary>
    /// Inherits pwd, new_phone and the device fields from LoginModel, matching the inputs of
    /// Usp_Web_Set_Userinfo_Tempuser_Transfer.
    /// </summary>
    public class JoinTemptransferModel : LoginModel
    {
        public int u_idx { get; set; }
    }

    public class JoinModel : UserHoldModel
    {
        public string pwd { get; set; }
        public string pwd2 { get; set; }
        public string birth_year { get; set; }
        public string birth_month { get; set; }
        public string birth_day { get; set; }
        public string email { get; set; }
        public string sex { get; set; }
        public string addr { get; set; }
        public string device_id { get; set; }
        public string app_id { get; set; }
        public string os_type { get; set; }
    }

    public class JoinTempModel : JoinModel
    {
        public int u_idx { get; set; }
    }

    public class UserTempPwdUpdateModel
    {
        public int auth_idx { get; set; }
        public string auth_phone { get; set; }
        public string auth_num { get; set; }
        public string userMail { get; set; }
    }
}
