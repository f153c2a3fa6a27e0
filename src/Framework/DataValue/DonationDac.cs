/*
 * Reads the donation list, one donation's detail and its paged history, and records a coin
 * donation, each through the stored procedure of the same name. The paged reads send p_page and
 * take the page count from the o_totalpage OUT parameter once Run has filled it. The donation call
 * returns the procedure's o_result code.
 */
using System.Data;
using MySqlConnector;

namespace Velveria.Framework.DataValue.Donation
{
    public class DonationDac : DacBase
    {
        public DataTable Usp_Web_Get_Donation_list(int page, out int totalpage)
        {
            var o_totalpage = Out("o_totalpage", MySqlDbType.Int32);
            var table = Run("Usp_Web_Get_Donation_list", In("p_page", page), o_totalpage);
            totalpage = ToInt(o_totalpage);
            return table;
        }

        public DataTable Usp_Web_Get_Donation_detail(int d_idx)
        {
            return Run("Usp_Web_Get_Donation_detail", In("p_d_idx", d_idx));
        }

        public DataTable Usp_Web_Get_Donation_History(int d_idx, int page, out int totalpage)
        {
            var o_totalpage = Out("o_totalpage", MySqlDbType.Int32);
            var table = Run("Usp_Web_Get_Donation_History", In("p_d_idx", d_idx), In("p_page", page), o_totalpage);
            totalpage = ToInt(o_totalpage);
            return table;
        }

        public int Usp_Web_Set_Donation_Use(int u_idx, int d_idx, int coin)
        {
            return RunResult("Usp_Web_Set_Donation_Use", In("p_u_idx", u_idx), In("p_d_idx", d_idx), In("p_coin", coin));
        }
    }
}
