/*
 * Wraps the app-facing stored procedures. Each public method builds named IN parameters with In
 * and OUT parameters with Out, then runs the procedure through Run or RunResult. After the call it
 * copies each OUT parameter into a C# out argument with ToInt or ToStr, which give 0 or "" when
 * the database left it NULL. Set_Check_Update and Set_Check_Out share seven visit outputs:
 * VisitOutputs puts them first in one array, CheckInputs appends that array after the ten shared
 * inputs, and ReadVisit reads them back by position. The order in VisitOutputs and the indexes in
 * ReadVisit must therefore change together.
 */
using System.Linq;
using MySqlConnector;
using Velveria.Framework.Entities;

namespace Velveria.Framework.DataValue.App
{
    public class AppDac : DacBase
    {
        /// <summary>
        /// Maps the first row of the result set onto AppVersionViewModel by column name, so an
        /// os_type with no row gives null.
        /// </summary>
        public AppVersionViewModel Usp_Web_Get_AppVersionCheck(string os_type)
        {
            return ToModel<AppVersionViewModel>(Run("Usp_Web_Get_AppVersionCheck", In("p_os_type", os_type)));
        }

        public int Usp_Web_Set_Check_Insert(int u_idx, string beacon_uuid, int major, int minor, string check_ip, string la, string lo, string gps_enable,
            out int shop_idx, out string nowDate, out string certkey, out string shop_name)
        {
            var o_shop_idx = Out("o_shop_idx", MySqlDbType.Int32);
            var o_now_date = Out("o_now_date", MySqlDbType.VarChar);
            var o_certkey = Out("o_certkey", MySqlDbType.VarChar);
            var o_shop_name = Out("o_shop_name", MySqlDbType.VarChar);
            // The OUT parameters come after the inputs and before the o_result that RunResult
            // appends; their values exist only once this call has returned.
            int result = RunResult("Usp_Web_Set_Check_Insert", In("p_u_idx", u_idx), In("p_beacon_uuid", beacon_uuid), In("p_major", major), In("p_minor", minor),
                In("p_check_ip", check_ip), In("p_la", la), In("p_lo", lo), In("p_gps_enable", gps_enable), o_shop_idx, o_now_date, o_certkey, o_shop_name);
            // A NULL output becomes 0 here and "" for the three strings below.
            shop_idx = ToInt(o_shop_idx);
            nowDate = ToStr(o_now_date);
            certkey = ToStr(o_certkey);
            shop_name = ToStr(o_shop_name);
            return result;
        }

        public int Usp_Web_Set_Check_Update(int u_idx, string beacon_uuid, int major, int minor, string check_ip, string check_certkey, string la, string lo, string gps_enable, string exchange_yn,
            out int shop_idx, out string shop_name, out int check_level, out int deposit_coin, out int get_mintcoin, out string deposit_check_datetime, out int use_hour,
            out int exchange_coin, out string exchange_datetime, out string error)
        {
            // These outputs are specific to this procedure; VisitOutputs places them after the
            // seven shared visit outputs.
            var o_exchange_coin = Out("o_exchange_coin", MySqlDbType.Int32);
            var o_exchange_datetime = Out("o_exchange_datetime", MySqlDbType.VarChar);
            var o_error = Out("o_error", MySqlDbType.VarChar);
            var visit = VisitOutputs(o_exchange_coin, o_exchange_datetime, o_error);
            int result = RunResult("Usp_Web_Set_Check_Update", CheckInputs(u_idx, beacon_uuid, major, minor, check_ip, check_certkey, la, lo, gps_enable, exchange_yn, visit));
            // ReadVisit takes the first seven entries of visit by index, which holds only because
            // VisitOutputs puts the shared outputs ahead of the ones passed in.
            ReadVisit(visit, out shop_idx, out shop_name, out check_level, out deposit_coin, out get_mintcoin, out deposit_check_datetime, out use_hour);
            // o_exchange_coin and the next two are the same objects stored in visit, so reading
            // them here sees the values the call filled in.
            exchange_coin = ToInt(o_exchange_coin);
            exchange_datetime = ToStr(o_exchange_datetime);
            error = ToStr(o_error);
            return result;
        }

