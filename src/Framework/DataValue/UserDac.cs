/*
 * Wraps the user-account stored procedures: lookup by phone or index, SMS authentication records,
 * joining, login, temporary users, password and profile changes, holds and leaving. Each method
 * sends named IN parameters and reads the OUT parameters after the call, with NULL becoming 0 or
 * "". Most methods return the o_result code that RunResult appends. A temporary user starts with
 * Tempuser_Insert, which hands back a u_idx. That index then goes to Tempuser_Join, or as
 * temp_u_idx to Tempuser_Transfer.
 */
using System.Data;
using MySqlConnector;
using Velveria.Framework.Entities;

namespace Velveria.Framework.DataValue.User
{
    public class UserDac : DacBase
    {
        public DataTable Usp_Web_Get_Userinfo_By_phone(string phone)
        {
            return Run("Usp_Web_Get_Userinfo_By_phone", In("p_phone", phone));
        }

        // phone "" finds the user by u_idx alone
        public DataTable Usp_Web_Get_Userinfo_By_idx(int u_idx, string phone)
        {
            return Run("Usp_Web_Get_Userinfo_By_idx", In("p_u_idx", u_idx), In("p_phone", phone));
        }

        /// <summary>
        /// Calls the two-argument overload with an empty phone and maps the first row to
        /// UserInfoViewModel, returning null when no row comes back.
        /// </summary>
        public UserInfoViewModel Usp_Web_Get_Userinfo_By_idx(int u_idx)
        {
            return ToModel<UserInfoViewModel>(Usp_Web_Get_Userinfo_By_idx(u_idx, ""));
        }

        /// <summary>
        /// The incoming values of auth_idx, auth_count and endDate are never sent; all three are
        /// overwritten with the procedure's outputs after the call.
        /// </summary>
        public int Usp_Web_Set_Auth_Insert(int auth_type, string auth_phone, string auth_num, ref int auth_idx, ref int auth_count, ref string endDate)
        {
            var o_auth_idx = Out("o_auth_idx", MySqlDbType.Int32);
            var o_auth_count = Out("o_auth_count", MySqlDbType.Int32);
            var o_end_date = Out("o_end_date", MySqlDbType.VarChar);
            int result = RunResult("Usp_Web_Set_Auth_Insert", In("p_auth_type", auth_type), In("p_auth_phone", auth_phone), In("p_auth_num", auth_num), o_auth_idx, o_auth_count, o_end_date);
            auth_idx = ToInt(o_auth_idx);
            auth_count = ToInt(o_auth_count);
            endDate = ToStr(o_end_date);
            return result;
        }

        /// <summary>
        /// Sends the auth record's index, type, phone and code, and returns o_result together with
        /// the o_auth_count and o_end_date outputs.
        /// </summary>
        public int Usp_Web_Set_Auth_CheckProcess(int auth_idx, int auth_type, string auth_phone, string auth_num, out int auth_count, out string endDate)
        {
            var o_auth_count = Out("o_auth_count", MySqlDbType.Int32);
            var o_end_date = Out("o_end_date", MySqlDbType.VarChar);
            int result = RunResult("Usp_Web_Set_Auth_CheckProcess", In("p_auth_idx", auth_idx), In("p_auth_type", auth_type), In("p_auth_phone", auth_phone), In("p_auth_num", auth_num), o_auth_count, o_end_date);
            auth_count = ToInt(o_auth_count);
            endDate = ToStr(o_end_date);
            return result;
        }

        /// <summary>
        /// Unlike CheckProcess, this call reads no OUT value besides o_result.
        /// </summary>
        public int Usp_Web_Get_Auth_Check(int auth_idx, string auth_phone, string auth_num)
        {
            return RunResult("Usp_Web_Get_Auth_Check", In("p_auth_idx", auth_idx), In("p_auth_phone", auth_phone), In("p_auth_num", auth_num));
        }

        /// <summary>
        /// u_idx receives o_u_idx after the call, or 0 when the procedure leaves it NULL.
        /// </summary>
        public int Usp_Web_Set_Userinfo_Insert(string pwd, string phone, string birth_year, string birth_month, string birth_day, string email, string sex, string addr,
            string device_id, string app_id, string os_type, out int u_idx)
        {
            var o_u_idx = Out("o_u_idx", MySqlDbType.Int32);
            int result = RunResult("Usp_Web_Set_Userinfo_Insert", In("p_pwd", pwd), In("p_phone", phone), In("p_birth_year", birth_year), In("p_birth_month", birth_month),
                In("p_birth_day", birth_day), In("p_email", email), In("p_sex", sex), In("p_addr", addr), In("p_device_id", device_id), In("p_app_id", app_id), In("p_os_type", os_type), o_u_idx);
            u_idx = ToInt(o_u_idx);
            return result;
        }

