/*
 * Serves donation endpoints: a paged list, a single item's detail, a paged history for one item,
 * and spending coins on an item. Each action builds a Dictionary with ResultCode (plus ResultData
 * and a page count when reading), wraps it in a one-element list and serializes that with Json.NET
 * into a ContentResult. The client therefore always receives a JSON array holding one object.
 * Invalid ModelState, non-success codes and exceptions are logged through LogDac with the
 * serialized dictionary, form, query string and IP. Each action creates its own DonationDac, and
 * no state is shared between actions.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using Newtonsoft.Json;
using Velveria.Framework.DataValue.Donation;
using Velveria.Framework.DataValue.Log;
using Velveria.Framework.Manager;

namespace Belnenix.Controllers
{
    public class DonationController : Controller
    {
        #region 기부하기 리스트
        /// <summary>
        /// Returns page `page` (1 when omitted) of the list, with the total page count from the
        /// data-access out value. This is the only action here that serializes without indentation.
        /// </summary>
        public ContentResult Get_Donation_list(int page = 1)
        {
            var user_ip = Request.UserHostAddress;

            var controllername = ControllerContext.RouteData.Values["controller"].ToString();

            // The outer list exists only so the response is a JSON array. It always gets exactly
            // one element, added just before serialization.
            List<object> resultObject = new List<object>();
            Dictionary<string, object> resultDic = new Dictionary<string, object>();

            int totalpage = 0;

            try
            {
                if (ModelState.IsValid)
                {
                    DonationDac donationDac = new DonationDac();
                    // The result object goes into ResultData unchanged, so its JSON shape is
                    // whatever Json.NET produces for the returned type.
                    var dt = donationDac.Usp_Web_Get_Donation_list(page, out totalpage);

                    resultDic.Add("totalpage", totalpage);
                    resultDic.Add("ResultCode", (int)EnumMgr.ErrorCode.Success);
                    resultDic.Add("ResultData", dt);
                }
                else
                {
                    // On invalid input the response holds only ResultCode; totalpage and
                    // ResultData are left out.
                    resultDic.Add("ResultCode", (int)EnumMgr.ErrorCode.Err_param);

                    LogDac logDac = new LogDac();
                    logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_param, JsonConvert.SerializeObject(resultDic, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controllername + "/" + System.Reflection.MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), user_ip);
                }
            }
            catch (Exception ex)
            {
                // The catch uses Add, unlike Set_Donation_Use, which assigns through the indexer.
                resultDic.Add("ResultCode", (int)EnumMgr.ErrorCode.Err_Exception);

                LogDac logDac = new LogDac();
                logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_Exception, JsonConvert.SerializeObject(resultDic, Formatting.Indented), ex.Message, "web", "Exception", controllername + "/" + System.Reflection.MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), user_ip);
            }

            // Every path (success, invalid input, exception) reaches this point, so one
            // serialization covers all three.
            resultObject.Add(resultDic);

            return Content(JsonConvert.SerializeObject(resultObject));
        }
        #endregion
        #region 기부하기 디테일
        /// <summary>
        /// Returns one item by d_idx in ResultData. The index is not range-checked here, so zero or
        /// an unknown index goes straight to the data-access call.
        /// </summary>
        public ContentResult Get_Donation_detail(int d_idx)
        {
            var user_ip = Request.UserHostAddress;

            var controllername = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> resultObject = new List<object>();
            Dictionary<string, object> resultDic = new Dictionary<string, object>();

            string jsonString = string.Empty;

            try
            {
                if (ModelState.IsValid)
                {
                    DonationDac donationDac = new DonationDac();
                    var dt = donationDac.Usp_Web_Get_Donation_detail(d_idx);

                    resultDic.Add("ResultCode", (int)EnumMgr.ErrorCode.Success);
                    resultDic.Add("ResultData", dt);
                }
                else
                {
                    resultDic.Add("ResultCode", (int)EnumMgr.ErrorCode.Err_param);

                    LogDac logDac = new LogDac();
                    logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_param, JsonConvert.SerializeObject(resultDic, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controllername + "/" + System.Reflection.MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), user_ip);
                }
            }
            catch (Exception ex)
            {
                resultDic.Add("ResultCode", (int)EnumMgr.ErrorCode.Err_Exception);

                LogDac logDac = new LogDac();
                logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_Exception, JsonConvert.SerializeObject(resultDic, Formatting.Indented), ex.Message, "web", "Exception", controllername + "/" + System.Reflection.MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), user_ip);
            }

            resultObject.Add(resultDic);
            jsonString = JsonConvert.SerializeObject(resultObject, Formatting.Indented);

            return Content(jsonString);
        }
        #endregion
        #region 기부하기 내역 리스트
        /// <summary>
        /// Returns page `page` of the history for item d_idx. The page-count key is "totalPage"
        /// here but "totalpage" in the list action, so clients must read each with its own casing.
        /// </summary>
        public ActionResult Get_Donation_History(int d_idx, int page = 1)
        {
            var user_ip = Request.UserHostAddress;

            var controllername = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> resultObject = new List<object>();
            Dictionary<string, object> resultDic = new Dictionary<string, object>();

            string jsonString = string.Empty;

            try
            {
                if (ModelState.IsValid)
                {
                    int totalPage = 0;

                    DonationDac donationDac = new DonationDac();
                    var dt = donationDac.Usp_Web_Get_Donation_History(d_idx, page, out totalPage);

                    resultDic.Add("totalPage", totalPage);
                    resultDic.Add("ResultCode", (int)EnumMgr.ErrorCode.Success);
                    resultDic.Add("ResultData", dt);
                }
                else
                {
                    resultDic.Add("ResultCode", (int)EnumMgr.ErrorCode.Err_param);

                    LogDac logDac = new LogDac();
                    logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_param, JsonConvert.SerializeObject(resultDic, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controllername + "/" + System.Reflection.MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), user_ip);
                }
            }
            catch (Exception ex)
            {
                resultDic.Add("ResultCode", (int)EnumMgr.ErrorCode.Err_Exception);

                LogDac logDac = new LogDac();
                logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_Exception, JsonConvert.SerializeObject(resultDic, Formatting.Indented), ex.Message, "web", "Exception", controllername + "/" + System.Reflection.MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), user_ip);
            }

            resultObject.Add(resultDic);
            jsonString = JsonConvert.SerializeObject(resultObject, Formatting.Indented);

            return Content(jsonString);
        }
        #endregion
        #region 기부하기
        /// <summary>
        /// Spends `coin` from user u_idx on item d_idx. The response contains only ResultCode on
        /// every path: the data-access code, Err_param or Err_Exception.
        /// </summary>
        public ActionResult Set_Donation_Use(int u_idx, int d_idx, int coin)
        {
            var user_ip = Request.UserHostAddress;

            var controllername = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> resultObject = new List<object>();
            Dictionary<string, object> resultDic = new Dictionary<string, object>();

            string jsonString = string.Empty;

            try
            {
                if (ModelState.IsValid)
                {
                    DonationDac donationDac = new DonationDac();
                    int ResultCode = donationDac.Usp_Web_Set_Donation_Use(u_idx, d_idx, coin);

                    resultDic.Add("ResultCode", ResultCode);

                    // A non-success code returns early with its own serialization, producing the
                    // same one-element array as the normal path.
                    if (ResultCode != (int)EnumMgr.ErrorCode.Success)
                    {
                        resultObject.Add(resultDic);
                        jsonString = JsonConvert.SerializeObject(resultObject, Formatting.Indented);

                        LogDac logDac = new LogDac();
                        // The first log argument is fixed to Err_Db_Result. The actual code from
                        // the data-access layer appears only inside the serialized dictionary in
                        // the second argument.
                        logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_Db_Result, JsonConvert.SerializeObject(resultDic, Formatting.Indented), "ResultCode != 1", "web", "param", controllername + "/" + System.Reflection.MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), user_ip);

                        return Content(jsonString);
                    }
                }
                else
                {
                    resultDic.Add("ResultCode", (int)EnumMgr.ErrorCode.Err_param);

                    LogDac logDac = new LogDac();
                    logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_param, JsonConvert.SerializeObject(resultDic, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controllername + "/" + System.Reflection.MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), user_ip);
                }
            }
            catch (Exception ex)
            {
                // The indexer overwrites any existing "ResultCode", so this also works if the
                // exception came after the data-access code was added (for example from the log
                // write).
                resultDic["ResultCode"] = (int)EnumMgr.ErrorCode.Err_Exception;

                LogDac logDac = new LogDac();
                logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_Exception, JsonConvert.SerializeObject(resultDic, Formatting.Indented), ex.Message, "web", "Exception", controllername + "/" + System.Reflection.MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), user_ip);
            }

            // A successful spend falls through to here with just the data-access ResultCode in the
            // dictionary.
            resultObject.Add(resultDic);
            jsonString = JsonConvert.SerializeObject(resultObject, Formatting.Indented);

            return Content(jsonString);
        }
        #endregion
    }
}