        public int Usp_Web_Set_Check_Out(int u_idx, string beacon_uuid, int major, int minor, string check_ip, string check_certkey, string la, string lo, string gps_enable, string exchange_yn,
            out int shop_idx, out string shop_name, out int check_level, out int deposit_coin, out int get_mintcoin, out string deposit_check_datetime, out int use_hour, out string log_hist_idx)
        {
            var o_log_hist_idx = Out("o_log_hist_idx", MySqlDbType.VarChar);
            // Example: this yields an eight-entry array with o_log_hist_idx at index 7, after the
            // seven shared outputs.
            var visit = VisitOutputs(o_log_hist_idx);
            int result = RunResult("Usp_Web_Set_Check_Out", CheckInputs(u_idx, beacon_uuid, major, minor, check_ip, check_certkey, la, lo, gps_enable, exchange_yn, visit));
            ReadVisit(visit, out shop_idx, out shop_name, out check_level, out deposit_coin, out get_mintcoin, out deposit_check_datetime, out use_hour);
            log_hist_idx = ToStr(o_log_hist_idx);
            return result;
        }

        /// <summary>
        /// Returns the procedure's o_result; a null flag is sent as DBNull through In.
        /// </summary>
        public int Usp_Web_Set_User_Config_Update(int u_idx, string isNotice, string isPush, string isAutoExchangeCoin, string isAutoCheckin)
        {
            return RunResult("Usp_Web_Set_User_Config_Update", In("p_u_idx", u_idx), In("p_is_notice", isNotice), In("p_is_push", isPush),
                In("p_is_auto_exchange_coin", isAutoExchangeCoin), In("p_is_auto_checkin", isAutoCheckin));
        }

        // The visit's totals that Set_Check_Update and Set_Check_Out both answer, followed by the procedure's own outputs.
        private static MySqlParameter[] VisitOutputs(params MySqlParameter[] more)
        {
            // ReadVisit relies on this order: 0 shop_idx, 1 shop_name, 2 check_level, 3
            // deposit_coin, 4 get_mintcoin, 5 deposit_check_datetime, 6 use_hour.
            var visit = new[]
            {
                Out("o_shop_idx", MySqlDbType.Int32), Out("o_shop_name", MySqlDbType.VarChar), Out("o_check_level", MySqlDbType.Int32), Out("o_deposit_coin", MySqlDbType.Int32),
                Out("o_get_mintcoin", MySqlDbType.Int32), Out("o_deposit_check_datetime", MySqlDbType.VarChar), Out("o_use_hour", MySqlDbType.Int32)
            };
            return visit.Concat(more).ToArray();
        }

        /// <summary>
        /// Builds the ten inputs that Set_Check_Update and Set_Check_Out share and appends the
        /// given outputs after them, so the inputs always come first.
        /// </summary>
        private static MySqlParameter[] CheckInputs(int u_idx, string beacon_uuid, int major, int minor, string check_ip, string check_certkey, string la, string lo, string gps_enable, string exchange_yn, MySqlParameter[] outputs)
        {
            var inputs = new[]
            {
                In("p_u_idx", u_idx), In("p_beacon_uuid", beacon_uuid), In("p_major", major), In("p_minor", minor), In("p_check_ip", check_ip),
                In("p_check_certkey", check_certkey), In("p_la", la), In("p_lo", lo), In("p_gps_enable", gps_enable), In("p_exchange_yn", exchange_yn)
            };
            return inputs.Concat(outputs).ToArray();
        }

        /// <summary>
        /// Expects an array made by VisitOutputs; any other order would put values into the wrong
        /// out arguments.
        /// </summary>
        private static void ReadVisit(MySqlParameter[] visit, out int shop_idx, out string shop_name, out int check_level, out int deposit_coin, out int get_mintcoin, out string deposit_check_datetime, out int use_hour)
        {
            shop_idx = ToInt(visit[0]);
            shop_name = ToStr(visit[1]);
            check_level = ToInt(visit[2]);
            deposit_coin = ToInt(visit[3]);
            get_mintcoin = ToInt(visit[4]);
            deposit_check_datetime = ToStr(visit[5]);
            use_hour = ToInt(visit[6]);
        }
    }
}