        /// <summary>
        /// new_phone is sent alongside phone, and o_u_idx comes back through u_idx, 0 when NULL.
        /// </summary>
        public int Usp_Web_Set_Userinfo_Login(string pwd, string phone, string new_phone, string device_id, string app_id, string os_type, out int u_idx)
        {
            var o_u_idx = Out("o_u_idx", MySqlDbType.Int32);
            int result = RunResult("Usp_Web_Set_Userinfo_Login", In("p_pwd", pwd), In("p_phone", phone), In("p_new_phone", new_phone),
                In("p_device_id", device_id), In("p_app_id", app_id), In("p_os_type", os_type), o_u_idx);
            u_idx = ToInt(o_u_idx);
            return result;
        }

        /// <summary>
        /// Sends the existing u_idx as an input; unlike Userinfo_Insert, no index comes back.
        /// </summary>
        public int Usp_Web_Set_Userinfo_Tempuser_Join(int u_idx, string pwd, string phone, string birth_year, string birth_month, string birth_day, string email, string sex, string addr,
            string device_id, string app_id, string os_type)
        {
            return RunResult("Usp_Web_Set_Userinfo_Tempuser_Join", In("p_u_idx", u_idx), In("p_pwd", pwd), In("p_phone", phone), In("p_birth_year", birth_year), In("p_birth_month", birth_month),
                In("p_birth_day", birth_day), In("p_email", email), In("p_sex", sex), In("p_addr", addr), In("p_device_id", device_id), In("p_app_id", app_id), In("p_os_type", os_type));
        }

        /// <summary>
        /// temp_u_idx goes in as p_temp_u_idx and o_u_idx comes back as u_idx, so the two are
        /// separate values.
        /// </summary>
        public int Usp_Web_Set_Userinfo_Tempuser_Transfer(int temp_u_idx, string pwd, string phone, string new_phone, string device_id, string app_id, string os_type, out int u_idx)
        {
            var o_u_idx = Out("o_u_idx", MySqlDbType.Int32);
            int result = RunResult("Usp_Web_Set_Userinfo_Tempuser_Transfer", In("p_temp_u_idx", temp_u_idx), In("p_pwd", pwd), In("p_phone", phone), In("p_new_phone", new_phone),
                In("p_device_id", device_id), In("p_app_id", app_id), In("p_os_type", os_type), o_u_idx);
            u_idx = ToInt(o_u_idx);
            return result;
        }

        public int Usp_Web_Set_Userinfo_Hold(string phone)
        {
            return RunResult("Usp_Web_Set_Userinfo_Hold", In("p_phone", phone));
        }

        /// <summary>
        /// temp_pwd is whatever the procedure puts in o_temp_pwd, or "" when NULL.
        /// </summary>
        public int Usp_Web_Set_Userinfo_TempPassword_update(int auth_idx, string auth_phone, string auth_num, out string temp_pwd)
        {
            var o_temp_pwd = Out("o_temp_pwd", MySqlDbType.VarChar);
            int result = RunResult("Usp_Web_Set_Userinfo_TempPassword_update", In("p_auth_idx", auth_idx), In("p_auth_phone", auth_phone), In("p_auth_num", auth_num), o_temp_pwd);
            temp_pwd = ToStr(o_temp_pwd);
            return result;
        }

        /// <summary>
        /// Returns nothing itself: ResultCode carries o_result and u_idx carries o_u_idx. The tests
        /// expect a second call with the same device_id to give back the same index.
        /// </summary>
        public void Usp_Web_Set_Userinfo_Tempuser_Insert(string device_id, string app_id, string os_type, out int ResultCode, out int u_idx)
        {
            var o_u_idx = Out("o_u_idx", MySqlDbType.Int32);
            ResultCode = RunResult("Usp_Web_Set_Userinfo_Tempuser_Insert", In("p_device_id", device_id), In("p_app_id", app_id), In("p_os_type", os_type), o_u_idx);
            u_idx = ToInt(o_u_idx);
        }

        public int Usp_Web_Set_Appid_update(int u_idx, string app_id)
        {
            return RunResult("Usp_Web_Set_Appid_update", In("p_u_idx", u_idx), In("p_app_id", app_id));
        }

        public int Usp_Web_Set_Userinfo_Password_update(int u_idx, string pwd, string new_pwd)
        {
            return RunResult("Usp_Web_Set_Userinfo_Password_update", In("p_u_idx", u_idx), In("p_pwd", pwd), In("p_new_pwd", new_pwd));
        }

        public int Usp_Web_Set_Userinfo_update(int u_idx, string sex, string birth_year, string birth_month, string birth_day, string addr)
        {
            return RunResult("Usp_Web_Set_Userinfo_update", In("p_u_idx", u_idx), In("p_sex", sex), In("p_birth_year", birth_year), In("p_birth_month", birth_month),
                In("p_birth_day", birth_day), In("p_addr", addr));
        }

        /// <summary>
        /// delete_date is read from o_delete_date after the call, or "" when NULL.
        /// </summary>
        public int Usp_Web_Set_User_Leave(int u_idx, string pwd, out string delete_date)
        {
            var o_delete_date = Out("o_delete_date", MySqlDbType.VarChar);
            int result = RunResult("Usp_Web_Set_User_Leave", In("p_u_idx", u_idx), In("p_pwd", pwd), o_delete_date);
            delete_date = ToStr(o_delete_date);
            return result;
        }
    }
}
