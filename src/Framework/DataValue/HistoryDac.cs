/*
 * Reads a user's paged minute, coin, coupon and donation histories, and deletes chosen rows from
 * three of them. Every list call goes through List, which sends p_u_idx, p_page and the
 * o_totalpage OUT parameter, followed by any extra parameters. It returns the result set along
 * with the page count. Each delete passes the user and a history_idx string to its procedure and
 * returns the o_result code.
 */
using System.Data;
using System.Linq;
using MySqlConnector;

namespace Velveria.Framework.DataValue.History
{
    public class HistoryDac : DacBase
    {
        public DataTable Usp_Web_Get_History_min_List(int u_idx, int page, out int totalpage)
        {
            return List("Usp_Web_Get_History_min_List", u_idx, page, out totalpage);
        }

        public DataTable Usp_Web_Get_History_Coin_List(int u_idx, int page, out int totalpage)
        {
            return List("Usp_Web_Get_History_Coin_List", u_idx, page, out totalpage);
        }

        public DataTable Usp_Web_Get_History_Coupon_List(int u_idx, int page, out int totalpage)
        {
            return List("Usp_Web_Get_History_Coupon_List", u_idx, page, out totalpage);
        }

        public DataTable Usp_Web_Get_History_Donation_List(int u_idx, int page, out int totalpage, out int sumcoin)
        {
            // The extra OUT parameter for the donation total goes after the common three through
            // List's params array and is read once the call has filled it.
            var o_sumcoin = Out("o_sumcoin", MySqlDbType.Int32);
            var table = List("Usp_Web_Get_History_Donation_List", u_idx, page, out totalpage, o_sumcoin);
            sumcoin = ToInt(o_sumcoin);
            return table;
        }

        // history_idx: comma-separated rows of that user
        public int Usp_Web_Set_History_Coupon_Delete(int u_idx, string history_idx)
        {
            return RunResult("Usp_Web_Set_History_Coupon_Delete", In("p_u_idx", u_idx), In("p_history_idx", history_idx));
        }

        public int Usp_Web_Set_History_Min_Delete(int u_idx, string history_idx)
        {
            return RunResult("Usp_Web_Set_History_Min_Delete", In("p_u_idx", u_idx), In("p_history_idx", history_idx));
        }

        public int Usp_Web_Set_History_Coin_Delete(int u_idx, string history_idx)
        {
            return RunResult("Usp_Web_Set_History_Coin_Delete", In("p_u_idx", u_idx), In("p_history_idx", history_idx));
        }

        /// <summary>
        /// totalpage is 0 when the procedure leaves o_totalpage NULL.
        /// </summary>
        private static DataTable List(string procedure, int u_idx, int page, out int totalpage, params MySqlParameter[] more)
        {
            var o_totalpage = Out("o_totalpage", MySqlDbType.Int32);
            var table = Run(procedure, new[] { In("p_u_idx", u_idx), In("p_page", page), o_totalpage }.Concat(more).ToArray());
            totalpage = ToInt(o_totalpage);
            return table;
        }
    }
}
