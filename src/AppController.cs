/*
 * Serves JSON endpoints for a mobile app: an app version lookup by OS type, a user lookup,
 * temporary-user creation, app_id update, three beacon/GPS check steps and a user settings update.
 * Each action follows the same path. It captures the caller's IP and the routed controller name,
 * validates its input (empty string, zero or ModelState), calls one data-access object (AppDac or
 * UserDac) and returns an anonymous object with a ResultCode as JSON. Parameter errors,
 * non-success codes and exceptions are written through LogDac.Usp_Web_Log_insert with the form,
 * query string, IP and "controller/method" name. No state is shared between actions, and each one
 * creates its own data-access instances.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using Newtonsoft.Json;
using Velveria.Framework.DataValue.App;
using Velveria.Framework.DataValue.Log;
using Velveria.Framework.DataValue.User;
using Velveria.Framework.Entities;
using Velveria.Framework.Manager;
using Belnenix.Models;

namespace Belnenix.Controllers
{
    public class AppController : Controller
    {
        #region 앱 버전 확인
        /// <summary>
        /// Has three outcomes: Err_param for a null or empty os_type (logged), Success with the
        /// data-access result in ResultData, or Err_Exception from the final return after the catch
        /// has logged it. AllowGet is needed on every Json call because MVC otherwise refuses to
        /// serve JSON to GET requests.
        /// </summary>
        public JsonResult Get_AppVersionCheck(string os_type)
        {
            // Captured before the try so the catch block can still put the caller's address in its
            // log row.
            var user_ip = Request.UserHostAddress;

            // Read outside the try, so a failure here is not handled by this action's catch and no
            // log row is written.
            var controllername = ControllerContext.RouteData.Values["controller"].ToString();

            // Starts at Success and changes only in the catch, so the final return carries
            // Err_Exception only when an exception was thrown.
            int ResultCode = (int)EnumMgr.ErrorCode.Success;

            try
            {
                if (string.IsNullOrEmpty(os_type) == true)
                {
                    LogDac logDac = new LogDac();
                    // Argument order for the log call is: numeric code, code name, message, source
                    // "web", category, "controller/method", raw form body, raw query string, IP.
                    // GetCurrentMethod().Name gives "Get_AppVersionCheck" here.
                    logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_param, EnumMgr.ErrorCode.Err_param.ToString(), "os_type error", "web", "param", controllername + "/" + System.Reflection.MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), user_ip);

                    return Json(new { ResultCode = (int)EnumMgr.ErrorCode.Err_param }, JsonRequestBehavior.AllowGet);
                }

                AppDac appDac = new AppDac();
                // Whatever this returns is serialized unchanged as ResultData. The controller does
                // not check for a null or empty result.
                var result = appDac.Usp_Web_Get_AppVersionCheck(os_type);

                return Json(new { ResultCode = ResultCode, ResultData = result }, JsonRequestBehavior.AllowGet);

            }
            catch (Exception ex)
            {
                ResultCode = (int)EnumMgr.ErrorCode.Err_Exception;

                LogDac logDac = new LogDac();
                logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_Exception, EnumMgr.ErrorCode.Err_Exception.ToString(), ex.Message, "web", "Exception", controllername + "/" + System.Reflection.MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), user_ip);
            }

            // Reached only after the catch, because both branches inside the try return directly.
            return Json(new { ResultCode = ResultCode }, JsonRequestBehavior.AllowGet);
        }
        #endregion

        #region 유저 정보
        /// <summary>
        /// Looks up one user by index and returns it in ResultData.
        /// </summary>
        public JsonResult Get_Userinfo(int u_idx)
        {
            var user_ip = Request.UserHostAddress;

            var controllername = ControllerContext.RouteData.Values["controller"].ToString();

            int ResultCode = (int)EnumMgr.ErrorCode.Success;

            try
            {
                // Zero is rejected with Err_param without a log row, unlike the empty os_type
                // check above. Negative indexes pass through to the lookup.
                if (u_idx == 0)
                {
                    return Json(new { ResultCode = (int)EnumMgr.ErrorCode.Err_param }, JsonRequestBehavior.AllowGet);
                }

                UserDac userDac = new UserDac();
                UserInfoViewModel result = userDac.Usp_Web_Get_Userinfo_By_idx(u_idx);

                return Json(new { ResultCode = ResultCode, ResultData = result }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                ResultCode = (int)EnumMgr.ErrorCode.Err_Exception;

                LogDac logDac = new LogDac();
                // Unlike the other handlers, the second log argument here is the numeric code as
                // text (the Err_Exception value) rather than the enum name.
                logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_Exception, ResultCode.ToString(), ex.Message, "web", "Exception", controllername + "/" + System.Reflection.MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), user_ip);
            }

            return Json(new { ResultCode = ResultCode }, JsonRequestBehavior.AllowGet);
        }
        #endregion

        #region 임시유저 생성
        /// <summary>
        /// Creates a temporary user from device_id, app_id (empty when omitted) and os_type, then
        /// returns that user's info. The key is "result", not "ResultData", and the new index is
        /// also returned as o_uidx.
        /// </summary>
        public JsonResult Set_Userinfo_Tempuser_Insert(string device_id, string os_type, string app_id = "")
        {
            var user_ip = Request.UserHostAddress;

            var controllername = ControllerContext.RouteData.Values["controller"].ToString();

            try
            {
                // Only binding errors for these simple parameters can make this false; the action
                // adds no rules of its own.
                if (ModelState.IsValid)
                {
                    UserDac userDac = new UserDac();
                    int ResultCode = 0;
                    int o_uidx = 0;

                    // Both ResultCode and o_uidx come back as out values from the data-access
                    // call.
                    userDac.Usp_Web_Set_Userinfo_Tempuser_Insert(device_id, app_id, os_type, out ResultCode, out o_uidx);

                    // Runs whatever ResultCode the insert reported, using the o_uidx the insert
                    // filled in.
                    UserInfoViewModel result = userDac.Usp_Web_Get_Userinfo_By_idx(o_uidx);

                    return Json(new { ResultCode = ResultCode, o_uidx = o_uidx, result = result }, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    LogDac logDac = new LogDac();
                    // ModelState.Values is serialized with indentation into the message field, so
                    // the log row shows which parameter failed to bind.
                    logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_param, EnumMgr.ErrorCode.Err_param.ToString(), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controllername + "/" + System.Reflection.MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), user_ip);

                    return Json(new { ResultCode = (int)EnumMgr.ErrorCode.Err_param }, JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception ex)
            {
                LogDac logDac = new LogDac();
                logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_Exception, EnumMgr.ErrorCode.Err_Exception.ToString(), ex.Message, "web", "Exception", controllername + "/" + System.Reflection.MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), user_ip);
            }

            // Reached only from the catch, because both branches of the try return.
            return Json(new { ResultCode = (int)EnumMgr.ErrorCode.Err_Exception }, JsonRequestBehavior.AllowGet);
        }
        #endregion

        #region app_id 업데이트
        /// <summary>
        /// Stores app_id for user u_idx and returns only the code from the data-access layer. All
        /// three paths (success, data-access error, exception) share the single return at the end.
        /// </summary>
        public JsonResult Set_Appid_update(string app_id, int u_idx)
        {
            var user_ip = Request.UserHostAddress;

            var controllername = ControllerContext.RouteData.Values["controller"].ToString();

            // Starts at 0 and is always overwritten, either by the data-access result, by
            // Err_param or by Err_Exception in the catch.
            int ResultCode = 0;

            try
            {
                if (ModelState.IsValid)
                {

                    UserDac userDac = new UserDac();

                    ResultCode = userDac.Usp_Web_Set_Appid_update(u_idx, app_id);
                    // A non-success code is logged under category "param" and still returned to
                    // the client unchanged.
                    if (ResultCode != (int)EnumMgr.ErrorCode.Success)
                    {
                        LogDac logDac = new LogDac();
                        logDac.Usp_Web_Log_insert(ResultCode, ResultCode.ToString(), "ResultCode != 1", "web", "param", controllername + "/" + System.Reflection.MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), user_ip);
                    }
                }
                else
                {
                    ResultCode = (int)EnumMgr.ErrorCode.Err_param;
                    LogDac logDac = new LogDac();
                    logDac.Usp_Web_Log_insert(ResultCode, ResultCode.ToString(), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controllername + "/" + System.Reflection.MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), user_ip);
                }
            }
            catch (Exception ex)
            {
                ResultCode = (int)EnumMgr.ErrorCode.Err_Exception;

                LogDac logDac = new LogDac();
                logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_Exception, EnumMgr.ErrorCode.Err_Exception.ToString(), ex.Message, "web", "Exception", controllername + "/" + System.Reflection.MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), user_ip);
            }

            return Json(new { ResultCode = ResultCode }, JsonRequestBehavior.AllowGet);
        }
        #endregion

        #region 입실 인증
        /// <summary>
        /// Passes the user index, beacon uuid/Major/Minor, check IP, la/lo and the gps_enable flag
        /// to the data-access call. It returns the server date, a certificate key, and the shop
        /// index and name.
        /// </summary>
        public JsonResult Set_Check_Insert(CheckinModel model)
        {
            var user_ip = Request.UserHostAddress;

            var controllername = ControllerContext.RouteData.Values["controller"].ToString();

            // Holds a copy of the result only for log messages; the client response is built
            // separately as an anonymous object.
            Dictionary<string, object> resultDic = new Dictionary<string, object>();

            try
            {
                if (ModelState.IsValid)
                {
                    AppDac appDac = new AppDac();

                    int ResultCode = 0;
                    int shop_idx = 0;
                    string nowDate = string.Empty;
                    string certkey = string.Empty;
                    string shop_name = string.Empty;

                    // All four outputs come back as out values next to the returned code. They
                    // keep their empty or zero defaults if the data-access call leaves them unset.
                    ResultCode = appDac.Usp_Web_Set_Check_Insert(model.u_idx, model.beacon_uuid, model.Major, model.Minor, model.check_ip, model.la, model.lo, model.gps_enable, out shop_idx, out nowDate, out certkey, out shop_name);
                    // Add throws on a duplicate key. The dictionary is new for each request, so
                    // these first additions succeed.
                    resultDic.Add("ResultCode", ResultCode);
                    resultDic.Add("nowDate", nowDate);
                    resultDic.Add("check_certkey", certkey);
                    resultDic.Add("shop_idx", shop_idx);
                    resultDic.Add("shop_name", shop_name);

                    if (ResultCode != (int)EnumMgr.ErrorCode.Success)
                    {
                        LogDac logDac = new LogDac();
                        // On a non-success code the whole output set is logged as JSON, and
                        // execution still goes on to return the same values.
                        logDac.Usp_Web_Log_insert(ResultCode, JsonConvert.SerializeObject(resultDic, Formatting.Indented), "ResultCode != 1", "web", "param", controllername + "/" + System.Reflection.MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), user_ip);
                    }

                    // The certificate key goes out under "check_certkey", the same key used in the
                    // log dictionary.
                    return Json(new { ResultCode = ResultCode, nowDate = nowDate, check_certkey = certkey, shop_idx = shop_idx, shop_name = shop_name }, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    resultDic.Add("ResultCode", (int)EnumMgr.ErrorCode.Err_param);

                    LogDac logDac = new LogDac();
                    logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_param, JsonConvert.SerializeObject(resultDic, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controllername + "/" + System.Reflection.MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), user_ip);

                    return Json(new { ResultCode = (int)EnumMgr.ErrorCode.Err_param }, JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception ex)
            {
                // Uses the indexer rather than Add, so it works whether or not "ResultCode" was
                // added before the exception (for example when the log write at the non-success
                // branch throws).
                resultDic["ResultCode"] = (int)EnumMgr.ErrorCode.Err_Exception;

                LogDac logDac = new LogDac();
                logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_Exception, JsonConvert.SerializeObject(resultDic, Formatting.Indented), ex.Message, "web", "Exception", controllername + "/" + System.Reflection.MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), user_ip);
            }

            return Json(new { ResultCode = (int)EnumMgr.ErrorCode.Err_Exception }, JsonRequestBehavior.AllowGet);
        }
        #endregion

        #region 스쿱 업데이트
        /// <summary>
        /// Sends the check_certkey obtained from the insert step back together with the beacon/GPS
        /// data and exchange_yn. It receives the shop, level and coin values plus an error text.
        /// </summary>
        public JsonResult Set_Check_Update(CheckUpdateModel model)
        {
            var user_ip = Request.UserHostAddress;

            var controllername = ControllerContext.RouteData.Values["controller"].ToString();

            Dictionary<string, object> resultDic = new Dictionary<string, object>();

            try
            {
                if (ModelState.IsValid)
                {
                    AppDac appDac = new AppDac();

                    int ResultCode = 0;
                    int shop_idx = 0;
                    string shop_name = string.Empty;
                    int check_level = 0;
                    int deposit_coin = 0;
                    int get_mintcoin = 0;
                    string deposit_check_datetime = string.Empty;
                    int use_hour = 0;
                    int exchange_coin = 0;
                    string exchange_datetime = string.Empty;
                    string error = string.Empty;

                    // Ten outputs come back by out. On a non-success code only `error` is passed
                    // on to the client.
                    ResultCode = appDac.Usp_Web_Set_Check_Update(model.u_idx, model.beacon_uuid, model.Major, model.Minor, model.check_ip, model.check_certkey, model.la, model.lo, model.gps_enable, model.exchange_yn, out shop_idx, out shop_name, out check_level, out deposit_coin, out get_mintcoin, out deposit_check_datetime, out use_hour, out exchange_coin, out exchange_datetime, out error);
                    resultDic.Add("error", error);
                    resultDic.Add("ResultCode", ResultCode);

                    if (ResultCode != (int)EnumMgr.ErrorCode.Success)
                    {
                        LogDac logDac = new LogDac();
                        logDac.Usp_Web_Log_insert(ResultCode, JsonConvert.SerializeObject(resultDic, Formatting.Indented), "ResultCode != 1", "web", "param", controllername + "/" + System.Reflection.MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), user_ip);

                        // A failed update returns only ResultCode and the error text; all coin and
                        // shop fields are left out of the response.
                        return Json(new { ResultCode = ResultCode, error = error }, JsonRequestBehavior.AllowGet);
                    }

                    // The success response has every output except `error`, which is used only on
                    // the failure path and in the log dictionary.
                    return Json(new { ResultCode = ResultCode, shop_idx = shop_idx, shop_name = shop_name, check_level = check_level, deposit_coin = deposit_coin, get_mintcoin = get_mintcoin, deposit_check_datetime = deposit_check_datetime, use_hour = use_hour, exchange_coin = exchange_coin, exchange_datetime = exchange_datetime }, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    resultDic.Add("ResultCode", (int)EnumMgr.ErrorCode.Err_param);

                    LogDac logDac = new LogDac();
                    logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_param, JsonConvert.SerializeObject(resultDic, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controllername + "/" + System.Reflection.MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), user_ip);

                    return Json(new { ResultCode = (int)EnumMgr.ErrorCode.Err_param }, JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception ex)
            {
                resultDic["ResultCode"] = (int)EnumMgr.ErrorCode.Err_Exception;

                LogDac logDac = new LogDac();
                logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_Exception, JsonConvert.SerializeObject(resultDic, Formatting.Indented), ex.Message, "web", "Exception", controllername + "/" + System.Reflection.MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), user_ip);
            }

            return Json(new { ResultCode = (int)EnumMgr.ErrorCode.Err_Exception }, JsonRequestBehavior.AllowGet);
        }
        #endregion

        #region 입실 체크 아웃
        /// <summary>
        /// Takes the same inputs as the update step and returns shop, level, coin and usage values
        /// plus log_hist_idx, which is a string. Unlike the update step, a failure returns no error
        /// text.
        /// </summary>
        public JsonResult Set_Check_Out(CheckOutModel model)
        {
            var user_ip = Request.UserHostAddress;

            var controllername = ControllerContext.RouteData.Values["controller"].ToString();

            Dictionary<string, object> resultDic = new Dictionary<string, object>();

            try
            {
                if (ModelState.IsValid)
                {
                    AppDac appDac = new AppDac();

                    int ResultCode = 0;
                    int shop_idx = 0;
                    string shop_name = string.Empty;
                    int check_level = 0;
                    int deposit_coin = 0;
                    int get_mintcoin = 0;
                    string deposit_check_datetime = string.Empty;
                    int use_hour = 0;
                    string log_hist_idx = string.Empty;

                    ResultCode = appDac.Usp_Web_Set_Check_Out(model.u_idx, model.beacon_uuid, model.Major, model.Minor, model.check_ip, model.check_certkey, model.la, model.lo, model.gps_enable, model.exchange_yn, out shop_idx, out shop_name, out check_level, out deposit_coin, out get_mintcoin, out deposit_check_datetime, out use_hour, out log_hist_idx);
                    // Only the code goes into the log dictionary, so the failure log row shows the
                    // code but none of the outputs.
                    resultDic.Add("ResultCode", ResultCode);

                    if (ResultCode != (int)EnumMgr.ErrorCode.Success)
                    {
                        LogDac logDac = new LogDac();
                        logDac.Usp_Web_Log_insert(ResultCode, JsonConvert.SerializeObject(resultDic, Formatting.Indented), "ResultCode != 1", "web", "param", controllername + "/" + System.Reflection.MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), user_ip);

                        return Json(new { ResultCode = ResultCode }, JsonRequestBehavior.AllowGet);
                    }

                    return Json(new { ResultCode = ResultCode, shop_idx = shop_idx, shop_name = shop_name, check_level = check_level, deposit_coin = deposit_coin, get_mintcoin = get_mintcoin, deposit_check_datetime = deposit_check_datetime, use_hour = use_hour, log_hist_idx = log_hist_idx }, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    resultDic.Add("ResultCode", (int)EnumMgr.ErrorCode.Err_param);

                    LogDac logDac = new LogDac();
                    logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_param, JsonConvert.SerializeObject(resultDic, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controllername + "/" + System.Reflection.MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), user_ip);

                    return Json(new { ResultCode = (int)EnumMgr.ErrorCode.Err_param }, JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception ex)
            {
                resultDic["ResultCode"] = (int)EnumMgr.ErrorCode.Err_Exception;

                LogDac logDac = new LogDac();
                logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_Exception, JsonConvert.SerializeObject(resultDic, Formatting.Indented), ex.Message, "web", "Exception", controllername + "/" + System.Reflection.MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), user_ip);
            }

            return Json(new { ResultCode = (int)EnumMgr.ErrorCode.Err_Exception }, JsonRequestBehavior.AllowGet);
        }
        #endregion

        #region 유저 설정
        /// <summary>
        /// Unlike the other actions, this one performs no ModelState check and does not capture the
        /// IP or controller name up front. The four flags default to empty strings and are passed
        /// unchanged.
        /// </summary>
        public JsonResult Usp_Web_Set_User_Config_Update(int u_idx, string isNotice = "", string isPush = "", string isAutoExchangeCoin = "", string isAutoCheckin = "")
        {
            int ResultCode = 0;
            string errorMsg = string.Empty;

            try
            {
                AppDac appDac = new AppDac();
                ResultCode = appDac.Usp_Web_Set_User_Config_Update(u_idx, isNotice, isPush, isAutoExchangeCoin, isAutoCheckin);
            }
            catch (Exception ex)
            {
                // On an exception the client receives Failure plus the exception message in
                // ErrorMsg, while the log row records Err_Exception.
                ResultCode = (int)EnumMgr.ErrorCode.Failure;
                errorMsg = ex.Message;

                LogDac logDac = new LogDac();
                // The controller name is written as a fixed "AppController/" prefix here instead
                // of being read from route data, and the second log field is empty.
                logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_Exception, "", ex.Message, "web", "Exception", "AppController/" + System.Reflection.MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), Request.UserHostAddress);
            }

            return Json(new { ResultCode = ResultCode, ErrorMsg = errorMsg }, JsonRequestBehavior.AllowGet);
        }
        #endregion
    }
}
