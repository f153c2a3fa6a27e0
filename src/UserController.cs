/*
 * Exposes account endpoints built around phone verification, and answers with hand-built JSON text
 * rather than views. Most actions share one shape: record the caller IP and controller name for
 * logging, put a ResultCode and other keys in a per-request dictionary, wrap it in a one-element
 * list and serialize it indented. An SMS action sends a code through NihSms and stores it with
 * Usp_Web_Set_Auth_Insert, which returns an auth_idx. Later actions pass that auth_idx, the phone
 * and the typed number to Usp_Web_Get_Auth_Check before running their own stored procedure.
 * Failures and exceptions go to LogDac.Usp_Web_Log_insert; the password-bearing actions first pass
 * form and query data through MaskPasswordForLog.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Net.Mail;
using System.Reflection;
using System.Web;
using System.Web.Http;

using Velveria.Framework.DataValue.User;
using Velveria.Framework.DataValue.Log;
using Velveria.Framework.Util;
using Velveria.Framework.Manager;
using web.velveria.co.kr.Models;
using web.velveria.co.kr.Controllers;
using Newtonsoft.Json;
using Belnenix.Models;
using Newtonsoft.Json.Linq;
using System.Web.Mvc;


namespace Belnenix.Controllers
{
    /// <summary>
    /// The controller declares no fields. Each action builds its data-access objects, dictionary
    /// and result list as locals, so no state carries from one call to the next through the
    /// controller.
    /// </summary>
    public class UserController : Controller
    {
        /// <summary>
        /// 회원가입시 SMS발송 방법
        /// 이미 가입된 유저인 경우 실패 리턴
        /// SMS 발송 성공 실패 여부 리턴 / 가입된 유저 여부 리턴
        /// </summary>
        /// <param name="auth_phone"></param>
        /// <returns></returns>
        public ActionResult send_sms_for_join(string auth_phone)
        {
            // The address the server sees for this request. It is used only as the last argument
            // of the log procedure.
            var IP = Request.UserHostAddress;
            // The route's controller value, normally "User" for this class. Joined with the method
            // name below, it gives log locations such as "User/send_sms_for_join".
            var page = ControllerContext.RouteData.Values["controller"].ToString();

            // The single dictionary is wrapped in this list, so the serialized body is a JSON
            // array such as [{"ResultCode": ...}] rather than a bare object.
            List<object> resultOBJ = new List<object>();
            // Keys are added with Add, which throws on a repeated key, so each path through the
            // try block adds ResultCode once.
            var Dictionary = new Dictionary<string, object>();

            // Assigned just before each return; it only holds the final serialized text.
            var resultJSON = string.Empty;
            try
            {
                //필수값 빠졌는지 확인
                if (!ModelState.IsValid)
                {
                    // EnumMgr.ErrorCode values are stored as enum members. With Json.NET's default
                    // settings they serialize as their numbers, the same as the plain ints stored
                    // elsewhere in this method.
                    Dictionary.Add("ResultCode", EnumMgr.ErrorCode.ParameterError);
                    resultOBJ.Add(Dictionary);
                    // The response is serialized before logging, so a failure inside the log call
                    // below does not change the text already built. The return is still skipped in
                    // that case, because an exception moves control to the catch block.
                    resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);

                    //로그적재
                    LogDac lg = new LogDac();
                    // The log row receives the numeric code, the response being sent, the
                    // model-state entries as detail, a source tag "web", a category "param", the
                    // controller/method location, the raw form and query strings, and the IP.
                    lg.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ParameterError,
                                          JsonConvert.SerializeObject(Dictionary, Formatting.Indented),
                                        JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                                        "web", "param", page + "/" + MethodBase.GetCurrentMethod().Name
                                        , Request.Form.ToString(), Request.QueryString.ToString(), IP);

                    // Returns early, so the shared serialization at the end of the method does not
                    // run for this path.
                    return Content(resultJSON);
                }

                UserDac user = new UserDac();

                //이미 가입된 회원 체크
                DataTable userinfo = user.Usp_Web_Get_Userinfo_By_phone(auth_phone);
                // Any row for this phone counts as an existing member, whatever its status, and no
                // SMS is sent in that case.
                if (userinfo.Rows.Count > 0)
                {
                    Dictionary.Add("ResultCode", EnumMgr.ErrorCode.AlreadyJoin);
                    // ToTable(false, "u_status") copies only the u_status column, keeping
                    // duplicate rows, so the client learns the stored status without receiving the
                    // other user columns.
                    Dictionary.Add("ResultData", userinfo.DefaultView.ToTable(false, "u_status"));
                    resultOBJ.Add(Dictionary);
                    resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);
                    // No log entry is written for an existing member; only validation failures and
                    // exceptions are logged in this action.
                    return Content(resultJSON);
                }

                //가입되지 않은 경우 SMS 발송
                SMSViewModel sms = new NihSms().SendCertificationCode(auth_phone);
                // The send results 10000, 10001 and -1 become -30002, -30003 and -30004, with a
                // message in ResultData. AddModelError only serves as a flag, so the IsValid test
                // below turns any of them into an early return.
                if (sms.ResultCode == 10000)
                {
                    // The model-state key is empty, so the error is attached to the model as a
                    // whole rather than to the auth_phone field.
                    ModelState.AddModelError("", "잔액부족");
                    Dictionary.Add("ResultCode", -30002);
                    Dictionary.Add("ResultData", "잔액부족");
                }
                else if (sms.ResultCode == 10001)
                {
                    ModelState.AddModelError("", "수신거부 번호");
                    Dictionary.Add("ResultCode", -30003);
                    Dictionary.Add("ResultData", "수신거부 번호");
                }
                else if (sms.ResultCode == -1)
                {
                    ModelState.AddModelError("", "실패");
                    Dictionary.Add("ResultCode", -30004);
                    Dictionary.Add("ResultData", "기타원인실패");
                }

                // Binding errors already returned at the top, so any model-state error here comes
                // from the three SMS branches above.
                if (!ModelState.IsValid)
                {
                    resultOBJ.Add(Dictionary);
                    resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);
                    return Content(resultJSON);
                }

                //SMS 발송후 인증번호 확인 테이블 인서트
                int result_code;
                // The procedure fills these ref values. If it leaves one unassigned, the value set
                // here is what the client receives.
                int auth_idx = 0;
                int auth_count = 0;
                string endDate = string.Empty;

                // Only a send result of 1 stores the code. Any other value that was not rejected
                // above skips the insert and answers Failure with auth_idx -1, so no usable index
                // is handed out for a code that was not sent.
                if (sms.ResultCode == 1) //SMS 발송이 성공시만 DB인서트
                {
                    // The first argument gives the flow type. In this controller join passes 1,
                    // login 2, leave 3, rejoin 4 and password 5.
                    result_code = user.Usp_Web_Set_Auth_Insert(1, auth_phone, sms.CertCode, ref auth_idx, ref auth_count, ref endDate);
                }
                else
                {
                    // Built from the enum with a cast so that result_code stays an int, like the
                    // procedure's return value on the other branch.
                    result_code = (int)EnumMgr.ErrorCode.Failure;
                    auth_idx = -1;
                    auth_count = 0;
                }

                // Changes a null endDate into an empty string, so block_endDate serializes as ""
                // rather than null. A string that is already empty is left as it is.
                if (string.IsNullOrEmpty(endDate))
                    endDate = "";

                // The success response carries ResultCode, the auth_idx that later actions send
                // back for the re-check, auth_count and block_endDate.
                Dictionary.Add("ResultCode", result_code);
                Dictionary.Add("auth_idx", auth_idx);
                Dictionary.Add("auth_count", auth_count);
                Dictionary.Add("block_endDate", endDate);
            }
            catch (Exception ex)
            {
                // Exceptions from the lookup, the SMS call or the insert land here. ApiError and
                // ex.Message are recorded, and control then falls through to the shared tail
                // below.
                Dictionary.Add("ResultCode", EnumMgr.ErrorCode.ApiError);
                //로그적재
                LogDac lg = new LogDac();
                // The dictionary is logged as it stands at the moment of failure, so keys added
                // before the exception appear in the log alongside ApiError.
                lg.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ApiError
                                        , JsonConvert.SerializeObject(Dictionary, Formatting.Indented)
                                        , ex.Message, "web", "Exception", page + "/" + MethodBase.GetCurrentMethod().Name
                                        , Request.Form.ToString(), Request.QueryString.ToString(), IP);
            }

            // The shared tail, reached by the normal success path and by the catch block.
            resultOBJ.Add(Dictionary);
            resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);
            return Content(resultJSON);
        }

        /// <summary>
        /// 로그인시 SMS발송 방법
        /// SMS 발송 성공/실패 여부 리턴
        /// </summary>
        /// <param name="auth_phone"></param>
        /// <returns></returns>
        public ActionResult send_sms_for_login(string auth_phone)
        {
            // Same logging inputs as the join action; the IP and page values feed only the log
            // calls.
            var IP = Request.UserHostAddress;
            var page = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> resultOBJ = new List<object>();
            var Dictionary = new Dictionary<string, object>();

            var resultJSON = string.Empty;
            try
            {
                //필수값 빠졌는지 확인
                if (!ModelState.IsValid)
                {
                    // A model-binding failure is answered before any SMS is sent.
                    Dictionary.Add("ResultCode", EnumMgr.ErrorCode.ParameterError);
                    resultOBJ.Add(Dictionary);
                    resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);

                    //로그적재
                    LogDac lg = new LogDac();
                    lg.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ParameterError,
                                            JsonConvert.SerializeObject(Dictionary, Formatting.Indented),
                                        JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                                        "web", "param", page + "/" + MethodBase.GetCurrentMethod().Name
                                    , Request.Form.ToString(), Request.QueryString.ToString(), IP);

                    // Leaves before the shared tail, as in the other validation branches.
                    return Content(resultJSON);
                }

                //SMS 발송 가능 체크
                string endDate = string.Empty;
                // Unlike the join and rejoin actions, this one looks up no user; a code is sent to
                // whatever phone is supplied.
                SMSViewModel sms = new NihSms().SendCertificationCode(auth_phone);
                // Same translation of send results into -30002, -30003 and -30004 as the join
                // action.
                if (sms.ResultCode == 10000)
                {
                    ModelState.AddModelError("", "잔액부족");
                    Dictionary.Add("ResultCode", -30002);
                    Dictionary.Add("ResultData", "잔액부족");
                }
                else if (sms.ResultCode == 10001)
                {
                    ModelState.AddModelError("", "수신거부 번호");
                    Dictionary.Add("ResultCode", -30003);
                    Dictionary.Add("ResultData", "수신거부 번호");
                }
                else if (sms.ResultCode == -1)
                {
                    ModelState.AddModelError("", "실패");
                    Dictionary.Add("ResultCode", -30004);
                    Dictionary.Add("ResultData", "기타원인실패");
                }

                // Only the SMS branches above can make the model invalid at this point.
                if (!ModelState.IsValid)
                {
                    resultOBJ.Add(Dictionary);
                    resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);
                    return Content(resultJSON);
                }

                //SMS 발송후 인증번호 확인 테이블 인서트
                UserDac user = new UserDac();
                int auth_idx = 0; //인증 테이블 idx
                int auth_count = 0;
                // Runs for every send result not rejected above, including values other than 1,
                // because this action has no separate test for success on sms.ResultCode.
                int ResultCode = user.Usp_Web_Set_Auth_Insert(2, auth_phone, sms.CertCode, ref auth_idx, ref auth_count, ref endDate);

                // On failure ResultCode becomes AuthNumberError and auth_idx is left out.
                // auth_count and block_endDate are still added below.
                if (ResultCode == (int)EnumMgr.ErrorCode.Success)
                {
                    Dictionary.Add("ResultCode", ResultCode);
                    Dictionary.Add("auth_idx", auth_idx);
                }
                else
                {
                    Dictionary.Add("ResultCode", EnumMgr.ErrorCode.AuthNumberError);
                }

                // Added on both branches, so a failed insert still reports the count and block end
                // returned by the procedure.
                Dictionary.Add("auth_count", auth_count);
                // This action has no null-to-empty step, so a null endDate is serialized as null
                // rather than "".
                Dictionary.Add("block_endDate", endDate);

            }
            catch (Exception ex)
            {
                // Reaching here after ResultCode has been added makes this Add throw inside the
                // catch block.
                Dictionary.Add("ResultCode", EnumMgr.ErrorCode.ApiError);
                //로그적재
                LogDac lg = new LogDac();
                lg.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ApiError
                                        , JsonConvert.SerializeObject(Dictionary, Formatting.Indented)
                                     , ex.Message, "web", "Exception", page + "/" + MethodBase.GetCurrentMethod().Name
                                    , Request.Form.ToString(), Request.QueryString.ToString(), IP);
            }

            // Shared tail for the normal path and the catch block.
            resultOBJ.Add(Dictionary);
            resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);
            return Content(resultJSON);
        }


        /// <summary>
        /// Sends a code before account withdrawal and checks it against the stored user found by
        /// u_idx. Only status 1 stores the code, using type 3; other statuses get a result code
        /// without a stored code.
        /// </summary>
        public ActionResult send_sms_for_leave(SendSMSModel model)
        {
            // The IP is used only in the log calls below.
            var IP = Request.UserHostAddress;
            var page = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> resultOBJ = new List<object>();
            var Dictionary = new Dictionary<string, object>();

            var resultJSON = string.Empty;
            try
            {
                //유저 idx 없는 경우 확인
                if (model.u_idx == 0)
                {
                    // u_idx 0 counts as missing. This check runs before everything else, including
                    // the model-state test further down.
                    Dictionary.Add("ResultCode", EnumMgr.ErrorCode.ParameterError);
                    resultOBJ.Add(Dictionary);
                    resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);

                    //로그적재
                    LogDac lg = new LogDac();
                    // The detail text is the fixed string "u_idx error" rather than the
                    // model-state entries.
                    lg.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ParameterError,
                                            JsonConvert.SerializeObject(Dictionary, Formatting.Indented),
                                        "u_idx error",
                                        "web", "param", page + "/" + MethodBase.GetCurrentMethod().Name
                                    , Request.Form.ToString(), Request.QueryString.ToString(), IP);

                    return Content(resultJSON);
                }

                //SMS 발송 가능 체크
                SMSViewModel sms = new NihSms().SendCertificationCode(model.auth_phone);
                // Same translation of send results as the other SMS actions.
                if (sms.ResultCode == 10000)
                {
                    ModelState.AddModelError("", "잔액부족");
                    Dictionary.Add("ResultCode", -30002);
                    Dictionary.Add("ResultData", "잔액부족");
                }
                else if (sms.ResultCode == 10001)
                {
                    ModelState.AddModelError("", "수신거부 번호");
                    Dictionary.Add("ResultCode", -30003);
                    Dictionary.Add("ResultData", "수신거부 번호");
                }
                else if (sms.ResultCode == -1)
                {
                    ModelState.AddModelError("", "실패");
                    Dictionary.Add("ResultCode", -30004);
                    Dictionary.Add("ResultData", "기타원인실패");
                }

                //인증번호 발송후 리턴
                if (!ModelState.IsValid)
                {
                    // Model-state errors at this point come only from the SMS branches just above.
                    resultOBJ.Add(Dictionary);
                    resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);
                    return Content(resultJSON);
                }

                //폰번호 넘어오지 않을 경우
                if (string.IsNullOrEmpty(model.auth_phone))
                {
                    // A null or empty auth_phone is logged with the fixed detail "auth_phone
                    // error".
                    Dictionary.Add("ResultCode", EnumMgr.ErrorCode.ParameterError);
                    resultOBJ.Add(Dictionary);
                    resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);

                    //로그적재
                    LogDac lg = new LogDac();
                    // The form and query strings are logged without masking in this action.
                    lg.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ParameterError,
                                            JsonConvert.SerializeObject(Dictionary, Formatting.Indented),
                                            "auth_phone error",
                                        "web", "param", page + "/" + MethodBase.GetCurrentMethod().Name
                                    , Request.Form.ToString(), Request.QueryString.ToString(), IP);

                    return Content(resultJSON);
                }

                //필수값 빠졌는지 확인
                if (!ModelState.IsValid)
                {
                    // Binding errors from SendSMSModel land here; errors added by the SMS branches
                    // have already returned.
                    Dictionary.Add("ResultCode", EnumMgr.ErrorCode.ParameterError);
                    resultOBJ.Add(Dictionary);
                    resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);

                    //로그적재
                    LogDac lg = new LogDac();
                    lg.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ParameterError,
                                            JsonConvert.SerializeObject(Dictionary, Formatting.Indented),
                                        JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                                        "web", "param", page + "/" + MethodBase.GetCurrentMethod().Name
                                    , Request.Form.ToString(), Request.QueryString.ToString(), IP);

                    return Content(resultJSON);
                }



                // A single UserDac serves both the user lookup and the code insert below.
                UserDac user = new UserDac();

                //가입된 회원 체크
                DataTable userinfo = user.Usp_Web_Get_Userinfo_By_idx(model.u_idx, "");
                // No row for this u_idx returns NotRegistered without a log entry.
                if (userinfo.Rows.Count == 0)
                {
                    Dictionary.Add("ResultCode", EnumMgr.ErrorCode.NotRegistered);
                    resultOBJ.Add(Dictionary);
                    resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);
                    return Content(resultJSON);
                }

                // Convert.ToInt32 throws on DBNull, so a null status sends the request to the
                // catch block as ApiError.
                int u_status = Convert.ToInt32(userinfo.Rows[0]["u_status"]);


                // A DBNull phone becomes an empty string through ToString, which then fails the
                // comparison below.
                string phone = userinfo.Rows[0]["phone"].ToString();
                // The stored phone must match the supplied one exactly, using ordinal string
                // equality. Formatting differences such as dashes count as a mismatch and return
                // -30001.
                if (phone != model.auth_phone)
                {
                    Dictionary.Add("ResultCode", -30001);
                    resultOBJ.Add(Dictionary);
                    resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);
                    return Content(resultJSON);
                }

                //탈퇴(보류) 유저
                if (u_status == 1)
                {
                    // Status 1 is the only state in which the sent code is stored.
                    string endDate = string.Empty;
                    int auth_idx = 0;//인증 테이블 idx
                    int auth_count = 0;

                    // Type 3 marks the leave flow. The out values are filled as in the other SMS
                    // actions.
                    int result = user.Usp_Web_Set_Auth_Insert(3, model.auth_phone, sms.CertCode, ref auth_idx, ref auth_count, ref endDate);

                    // A failed insert reports AuthNumberError and leaves out auth_idx, but the
                    // count and block end are still added.
                    if (result == (int)EnumMgr.ErrorCode.Success)
                    {
                        Dictionary.Add("ResultCode", result);
                        Dictionary.Add("auth_idx", auth_idx);
                    }
                    else
                    {
                        Dictionary.Add("ResultCode", EnumMgr.ErrorCode.AuthNumberError);
                    }

                    // No null-to-empty step for endDate in this action.
                    Dictionary.Add("auth_count", auth_count);
                    Dictionary.Add("block_endDate", endDate);
                }
                //이미 탈퇴(영구) 유저
                else if (u_status == -1)
                {
                    // Statuses -1, -3 and -5 each map to their own code. The SMS sent above for
                    // these users is not stored.
                    Dictionary.Add("ResultCode", EnumMgr.ErrorCode.NotRetire);
                }
                else if (u_status == -3)
                {
                    // Status -3 gives AlreadyRetire.
                    Dictionary.Add("ResultCode", EnumMgr.ErrorCode.AlreadyRetire);
                }
                else if (u_status == -5)
                {
                    
                    // Status -5 gives AlreadyStop.
                    Dictionary.Add("ResultCode", EnumMgr.ErrorCode.AlreadyStop);
                }
                else
                {
                    // Any other status, including 0 and positive values other than 1, becomes
                    // MemberBlock.
                    Dictionary.Add("ResultCode", EnumMgr.ErrorCode.MemberBlock);
                }

                // The full user table is attached whatever the status outcome, so every selected
                // column, the phone included, reaches the client. Json.NET writes a DataTable as
                // an array of row objects.
                Dictionary.Add("ResultData", userinfo);
            }
            catch (Exception ex)
            {
                Dictionary.Add("ResultCode", EnumMgr.ErrorCode.ApiError);
                //로그적재
                LogDac lg = new LogDac();
                lg.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ApiError
                                        , JsonConvert.SerializeObject(Dictionary, Formatting.Indented)
                                     , ex.Message, "web", "Exception", page + "/" + MethodBase.GetCurrentMethod().Name
                                    , Request.Form.ToString(), Request.QueryString.ToString(), IP);
            }

            // Shared tail for the status branches and the catch block.
            resultOBJ.Add(Dictionary);
            resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);
            return Content(resultJSON);
        }

        /// <summary>
        /// 재가입시 SMS발송 방법
        /// 가입되지 않은 유저인 경우 실패 리턴
        /// SMS 발송 성공/실패 여부 리턴
        /// </summary>
        /// <param name="auth_phone"></param>
        /// <returns></returns>
        public ActionResult send_sms_for_rejoin(string auth_phone)
        {
            // The logging inputs are the same as in the other actions.
            var IP = Request.UserHostAddress;
            var page = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> resultOBJ = new List<object>();
            var Dictionary = new Dictionary<string, object>();

            var resultJSON = string.Empty;
            try
            {
                //필수값 빠졌는지 확인
                if (!ModelState.IsValid)
                {
                    // A model-binding failure is answered before any lookup or send.
                    Dictionary.Add("ResultCode", EnumMgr.ErrorCode.ParameterError);
                    resultOBJ.Add(Dictionary);
                    resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);

                    //로그적재
                    LogDac lg = new LogDac();
                    lg.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ParameterError,
                                            JsonConvert.SerializeObject(Dictionary, Formatting.Indented),
                                            JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                                        "web", "param", page + "/" + MethodBase.GetCurrentMethod().Name
                                    , Request.Form.ToString(), Request.QueryString.ToString(), IP);

                    return Content(resultJSON);
                }

                UserDac user = new UserDac();

                //가입된 회원 체크
                DataTable userinfo = user.Usp_Web_Get_Userinfo_By_phone(auth_phone);
                // The reverse of the join check: rejoin proceeds only when the phone already has a
                // row, and no row returns NotRegistered.
                if (userinfo.Rows.Count > 0)
                {
                    // The code is sent only after the lookup confirms a member, so unknown phones
                    // trigger no SMS.
                    SMSViewModel sms = new NihSms().SendCertificationCode(auth_phone);
                    if (sms.ResultCode == 10000)
                    {
                        ModelState.AddModelError("", "잔액부족");
                        Dictionary.Add("ResultCode", -30002);
                        Dictionary.Add("ResultData", "잔액부족");
                    }
                    else if (sms.ResultCode == 10001)
                    {
                        ModelState.AddModelError("", "수신거부 번호");
                        Dictionary.Add("ResultCode", -30003);
                        Dictionary.Add("ResultData", "수신거부 번호");
                    }
                    else if (sms.ResultCode == -1)
                    {
                        ModelState.AddModelError("", "실패");
                        Dictionary.Add("ResultCode", -30004);
                        Dictionary.Add("ResultData", "기타원인실패");
                    }

                    // Errors from the send translation return here, before any insert.
                    if (!ModelState.IsValid)
                    {
                        resultOBJ.Add(Dictionary);
                        resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);
                        return Content(resultJSON);
                    }

                    //SMS 발송후 인증번호 확인 테이블 인서트
                    int result_code;
                    int auth_idx = 0;
                    int auth_count = 0;
                    string endDate = string.Empty;


                    // Type 4 marks rejoin. The insert runs for every send result not rejected
                    // above, and its return value is passed on as ResultCode unchanged, whether it
                    // succeeded or failed.
                    result_code = user.Usp_Web_Set_Auth_Insert(4, auth_phone, sms.CertCode, ref auth_idx, ref auth_count, ref endDate);


                    // Null becomes "" so block_endDate is never serialized as null in this action.
                    if (string.IsNullOrEmpty(endDate))
                        endDate = "";

                    // On both success and failure the response carries the procedure's code with
                    // the index, count and block end.
                    Dictionary.Add("ResultCode", result_code);
                    Dictionary.Add("auth_idx", auth_idx);
                    Dictionary.Add("auth_count", auth_count);
                    Dictionary.Add("block_endDate", endDate);
                }
                else
                {
                    // Returns early with NotRegistered and without a log entry.
                    Dictionary.Add("ResultCode", EnumMgr.ErrorCode.NotRegistered);
                    resultOBJ.Add(Dictionary);
                    resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);
                    return Content(resultJSON);
                }


            }
            catch (Exception ex)
            {
                Dictionary.Add("ResultCode", EnumMgr.ErrorCode.ApiError);
                //로그적재
                LogDac lg = new LogDac();
                lg.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ApiError
                                        , JsonConvert.SerializeObject(Dictionary, Formatting.Indented)
                                        , ex.Message, "web", "Exception", page + "/" + MethodBase.GetCurrentMethod().Name
                                        , Request.Form.ToString(), Request.QueryString.ToString(), IP);
            }

            resultOBJ.Add(Dictionary);
            resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);
            return Content(resultJSON);
        }

        /// <summary>
        /// 비밀번호변경시 SMS발송 방법
        /// 가입되지 않은 유저인 경우 실패 리턴
        /// SMS 발송 성공/실패 여부 리턴
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ActionResult send_sms_for_password(SendSMSModel model)
        {
            // Same per-request setup as the other actions.
            var IP = Request.UserHostAddress;
            var page = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> resultOBJ = new List<object>();
            var Dictionary = new Dictionary<string, object>();

            var resultJSON = string.Empty;
            try
            {
                //필수값 빠졌는지 확인
                if (!ModelState.IsValid)
                {
                    // Binding failure is logged and answered before the lookup.
                    Dictionary.Add("ResultCode", EnumMgr.ErrorCode.ParameterError);
                    resultOBJ.Add(Dictionary);
                    resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);

                    //로그적재
                    LogDac lg = new LogDac();
                    lg.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ParameterError,
                                            JsonConvert.SerializeObject(Dictionary, Formatting.Indented),
                                        JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                                        "web", "param", page + "/" + MethodBase.GetCurrentMethod().Name
                                    , Request.Form.ToString(), Request.QueryString.ToString(), IP);

                    return Content(resultJSON);
                }

                UserDac user = new UserDac();

                //가입된 회원 체크, 비번변경은 있는 번호로만 가능
                DataTable userinfo = user.Usp_Web_Get_Userinfo_By_phone(model.auth_phone);
                // The member lookup uses model.auth_phone; no other SendSMSModel field, such as
                // u_idx, is read in this action.
                if (userinfo.Rows.Count > 0)
                {
                    //SMS 발송 가능 체크
                    SMSViewModel sms = new NihSms().SendCertificationCode(model.auth_phone);
                    // Same translation of send results into negative codes as the other SMS
                    // actions.
                    if (sms.ResultCode == 10000)
                    {
                        ModelState.AddModelError("", "잔액부족");
                        Dictionary.Add("ResultCode", -30002);
                        Dictionary.Add("ResultData", "잔액부족");
                    }
                    else if (sms.ResultCode == 10001)
                    {
                        ModelState.AddModelError("", "수신거부 번호");
                        Dictionary.Add("ResultCode", -30003);
                        Dictionary.Add("ResultData", "수신거부 번호");
                    }
                    else if (sms.ResultCode == -1)
                    {
                        ModelState.AddModelError("", "실패");
                        Dictionary.Add("ResultCode", -30004);
                        Dictionary.Add("ResultData", "기타원인실패");
                    }

                    // Only the SMS branches can make the model invalid at this point.
                    if (!ModelState.IsValid)
                    {
                        resultOBJ.Add(Dictionary);
                        resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);
                        return Content(resultJSON);
                    }


                    int result_code;
                    int auth_idx = 0;
                    int auth_count = 0;
                    string endDate = string.Empty;


                    //인증번호 SMS발송 결과가 성공일때만 인증번호 체크 테이블에 인서트
                    result_code = user.Usp_Web_Set_Auth_Insert(5, model.auth_phone, sms.CertCode, ref auth_idx, ref auth_count, ref endDate);

                    // Null becomes "", so the failure response below also carries "" rather than
                    // null.
                    if (string.IsNullOrEmpty(endDate))
                        endDate = "";

                    // All four keys are added before the result is tested, so a failure response
                    // still includes auth_idx, auth_count and block_endDate.
                    Dictionary.Add("ResultCode", result_code);
                    Dictionary.Add("auth_idx", auth_idx);
                    Dictionary.Add("auth_count", auth_count);
                    Dictionary.Add("block_endDate", endDate);

                    //인증번호 확인테이블 인서트가 실패했을때만 return
                    if (result_code != (int)EnumMgr.ErrorCode.Success)
                    {
                        // Assigned through the indexer because ResultCode is already present and
                        // Add would throw. The other three keys stay in the failure response.
                        Dictionary["ResultCode"] = EnumMgr.ErrorCode.AuthNumberError;
                        resultOBJ.Add(Dictionary);
                        resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);

                        //로그적재
                        LogDac lg = new LogDac();
                        // The log row is filed under the procedure's own code, while the client
                        // sees AuthNumberError.
                        lg.Usp_Web_Log_insert(result_code,
                                                JsonConvert.SerializeObject(Dictionary, Formatting.Indented),
                                        "resultCode != 1", "web", "resultCode", page + "/" + MethodBase.GetCurrentMethod().Name
                                        , Request.Form.ToString(), Request.QueryString.ToString(), IP);

                        return Content(resultJSON);
                    }



                }
                else
                {
                    // No row for the phone returns NotRegistered without sending an SMS or writing
                    // a log entry.
                    Dictionary.Add("ResultCode", EnumMgr.ErrorCode.NotRegistered);
                    resultOBJ.Add(Dictionary);
                    resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);
                    return Content(resultJSON);
                }


            }
            catch (Exception ex)
            {
                Dictionary.Add("ResultCode", EnumMgr.ErrorCode.ApiError);
                //로그적재
                LogDac lg = new LogDac();
                lg.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ApiError
                                        , JsonConvert.SerializeObject(Dictionary, Formatting.Indented)
                                        , ex.Message, "web", "Exception", page + "/" + MethodBase.GetCurrentMethod().Name
                                        , Request.Form.ToString(), Request.QueryString.ToString(), IP);
            }

            resultOBJ.Add(Dictionary);
            resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);
            return Content(resultJSON);
        }

        /// <summary>
        /// 인증번호 확인결과
        /// 인증처리 테이블에 사용했다는 처리)
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ActionResult Set_Auth_CheckProcess(CheckSMSModel model)
        {
            // Marks a sent code as checked.
            var IP = Request.UserHostAddress;
            var page = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> resultOBJ = new List<object>();
            var Dictionary = new Dictionary<string, object>();

            var resultJSON = string.Empty;
            try
            {
                // No model-state or empty-field checks run here; every CheckSMSModel value goes
                // straight to the procedure, which decides the result.
                UserDac writerepo = new UserDac();
                int auth_count;
                string endDate;

                //인증번호 성공으로 체크(인증번호 초기화)
                int result = writerepo.Usp_Web_Set_Auth_CheckProcess(model.auth_idx,
                                                                     model.auth_type,
                                                                     model.auth_phone,
                                                                     model.auth_num,
                                                                     out auth_count,
                                                                     out endDate);
                // The procedure's result is passed on unchanged, together with the out values
                // auth_count and endDate. endDate is not changed from null to "" here.
                Dictionary.Add("ResultCode", result);
                Dictionary.Add("auth_count", auth_count);
                Dictionary.Add("block_endDate", endDate);
            }
            catch (Exception ex)
            {
                // Exceptions from the procedure call end here, and the out values are then absent
                // from the response.
                Dictionary.Add("ResultCode", EnumMgr.ErrorCode.ApiError);
                //로그적재
                LogDac lg = new LogDac();
                lg.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ApiError
                                       , JsonConvert.SerializeObject(Dictionary, Formatting.Indented)
                                       , ex.Message, "web", "Exception", page + "/" + MethodBase.GetCurrentMethod().Name
                                       , Request.Form.ToString(), Request.QueryString.ToString(), IP);
            }

            // Shared tail; this action has no early returns.
            resultOBJ.Add(Dictionary);
            resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);
            return Content(resultJSON);
        }


        /// <summary>
        /// 회원가입완료(신규 회원 정보 입력)
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ActionResult Set_Userinfo_Insert(JoinModel model)
        {
            // Same logging inputs as elsewhere, but every log call in this action masks the
            // password fields.
            var IP = Request.UserHostAddress;
            var page = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> resultOBJ = new List<object>();
            var Dictionary = new Dictionary<string, object>();

            var resultJSON = string.Empty;
            try
            {
                //필수값 빠졌는지 확인
                if (!ModelState.IsValid)
                {
                    // A model-state failure is answered before any other check.
                    Dictionary.Add("ResultCode", EnumMgr.ErrorCode.ParameterError);
                    resultOBJ.Add(Dictionary);
                    resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);

                    //로그적재
                    LogDac lg = new LogDac();
                    // The log detail is only the error messages flattened from every model-state
                    // entry. Form and query strings go through MaskPasswordForLog, so pwd and pwd2
                    // are logged as ***.
                    lg.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ParameterError,
                                            JsonConvert.SerializeObject(Dictionary, Formatting.Indented),
                                        JsonConvert.SerializeObject(ModelState.Values.SelectMany(v => v.Errors).Select(err => err.ErrorMessage), Formatting.Indented),
                                        "web", "param", page + "/" + MethodBase.GetCurrentMethod().Name
                                    , MaskPasswordForLog(Request.Form), MaskPasswordForLog(Request.QueryString), IP);

                    return Content(resultJSON);
                }
                // pwd, pwd2 and phone are checked for presence even after model validation, so
                // these three are required whatever attributes JoinModel carries.
                if (string.IsNullOrEmpty(model.pwd) || string.IsNullOrEmpty(model.pwd2) || string.IsNullOrEmpty(model.phone))
                {
                    Dictionary.Add("ResultCode", EnumMgr.ErrorCode.ParameterError);
                    resultOBJ.Add(Dictionary);
                    resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);

                    //로그적재
                    LogDac lg = new LogDac();
                    lg.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ParameterError,
                                            JsonConvert.SerializeObject(Dictionary, Formatting.Indented),
                                        JsonConvert.SerializeObject(ModelState.Values.SelectMany(v => v.Errors).Select(err => err.ErrorMessage), Formatting.Indented),
                                            "web", "param", page + "/" + MethodBase.GetCurrentMethod().Name
                                    , MaskPasswordForLog(Request.Form), MaskPasswordForLog(Request.QueryString), IP);

                    return Content(resultJSON);
                }

                // Ordinal string equality; both passwords are already known to be non-empty here.
                if (model.pwd != model.pwd2)
                {
                    Dictionary.Add("ResultCode", EnumMgr.ErrorCode.PasswordError);
                    resultOBJ.Add(Dictionary);
                    resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);

                    //로그적재
                    LogDac lg = new LogDac();
                    lg.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.PasswordError,
                                            JsonConvert.SerializeObject(Dictionary, Formatting.Indented),
                                        "pwd error", "web", "param", page + "/" + MethodBase.GetCurrentMethod().Name
                                    , MaskPasswordForLog(Request.Form), MaskPasswordForLog(Request.QueryString), IP);
                    return Content(resultJSON);
                }


                UserDac user = new UserDac();

                //인증번호 다시 체크
                int auth_result = user.Usp_Web_Get_Auth_Check(model.auth_idx, model.phone, model.auth_num);
                // Signup does not rely on the earlier check step alone. The stored code is checked
                // again against auth_idx, phone and auth_num, and a failure is logged under the
                // check's own code while the client gets AuthNumberError.
                if (auth_result != (int)EnumMgr.ErrorCode.Success)
                {
                    Dictionary.Add("ResultCode", EnumMgr.ErrorCode.AuthNumberError);
                    resultOBJ.Add(Dictionary);
                    resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);

                    //로그적재
                    LogDac lg = new LogDac();
                    // The log detail is the fixed text "auth_result != 1" and the category is
                    // "auth_result".
                    lg.Usp_Web_Log_insert(auth_result,
                                            JsonConvert.SerializeObject(Dictionary, Formatting.Indented),
                                            "auth_result != 1", "web", "auth_result", page + "/" + MethodBase.GetCurrentMethod().Name
                                        , MaskPasswordForLog(Request.Form), MaskPasswordForLog(Request.QueryString), IP);

                    return Content(resultJSON);
                }


                //핸드폰 유일체크는 프로시저에서 처리
                model.email = string.IsNullOrEmpty(model.email) ? "" : model.email;
                // email and app_id go from null to "" before the insert; the other optional fields
                // are passed as bound.
                model.app_id = string.IsNullOrEmpty(model.app_id) ? "" : model.app_id;

                int u_idx;


                // The new user's index comes back as an out value and is returned to the client
                // only on success.
                int ResultCode = user.Usp_Web_Set_Userinfo_Insert(model.pwd, model.phone, model.birth_year,
                                                                model.birth_month, model.birth_day, model.email, model.sex, model.addr,
                                                                    model.device_id, model.app_id, model.os_type, out u_idx);

                // A non-success procedure code reaches the client unchanged and is logged with
                // that same code.
                if (ResultCode != (int)EnumMgr.ErrorCode.Success)
                {
                    Dictionary.Add("ResultCode", ResultCode);
                    resultOBJ.Add(Dictionary);
                    resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);

                    //로그적재
                    LogDac lg = new LogDac();
                    lg.Usp_Web_Log_insert(ResultCode,
                                            JsonConvert.SerializeObject(Dictionary, Formatting.Indented),
                                            "ResultCode != 1", "web", "ResultCode", page + "/" + MethodBase.GetCurrentMethod().Name
                                        , MaskPasswordForLog(Request.Form), MaskPasswordForLog(Request.QueryString), IP);

                    return Content(resultJSON);
                }

                // On success the response holds the procedure code and the new u_idx.
                Dictionary.Add("ResultCode", ResultCode);
                Dictionary.Add("u_idx", u_idx);
            }
            catch (Exception ex)
            {
                Dictionary.Add("ResultCode", EnumMgr.ErrorCode.ApiError);
                //로그적재
                LogDac lg = new LogDac();
                lg.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ApiError
                                        , JsonConvert.SerializeObject(Dictionary, Formatting.Indented)
                                        , ex.Message, "web", "Exception", page + "/" + MethodBase.GetCurrentMethod().Name
                                        , MaskPasswordForLog(Request.Form), MaskPasswordForLog(Request.QueryString), IP);
            }

            // Shared tail for the success path and the catch block.
            resultOBJ.Add(Dictionary);
            resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);
            return Content(resultJSON);
        }

        /// <summary>
        /// 로그인(신규 정보 업데이트)
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ActionResult Set_Userinfo_Login(LoginModel model)
        {
            // The same masked logging as signup applies to this action.
            var IP = Request.UserHostAddress;
            var page = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> resultOBJ = new List<object>();
            var Dictionary = new Dictionary<string, object>();

            var resultJSON = string.Empty;
            try
            {
                //필수값 빠졌는지 확인
                if (!ModelState.IsValid)
                {
                    // A model-state failure ends the request before the code re-check.
                    Dictionary.Add("ResultCode", EnumMgr.ErrorCode.ParameterError);
                    resultOBJ.Add(Dictionary);
                    resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);

                    //로그적재
                    LogDac lg = new LogDac();
                    lg.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ParameterError,
                                            JsonConvert.SerializeObject(Dictionary, Formatting.Indented),
                                        JsonConvert.SerializeObject(ModelState.Values.SelectMany(v => v.Errors).Select(err => err.ErrorMessage), Formatting.Indented),
                                        "web", "param", page + "/" + MethodBase.GetCurrentMethod().Name
                                    , MaskPasswordForLog(Request.Form), MaskPasswordForLog(Request.QueryString), IP);

                    return Content(resultJSON);
                }


                UserDac user = new UserDac();

                //인증번호 다시 체크
                int auth_result = user.Usp_Web_Get_Auth_Check(model.auth_idx, model.phone, model.auth_num);
                // A failed re-check returns AuthNumberError without a log entry, unlike the signup
                // action.
                if (auth_result != (int)EnumMgr.ErrorCode.Success)
                {
                    Dictionary.Add("ResultCode", EnumMgr.ErrorCode.AuthNumberError);
                    resultOBJ.Add(Dictionary);
                    resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);
                    return Content(resultJSON);
                }

                //비밀번호 체크,비밀번호 실패 카운트

                int u_idx = -1;
                // Only app_id is changed from null to "" before the procedure call.
                model.app_id = string.IsNullOrEmpty(model.app_id) ? "" : model.app_id;
                // The password and phone go to the procedure, along with new_phone and the device
                // fields, and the account index comes back as an out value. Any password
                // comparison happens inside the procedure.
                int ResultCode = user.Usp_Web_Set_Userinfo_Login(model.pwd, model.phone, model.new_phone, model.device_id,
                                                                model.app_id, model.os_type, out u_idx);


                // ResultCode is added before the branch, so failure and success responses both
                // carry the procedure's code.
                Dictionary.Add("ResultCode", ResultCode);
                if (ResultCode != (int)EnumMgr.ErrorCode.Success)
                {
                    resultOBJ.Add(Dictionary);
                    resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);

                    //로그적재
                    LogDac lg = new LogDac();
                    // A login failure is logged under the procedure's code with masked request
                    // data.
                    lg.Usp_Web_Log_insert(ResultCode,
                                            JsonConvert.SerializeObject(Dictionary, Formatting.Indented),
                                            "ResultCode != 1", "web", "ResultCode", page + "/" + MethodBase.GetCurrentMethod().Name
                                        , MaskPasswordForLog(Request.Form), MaskPasswordForLog(Request.QueryString), IP);

                    return Content(resultJSON);
                }

                // u_idx is added only on success; a failure response holds ResultCode alone.
                Dictionary.Add("u_idx", u_idx);
            }
            catch (Exception ex)
            {
                Dictionary.Add("ResultCode", EnumMgr.ErrorCode.ApiError);
                //로그적재
                LogDac lg = new LogDac();
                lg.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ApiError
                                        , JsonConvert.SerializeObject(Dictionary, Formatting.Indented)
                                        , ex.Message, "web", "Exception", page + "/" + MethodBase.GetCurrentMethod().Name
                                        , MaskPasswordForLog(Request.Form), MaskPasswordForLog(Request.QueryString), IP);
            }

            // Shared tail for success and exceptions.
            resultOBJ.Add(Dictionary);
            resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);
            return Content(resultJSON);
        }


        /// <summary>
        /// Completes registration for an existing temporary user, identified by model.u_idx. The
        /// valid-model path sits inside the if, and the parameter error is handled in the else.
        /// </summary>
        public ContentResult Set_Userinfo_Tempuser_Join(JoinTempModel model)
        {
            var IP = Request.UserHostAddress;
            var page = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> resultOBJ = new List<object>();
            var Dictionary = new Dictionary<string, object>();

            var resultJSON = string.Empty;
            try
            {
                //필수값 빠졌는지 확인
                if (ModelState.IsValid == true)
                {
                    // There is no separate empty check on pwd, pwd2 or phone here, unlike
                    // Set_Userinfo_Insert; two null passwords compare equal and pass this test.
                    if (model.pwd != model.pwd2)
                    {
                        Dictionary.Add("ResultCode", EnumMgr.ErrorCode.PasswordError);
                        resultOBJ.Add(Dictionary);
                        resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);

                        //로그적재
                        LogDac lg = new LogDac();
                        // Logged with masked form and query data, as in the other password-bearing
                        // actions.
                        lg.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.PasswordError,
                                                JsonConvert.SerializeObject(Dictionary, Formatting.Indented),
                                            "pwd error", "web", "param", page + "/" + MethodBase.GetCurrentMethod().Name
                                        , MaskPasswordForLog(Request.Form), MaskPasswordForLog(Request.QueryString), IP);
                        return Content(resultJSON);
                    }


                    UserDac user = new UserDac();

                    //인증번호 다시 체크
                    int auth_result = user.Usp_Web_Get_Auth_Check(model.auth_idx, model.phone, model.auth_num);
                    // A failed re-check returns AuthNumberError without a log entry.
                    if (auth_result != (int)EnumMgr.ErrorCode.Success)
                    {
                        Dictionary.Add("ResultCode", EnumMgr.ErrorCode.AuthNumberError);
                        resultOBJ.Add(Dictionary);
                        resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);
                        return Content(resultJSON);
                    }



                    // Only app_id is changed from null to ""; email goes to the procedure as
                    // bound, and may be null.
                    model.app_id = string.IsNullOrEmpty(model.app_id) ? "" : model.app_id;

                    // The temporary user's u_idx is passed in, and the procedure returns only a
                    // status code, with no out index.
                    int ResultCode = user.Usp_Web_Set_Userinfo_Tempuser_Join(model.u_idx, model.pwd, model.phone, model.birth_year,
                                                                    model.birth_month, model.birth_day, model.email, model.sex, model.addr,
                                                                        model.device_id, model.app_id, model.os_type);


                    // A non-success code is returned to the client as is and logged under category
                    // "param".
                    if (ResultCode != (int)EnumMgr.ErrorCode.Success)
                    {
                        Dictionary.Add("ResultCode", ResultCode);
                        resultOBJ.Add(Dictionary);
                        resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);

                        //로그적재
                        LogDac lg = new LogDac();
                        // Masked request data keeps pwd and pwd2 out of this log entry.
                        lg.Usp_Web_Log_insert(ResultCode, JsonConvert.SerializeObject(Dictionary, Formatting.Indented),
                                              "ResultCode != 1", "web", "param",
                                              page + "/" + MethodBase.GetCurrentMethod().Name, MaskPasswordForLog(Request.Form),
                                              MaskPasswordForLog(Request.QueryString), IP);

                        return Content(resultJSON);
                    }

                    // Success response: the procedure code and the caller's own u_idx.
                    Dictionary.Add("ResultCode", ResultCode);
                    // This u_idx echoes the value the client sent, because this procedure returns
                    // no index.
                    Dictionary.Add("u_idx", model.u_idx);
                }
                else
                {
                    // This branch does not return early. It falls through to the shared tail,
                    // which wraps and serializes the dictionary as on the success path.
                    Dictionary.Add("ResultCode", EnumMgr.ErrorCode.ParameterError);
                    //로그적재
                    LogDac lg = new LogDac();
                    lg.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ParameterError,
                                            JsonConvert.SerializeObject(Dictionary, Formatting.Indented),
                                        JsonConvert.SerializeObject(ModelState.Values.SelectMany(v => v.Errors).Select(err => err.ErrorMessage), Formatting.Indented),
                                        "web", "param", page + "/" + MethodBase.GetCurrentMethod().Name
                                    , MaskPasswordForLog(Request.Form), MaskPasswordForLog(Request.QueryString), IP);
                }
            }
            catch (Exception ex)
            {
                Dictionary.Add("ResultCode", EnumMgr.ErrorCode.ApiError);
                //로그적재
                LogDac lg = new LogDac();
                lg.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ApiError
                                        , JsonConvert.SerializeObject(Dictionary, Formatting.Indented)
                                        , ex.Message, "web", "Exception", page + "/" + MethodBase.GetCurrentMethod().Name
                                        , MaskPasswordForLog(Request.Form), MaskPasswordForLog(Request.QueryString), IP);
            }

            // Shared tail for the success path, the parameter-error branch and the catch block.
            resultOBJ.Add(Dictionary);
            resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);
            return Content(resultJSON);
        }

        /// <summary>
        /// 임시유저/ 유저 핸드폰번호 이관
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ContentResult Set_Userinfo_Tempuser_Transfer(JoinTemptransferModel model)
        {
            // Same per-request setup as the other actions.
            var IP = Request.UserHostAddress;
            var page = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> resultOBJ = new List<object>();
            var Dictionary = new Dictionary<string, object>();

            var resultJSON = string.Empty;
            try
            {
                //필수값 빠졌는지 확인
                if (ModelState.IsValid == true)
                {
                    // There is no password-confirmation step here; model.pwd goes straight to the
                    // procedure after the code re-check.
                    UserDac user = new UserDac();

                    //인증번호 다시 체크
                    int auth_result = user.Usp_Web_Get_Auth_Check(model.auth_idx, model.phone, model.auth_num);
                    // A failed re-check returns AuthNumberError without a log entry.
                    if (auth_result != (int)EnumMgr.ErrorCode.Success)
                    {
                        Dictionary.Add("ResultCode", EnumMgr.ErrorCode.AuthNumberError);
                        resultOBJ.Add(Dictionary);
                        resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);
                        return Content(resultJSON);
                    }



                    // app_id goes from null to "" before the transfer call.
                    model.app_id = string.IsNullOrEmpty(model.app_id) ? "" : model.app_id;

                    int u_idx;
                    // Takes the temporary user's u_idx, the password, the current phone and
                    // new_phone, and returns the resulting account index as an out value.
                    int ResultCode = user.Usp_Web_Set_Userinfo_Tempuser_Transfer(model.u_idx, model.pwd, model.phone, model.new_phone,
                                                                    model.device_id, model.app_id, model.os_type, out u_idx);


                    // ResultCode and u_idx are added whatever the procedure returns, and a
                    // non-success code is not logged, unlike the temporary-user join action.
                    Dictionary.Add("ResultCode", ResultCode);
                    Dictionary.Add("u_idx", u_idx);
                }
                else
                {
                    // The parameter-error branch falls through to the shared tail instead of
                    // returning.
                    Dictionary.Add("ResultCode", EnumMgr.ErrorCode.ParameterError);
                    //로그적재
                    LogDac lg = new LogDac();
                    lg.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ParameterError,
                                            JsonConvert.SerializeObject(Dictionary, Formatting.Indented),
                                        JsonConvert.SerializeObject(ModelState.Values.SelectMany(v => v.Errors).Select(err => err.ErrorMessage), Formatting.Indented),
                                        "web", "param", page + "/" + MethodBase.GetCurrentMethod().Name
                                    , MaskPasswordForLog(Request.Form), MaskPasswordForLog(Request.QueryString), IP);
                }
            }
            catch (Exception ex)
            {
                Dictionary.Add("ResultCode", EnumMgr.ErrorCode.ApiError);
                //로그적재
                LogDac lg = new LogDac();
                lg.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ApiError
                                        , JsonConvert.SerializeObject(Dictionary, Formatting.Indented)
                                        , ex.Message, "web", "Exception", page + "/" + MethodBase.GetCurrentMethod().Name
                                        , MaskPasswordForLog(Request.Form), MaskPasswordForLog(Request.QueryString), IP);
            }

            resultOBJ.Add(Dictionary);
            resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);
            return Content(resultJSON);
        }


        /// <summary>
        /// 회원정보 조회
        /// </summary>
        /// <param name="u_idx"></param>
        /// <returns></returns>
        public ActionResult Get_Userinfo(int u_idx)
        {
            // Same logging inputs as elsewhere.
            var IP = Request.UserHostAddress;
            var page = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> resultOBJ = new List<object>();
            var Dictionary = new Dictionary<string, object>();

            var resultJSON = string.Empty;
            try
            {
                //필수값 빠졌는지 확인
                if (u_idx == 0)
                {
                    // 0 is the only value rejected here; negative values go on to the lookup.
                    Dictionary.Add("ResultCode", EnumMgr.ErrorCode.ParameterError);
                    resultOBJ.Add(Dictionary);
                    resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);

                    //로그적재
                    LogDac lg = new LogDac();
                    lg.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ParameterError,
                                            JsonConvert.SerializeObject(Dictionary, Formatting.Indented),
                                        "idx error",
                                        "web", "param", page + "/" + MethodBase.GetCurrentMethod().Name
                                    , Request.Form.ToString(), Request.QueryString.ToString(), IP);

                    return Content(resultJSON);
                }

                UserDac user = new UserDac();
                // The second argument is an empty string in every call to this lookup in this
                // controller.
                DataTable userinfo = user.Usp_Web_Get_Userinfo_By_idx(u_idx, "");
                // Success is reported even when the lookup finds no row; ResultData is then an
                // empty JSON array.
                Dictionary.Add("ResultCode", EnumMgr.ErrorCode.Success);
                Dictionary.Add("ResultData", userinfo);
            }
            catch (Exception ex)
            {
                Dictionary.Add("ResultCode", EnumMgr.ErrorCode.ApiError);
                //로그적재
                LogDac lg = new LogDac();
                lg.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ApiError
                                        , JsonConvert.SerializeObject(Dictionary, Formatting.Indented)
                                        , ex.Message, "web", "Exception", page + "/" + MethodBase.GetCurrentMethod().Name
                                        , Request.Form.ToString(), Request.QueryString.ToString(), IP);
            }

            resultOBJ.Add(Dictionary);
            resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);
            return Content(resultJSON);
        }

        /// <summary>
        /// 계정 보류 처리
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ActionResult Set_Userinfo_Hold(UserHoldModel model)
        {
            // Same per-request setup as the other actions.
            var IP = Request.UserHostAddress;
            var page = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> resultOBJ = new List<object>();
            var Dictionary = new Dictionary<string, object>();

            var resultJSON = string.Empty;
            try
            {
                //필수값 빠졌는지 확인
                if (ModelState.IsValid == true)
                {
                    //인증번호 확인해 주세요._보류신청시 체크
                    if ((model.auth_idx == 0 || string.IsNullOrEmpty(model.auth_num))
                        || string.IsNullOrEmpty(model.phone))
                    {
                        // Besides model validation this action requires a nonzero auth_idx, an
                        // auth_num and a phone. Any one of them missing gives ParameterError.
                        Dictionary.Add("ResultCode", EnumMgr.ErrorCode.ParameterError);
                        resultOBJ.Add(Dictionary);
                        resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);

                        //로그적재
                        LogDac lg = new LogDac();
                        // Logged with raw form and query strings and the model-state entries as
                        // detail.
                        lg.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ParameterError, JsonConvert.SerializeObject(Dictionary, Formatting.Indented),
                                              JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param",
                                              page + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(),
                                              Request.QueryString.ToString(), IP);

                        return Content(resultJSON);
                    }




                    // One UserDac serves both the re-check and the hold call.
                    UserDac user = new UserDac();

                    //인증번호 다시 체크
                    int auth_result = user.Usp_Web_Get_Auth_Check(model.auth_idx, model.phone, model.auth_num);
                    // A failed re-check is logged here under AuthNumberError, unlike the signup
                    // and login actions, which do not log this case.
                    if (auth_result != (int)EnumMgr.ErrorCode.Success)
                    {
                        Dictionary.Add("ResultCode", EnumMgr.ErrorCode.AuthNumberError);
                        resultOBJ.Add(Dictionary);
                        resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);

                        //로그적재
                        LogDac lg = new LogDac();
                        lg.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.AuthNumberError, JsonConvert.SerializeObject(Dictionary, Formatting.Indented),
                                              JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param",
                                              page + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(),
                                              Request.QueryString.ToString(), IP);

                        return Content(resultJSON);
                    }


                    //보류 처리
                    int ResultCode = user.Usp_Web_Set_Userinfo_Hold(model.phone);

                    // The hold is keyed only by phone, the same phone the re-check has just
                    // accepted.
                    Dictionary.Add("ResultCode", ResultCode);
                    // On success the response holds only ResultCode and leaves through the shared
                    // tail.
                    if (ResultCode != (int)EnumMgr.ErrorCode.Success)
                    {
                        resultOBJ.Add(Dictionary);
                        resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);

                        //로그적재
                        LogDac lg = new LogDac();
                        // The log row is filed under AuthNumberError, while the response carries
                        // the procedure's code.
                        lg.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.AuthNumberError,
                                              JsonConvert.SerializeObject(Dictionary, Formatting.Indented),
                                              "ResultCode != 1", "web", "param", page + "/" + MethodBase.GetCurrentMethod().Name
                                              , Request.Form.ToString(), Request.QueryString.ToString(), IP);

                        return Content(resultJSON);
                    }
                }
                else
                {
                    // Falls through to the shared tail after logging.
                    Dictionary.Add("ResultCode", EnumMgr.ErrorCode.ParameterError);
                    //로그적재
                    LogDac lg = new LogDac();
                    lg.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ParameterError,
                                            JsonConvert.SerializeObject(Dictionary, Formatting.Indented),
                                        JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                                        "web", "param", page + "/" + MethodBase.GetCurrentMethod().Name
                                    , Request.Form.ToString(), Request.QueryString.ToString(), IP);
                }

            }
            catch (Exception ex)
            {
                Dictionary.Add("ResultCode", EnumMgr.ErrorCode.ApiError);
                //로그적재
                LogDac lg = new LogDac();
                lg.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ApiError
                                        , JsonConvert.SerializeObject(Dictionary, Formatting.Indented)
                                        , ex.Message, "web", "Exception", page + "/" + MethodBase.GetCurrentMethod().Name
                                        , Request.Form.ToString(), Request.QueryString.ToString(), IP);
            }

            resultOBJ.Add(Dictionary);
            resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);
            return Content(resultJSON);
        }

        /// <summary>
        /// 비밀번호 임시 발급, 변경
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ActionResult Set_Userinfo_TempPassword_update(UserTempPwdUpdateModel model)
        {
            // Same per-request setup as the other actions.
            var IP = Request.UserHostAddress;
            var page = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> resultOBJ = new List<object>();
            var Dictionary = new Dictionary<string, object>();

            var resultJSON = string.Empty;
            try
            {
                //필수값 빠졌는지 확인
                if (ModelState.IsValid == true)
                {
                    //인증번호 확인해 주세요.
                    if ((model.auth_idx == 0 || string.IsNullOrEmpty(model.auth_num))
                        || string.IsNullOrEmpty(model.auth_phone))
                    {
                        // A zero auth_idx, a missing auth_num or a missing auth_phone gives
                        // ParameterError.
                        Dictionary.Add("ResultCode", EnumMgr.ErrorCode.ParameterError);
                        resultOBJ.Add(Dictionary);
                        resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);

                        //로그적재
                        LogDac lg = new LogDac();
                        lg.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ParameterError, JsonConvert.SerializeObject(Dictionary, Formatting.Indented),
                                              JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param",
                                              page + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(),
                                              Request.QueryString.ToString(), IP);

                        return Content(resultJSON);
                    }




                    UserDac user = new UserDac();

                    //인증번호 다시 체크
                    int auth_result = user.Usp_Web_Get_Auth_Check(model.auth_idx, model.auth_phone, model.auth_num);
                    // A failed re-check is logged and answered in the usual wrapped array form.
                    if (auth_result != (int)EnumMgr.ErrorCode.Success)
                    {
                        Dictionary.Add("ResultCode", EnumMgr.ErrorCode.AuthNumberError);
                        resultOBJ.Add(Dictionary);
                        resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);

                        //로그적재
                        LogDac lg = new LogDac();
                        lg.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.AuthNumberError, JsonConvert.SerializeObject(Dictionary, Formatting.Indented),
                                              JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param",
                                              page + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(),
                                              Request.QueryString.ToString(), IP);

                        return Content(resultJSON);
                    }

                    // Filled by the procedure's out parameter on the next line.
                    string userTempPwd = string.Empty;
                    // The procedure receives the same auth_idx, phone and number as the re-check,
                    // and returns the new password through userTempPwd.
                    int ResultCode = user.Usp_Web_Set_Userinfo_TempPassword_update(model.auth_idx, model.auth_phone, model.auth_num, out userTempPwd);

                    Dictionary.Add("ResultCode", ResultCode);
                    // A failure is answered in the wrapped form before any mail is sent.
                    if (ResultCode != (int)EnumMgr.ErrorCode.Success)
                    {
                        resultOBJ.Add(Dictionary);
                        resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);

                        //로그적재
                        LogDac lg = new LogDac();
                        // Logged under AuthNumberError whatever code the procedure returned.
                        lg.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.AuthNumberError,
                                              JsonConvert.SerializeObject(Dictionary, Formatting.Indented),
                                              "ResultCode != 1", "web", "param", page + "/" + MethodBase.GetCurrentMethod().Name
                                              , Request.Form.ToString(), Request.QueryString.ToString(), IP);

                        return Content(resultJSON);
                    }

                    // The temporary password is mailed to model.userMail, an address taken from
                    // the request rather than from the user record.
                    MailLib mailLib = new MailLib();
                    // The body is HTML-style text with the password in square brackets.
                    int sendResult = mailLib.sendMsSmtp(
                        model.userMail,
                        "<MAIL_PASSWORD>",
                        "샘플서비스 임시 비밀번호",
                        $"임시 비밀번호 [{userTempPwd}]</br> 로그인 후 비밀번호를 변경 해 주세요."
                    );

                    // A negative send result replaces ResultCode with a text message, so the
                    // client can receive a string where other responses hold a number.
                    if (sendResult < 0)
                    {
                        // Indexer assignment, because ResultCode was already added above.
                        Dictionary["ResultCode"] = "이메일 발솔 실패";
                        // This return and the next serialize the dictionary itself, without the
                        // list and without indentation, so the body is a bare object
                        // {"ResultCode": ...} rather than an array.
                        return Content(JsonConvert.SerializeObject(Dictionary));
                    }

                    // A non-negative send result is returned unchanged as ResultCode.
                    Dictionary["ResultCode"] = sendResult;
                    return Content(JsonConvert.SerializeObject(Dictionary));

                } else {

                    // A model-state failure is logged and answered in the wrapped array form.
                    Dictionary.Add("ResultCode", EnumMgr.ErrorCode.ParameterError);
                    //로그적재
                    LogDac lg = new LogDac();
                    lg.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ParameterError,
                                            JsonConvert.SerializeObject(Dictionary, Formatting.Indented),
                                        JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                                        "web", "param", page + "/" + MethodBase.GetCurrentMethod().Name
                                    , Request.Form.ToString(), Request.QueryString.ToString(), IP);

                    // This path wraps the dictionary in the list, unlike the mail paths above.
                    resultOBJ.Add(Dictionary);
                    resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);
                    return Content(resultJSON);
                }

            } catch (Exception ex) {

                // Indexer assignment here, so an exception raised after ResultCode was added
                // overwrites it instead of throwing again.
                Dictionary["ResultCode"] = EnumMgr.ErrorCode.ApiError;
                //로그적재
                LogDac lg = new LogDac();
                lg.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ApiError, JsonConvert.SerializeObject(Dictionary, Formatting.Indented), ex.Message, "web", "Exception", 
                                        page + "/" + MethodBase.GetCurrentMethod().Name , Request.Form.ToString(), Request.QueryString.ToString(), IP);
            }

            // Reached only from the catch block, since every path inside the try returns.
            resultOBJ.Add(Dictionary);
            resultJSON = JsonConvert.SerializeObject(resultOBJ, Formatting.Indented);
            return Content(resultJSON);
        }


        /// <summary>
        /// Sends a fixed-text message to the given address over SMTP, and answers with either that
        /// address or the exception message.
        /// </summary>
        public ActionResult SendTempPassword(string email)
        {
            try
            {
                // The sender address and display name are fixed in code, while host and port come
                // from configuration.
                String fromAddress = "sender@mailer.example";
                String fromName = "샘플회사" ;
                String toAddress = email;

                String subject = "샘플 임시비밀번호";
                String body = "비밀번호입니다.";

                MailMessage msg = new MailMessage();
                // The display name is encoded as UTF-8 so its non-ASCII characters survive in the
                // header.
                msg.From = new MailAddress(fromAddress, fromName, System.Text.Encoding.UTF8);
                // Add throws on a null, empty or malformed address, and the catch below turns that
                // into an error-message response.
                msg.To.Add(toAddress);

                msg.Subject = subject;
                msg.SubjectEncoding = System.Text.Encoding.UTF8;
                msg.Body = body;
                // The body is marked as HTML, so mail clients render any markup it contains.
                msg.IsBodyHtml = true;

                // Host and port are read from appSettings. A missing or non-numeric SmtpPort makes
                // int.Parse throw, which ends in the catch block.
                SmtpClient smtp = new SmtpClient(System.Configuration.ConfigurationManager.AppSettings["SmtpHost"], int.Parse(System.Configuration.ConfigurationManager.AppSettings["SmtpPort"]));

                // The connection to the SMTP host uses SSL.
                smtp.EnableSsl = true;
                // Network delivery sends straight to the configured host instead of writing to a
                // pickup directory.
                smtp.DeliveryMethod = SmtpDeliveryMethod.Network;

                smtp.Credentials = new System.Net.NetworkCredential("sender@mailer.example", "<SMTP_PASSWORD>");
                // The stacked using blocks dispose both the message and the client after the send,
                // including when Send throws.
                using (msg) using (smtp) smtp.Send(msg);
            }
            catch (Exception ex)
            {
                // The email variable is reused to carry the error text, so the response holds the
                // address on success and ex.Message on failure.
                email = ex.Message;
            }
            // Returned through MVC's Json result rather than the hand-serialized Content used by
            // the other actions.
            return Json(new j<string>(email));
        }

        /// <summary>
        /// Returns the collection as an encoded query string with the pwd and pwd2 values replaced
        /// by ***, and leaves the request's own collection unchanged.
        /// </summary>
        private static string MaskPasswordForLog(NameValueCollection values)
        {
            // ToString on the request's Form or QueryString gives the encoded "a=1&b=2" form.
            // ParseQueryString rebuilds it into a new, writable collection, which is needed
            // because the request collections are read-only.
            var copy = HttpUtility.ParseQueryString(values.ToString());
            // Only these two keys are masked; any other field is logged as sent.
            foreach (var key in new[] { "pwd", "pwd2" })
            {
                // The null test keeps absent keys absent. Lookup is case-insensitive, so "PWD" is
                // masked too, and setting a key replaces all of its values: "pwd=a&pwd=b" becomes
                // the single pair pwd=***.
                if (copy[key] != null)
                    copy[key] = "***";
            }
            // Example: "x=1&pwd=abc&pwd2=abc" comes back as "x=1&pwd=***&pwd2=***"; the asterisks
            // are left as they are by the URL encoding.
            return copy.ToString();
        }
    }
}
