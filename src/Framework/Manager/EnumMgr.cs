/*
 * Holds the shared numeric result codes: 1 is success and every other code is negative, grouped as
 * general failures (-1 to -3), parameter and processing errors (-10 to -14) and account states
 * (-20 to -27).
 */
namespace Velveria.Framework.Manager
{
    public class EnumMgr
    {
        // Result codes of the actions; the procedures in db/ answer the same numbers.
        public enum ErrorCode
        {
            Success = 1,
            Failure = -1,
            Exception = -2,
            InvalidParameters = -3,
            ParameterError = -10,
            Err_param = -11,
            Err_Exception = -12,
            Err_Db_Result = -13,
            ApiError = -14,
            AlreadyJoin = -20,
            NotRegistered = -21,
            PasswordError = -22,
            AuthNumberError = -23,
            MemberBlock = -24,
            NotRetire = -25,
            AlreadyRetire = -26,
            AlreadyStop = -27
        }
    }
}
