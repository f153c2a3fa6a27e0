/*
 * Writes one log row through Usp_Web_Log_insert and discards the empty result set; nothing is
 * returned, so a failed insert shows up only as an exception propagating from Run.
 */
using MySqlConnector;

namespace Velveria.Framework.DataValue.Log
{
    public class LogDac : DacBase
    {
        public void Usp_Web_Log_insert(int result_code, string result_msg, string error_msg, string site, string log_type, string page, string form, string query, string ip)
        {
            Run("Usp_Web_Log_insert", In("p_result_code", result_code), In("p_result_msg", result_msg), In("p_error_msg", error_msg),
                In("p_site", site), In("p_log_type", log_type), In("p_page", page), In("p_form", form), In("p_query", query), In("p_ip", ip));
        }
    }
}
