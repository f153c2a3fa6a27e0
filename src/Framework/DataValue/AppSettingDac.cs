/*
 * Stores a user's automatic coin-exchange setting through one stored procedure and returns its
 * o_result code.
 */
namespace Velveria.Framework.DataValue.AppSetting
{
    public class AppSettingDac : DacBase
    {
        public int Usp_Web_Set_CoinAutoExchange_Update(int u_idx, string coin_auto_exchange)
        {
            return RunResult("Usp_Web_Set_CoinAutoExchange_Update", In("p_u_idx", u_idx), In("p_coin_auto_exchange", coin_auto_exchange));
        }
    }
}
