/*
 * Serves a user's history lists and history deletions as JSON text from MVC actions. Each list
 * action passes u_idx and a page number to a HistoryDac query. That query returns a DataTable and
 * reports the total page count through an out parameter; the donation list also reports a coin
 * sum. Each delete action passes u_idx and a history_idx string to a HistoryDac call and returns
 * the integer code it gets back. Every action builds one dictionary keyed by ResultCode, wraps it
 * in a list and returns it as indented JSON. Invalid model state, caught exceptions and
 * non-success delete codes are written through LogDac.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using Velveria.Framework.DataValue.Log;
using Newtonsoft.Json;
using Velveria.Framework.DataValue.History;
using Belnenix.Models;


namespace Belnenix.Controllers
{
    /// <summary>
    /// The class has no fields, so no state is shared between actions; each call creates its own
    /// HistoryDac and LogDac instances.
    /// </summary>
    public class HistoryController : Controller
    {
        /// <summary>
        /// 히스토리
        /// </summary>

        [System.Web.Mvc.HttpGet]
        public System.Web.Mvc.ContentResult Get_History_min_List(int u_idx, int page = 1)
        {
            // Client address as the request reports it, stored with every log entry this action
            // writes.
            string uip = Request.UserHostAddress;
            // Route value of the controller, joined with the method name to tag log entries, for
            // example History/Get_History_min_List.
            string controller_name = ControllerContext.RouteData.Values["controller"].ToString();


            // The response body is a JSON array that wraps the single result dictionary, so
            // callers read element 0 of the array.
            List<object> listResult = new List<object>();
            Dictionary<string, object> dicResult = new Dictionary<string, object>();

            string strResult = string.Empty;
            try
            {
                // False when model binding recorded errors for u_idx or page; page takes the value
                // 1 when the request omits it.
                if (ModelState.IsValid)
                {

                    int totalpage;

                    HistoryDac dac = new HistoryDac();
                    // The page of rows comes back as the DataTable, and the total page count is
                    // written to totalpage through the out parameter before the result keys are
                    // filled.
                    DataTable dt = dac.Usp_Web_Get_History_min_List(u_idx, page,out totalpage);

                    dicResult.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.Success);
                    // Json.NET writes a DataTable as an array of row objects keyed by column name,
                    // so the rows appear inline under ResultData.
                    dicResult.Add("ResultData", dt);
                    dicResult.Add("totalpage", totalpage);
                }
                else
                {
                    dicResult.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.InvalidParameters);
                    // The log entry gets the InvalidParameters code, the serialized result, the
                    // serialized ModelState entries, the source web, the category param, the
                    // action tag, the raw form and query strings, and the client address.
                    new LogDac().Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.InvalidParameters, JsonConvert.SerializeObject(dicResult, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controller_name + "/" + MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), uip);
                }
            }
            catch (Exception e)
            {
                // Indexer assignment replaces a Success code added before the exception, so the
                // response reports Exception and never a half-filled success.
                dicResult["ResultCode"] = Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception;
                // The exception message, not the stack trace, is logged with the category
                // Exception next to the same request data.
                new LogDac().Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception, JsonConvert.SerializeObject(dicResult, Formatting.Indented), e.Message, "web", "Exception", controller_name + "/" + MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), uip);
            }

            // Each path that leaves the try or catch normally ends here, so the one dictionary is
            // wrapped, serialized and returned exactly once.
            listResult.Add(dicResult);
            strResult = JsonConvert.SerializeObject(listResult, Formatting.Indented);
            // The JSON string is returned as raw content; no content type is set in this action.
            return Content(strResult);
        }

        /// <summary>
        /// 히스토리
        /// </summary>

        [System.Web.Mvc.HttpGet]
        public System.Web.Mvc.ContentResult Get_History_Coin_List(int u_idx, int page = 1)
        {
            string uip = Request.UserHostAddress;
            // Same controller tag as in the other actions, used only for the log entries below.
            string controller_name = ControllerContext.RouteData.Values["controller"].ToString();


            List<object> listResult = new List<object>();
            Dictionary<string, object> dicResult = new Dictionary<string, object>();

            string strResult = string.Empty;
            try
            {
                // Same binding check as the minute list; u_idx and page are the only inputs.
                if (ModelState.IsValid)
                {

                    int totalpage;

                    HistoryDac dac = new HistoryDac();
                    // Coin history query with the same paging contract: rows in the DataTable,
                    // page count through totalpage.
                    DataTable dt = dac.Usp_Web_Get_History_Coin_List(u_idx, page, out totalpage);

                    dicResult.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.Success);
                    dicResult.Add("ResultData", dt);
                    // totalpage is written with a lowercase key, matching the other list actions.
                    dicResult.Add("totalpage", totalpage);
                }
                else
                {
                    dicResult.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.InvalidParameters);
                    // Invalid input is logged together with the full form and query strings of the
                    // request.
                    new LogDac().Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.InvalidParameters, JsonConvert.SerializeObject(dicResult, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controller_name + "/" + MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), uip);
                }
            }
            catch (Exception e)
            {
                // The Exception result code is recorded before the exception message is logged.
                dicResult.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception);
                new LogDac().Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception, JsonConvert.SerializeObject(dicResult, Formatting.Indented), e.Message, "web", "Exception", controller_name + "/" + MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), uip);
            }

            // Wraps and serializes the result the same way as the other actions.
            listResult.Add(dicResult);
            strResult = JsonConvert.SerializeObject(listResult, Formatting.Indented);
            return Content(strResult);
        }

        /// <summary>
        /// 히스토리
        /// </summary>

        [System.Web.Mvc.HttpGet]
        public System.Web.Mvc.ContentResult Get_History_Coupon_List(int u_idx, int page = 1)
        {
            string uip = Request.UserHostAddress;
            // Controller name taken from route data for the log tag.
            string controller_name = ControllerContext.RouteData.Values["controller"].ToString();


            List<object> listResult = new List<object>();
            Dictionary<string, object> dicResult = new Dictionary<string, object>();

            string strResult = string.Empty;
            try
            {
                // page defaults to 1 when absent; any binding error on either parameter leads to
                // the else branch.
                if (ModelState.IsValid)
                {

                    int totalpage;

                    HistoryDac dac = new HistoryDac();
                    // Coupon history query; the DataTable holds the requested page and totalpage
                    // holds the page count.
                    DataTable dt = dac.Usp_Web_Get_History_Coupon_List(u_idx, page, out totalpage);

                    dicResult.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.Success);
                    dicResult.Add("ResultData", dt);
                    // Total page count lets the caller bound its paging, for example page 3 of
                    // totalpage 5.
                    dicResult.Add("totalpage", totalpage);
                }
                else
                {
                    dicResult.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.InvalidParameters);
                    // Same invalid-parameter log entry as the other lists, tagged with this
                    // method's name.
                    new LogDac().Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.InvalidParameters, JsonConvert.SerializeObject(dicResult, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controller_name + "/" + MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), uip);
                }
            }
            catch (Exception e)
            {
                // Exception code for this action before its log entry is written.
                dicResult.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception);
                new LogDac().Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception, JsonConvert.SerializeObject(dicResult, Formatting.Indented), e.Message, "web", "Exception", controller_name + "/" + MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), uip);
            }

            // One-element array result, returned as text.
            listResult.Add(dicResult);
            strResult = JsonConvert.SerializeObject(listResult, Formatting.Indented);
            return Content(strResult);
        }

        /// <summary>
        /// 히스토리
        /// </summary>

        [System.Web.Mvc.HttpGet]
        public System.Web.Mvc.ContentResult Get_History_Donation_List(int u_idx, int page = 1)
        {
            string uip = Request.UserHostAddress;
            // Controller name taken from route data for the log tag.
            string controller_name = ControllerContext.RouteData.Values["controller"].ToString();


            List<object> listResult = new List<object>();
            Dictionary<string, object> dicResult = new Dictionary<string, object>();

            string strResult = string.Empty;
            try
            {
                if (ModelState.IsValid)
                {

                    int totalpage;
                    // Second out value, filled by the donation query together with totalpage.
                    int sumcoin;

                    HistoryDac dac = new HistoryDac();
                    // The donation query reports two values besides the rows: the page count in
                    // totalpage and a coin total in sumcoin.
                    DataTable dt = dac.Usp_Web_Get_History_Donation_List(u_idx, page, out totalpage,out sumcoin);

                    dicResult.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.Success);
                    dicResult.Add("ResultData", dt);
                    dicResult.Add("totalpage", totalpage);
                    // The coin total is sent under the key SumCoin, in different casing from
                    // totalpage, so clients must match both spellings exactly.
                    dicResult.Add("SumCoin", sumcoin);
                }
                else
                {
                    dicResult.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.InvalidParameters);
                    // Invalid binding is logged with the ModelState entries and the raw request
                    // strings.
                    new LogDac().Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.InvalidParameters, JsonConvert.SerializeObject(dicResult, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controller_name + "/" + MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), uip);
                }
            }
            catch (Exception e)
            {
                // Exception code for the donation list before logging.
                dicResult.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception);
                new LogDac().Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception, JsonConvert.SerializeObject(dicResult, Formatting.Indented), e.Message, "web", "Exception", controller_name + "/" + MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), uip);
            }

            // Serializes the dictionary with rows, page count and coin total when the query
            // succeeded.
            listResult.Add(dicResult);
            strResult = JsonConvert.SerializeObject(listResult, Formatting.Indented);
            return Content(strResult);
        }


        /// <summary>
        /// 쿠폰 히스토리삭제
        /// </summary>

        [System.Web.Mvc.HttpPost]
        public System.Web.Mvc.ContentResult Set_History_Coupon_Delete(int u_idx, string history_idx)
        {
            string uip = Request.UserHostAddress;
            // Controller name for the log tag of this POST action.
            string controller_name = ControllerContext.RouteData.Values["controller"].ToString();


            List<object> listResult = new List<object>();
            Dictionary<string, object> dicResult = new Dictionary<string, object>();

            string strResult = string.Empty;
            try
            {
                // u_idx must bind as an integer; history_idx binds as a string, and this action
                // does not parse or check its format.
                if (ModelState.IsValid)
                {
                    HistoryDac dac = new HistoryDac();

                    // The delete returns an integer status instead of throwing on a refused
                    // deletion, so ret carries the outcome.
                    int ret = dac.Usp_Web_Set_History_Coupon_Delete(u_idx, history_idx);

                    // The raw integer from the DAC is sent as ResultCode, so clients see the exact
                    // code it returned.
                    dicResult.Add("ResultCode", ret);

                    // Any code other than Success is a failure. The response is serialized first,
                    // a Failure entry with the note ResultCode != 1 is logged, and the method
                    // returns early so the final block does not add the dictionary to the list a
                    // second time.
                    if (ret != (int)Velveria.Framework.Manager.EnumMgr.ErrorCode.Success)
                    {
                        listResult.Add(dicResult);
                        strResult = JsonConvert.SerializeObject(listResult, Formatting.Indented);
                        new LogDac().Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.Failure, JsonConvert.SerializeObject(dicResult, Formatting.Indented), "ResultCode != 1", "web", "param", controller_name + "/" + MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), uip);

                        return Content(strResult);
                    }

                }
                else
                {
                    // A binding failure means no deletion is attempted.
                    dicResult.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.InvalidParameters);
                    new LogDac().Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.InvalidParameters, JsonConvert.SerializeObject(dicResult, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controller_name + "/" + MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), uip);
                }
            }
            catch (Exception e)
            {
                // The indexer overwrites a DAC code that was already stored, so an exception after
                // the delete call still reports Exception.
                dicResult["ResultCode"] = Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception;
                new LogDac().Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception, JsonConvert.SerializeObject(dicResult, Formatting.Indented), e.Message, "web", "Exception", controller_name + "/" + MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), uip);
            }

            // On success the dictionary holds only ResultCode.
            listResult.Add(dicResult);
            strResult = JsonConvert.SerializeObject(listResult, Formatting.Indented);
            return Content(strResult);
        }

        /// <summary>
        /// 타임 히스토리 삭제
        /// </summary>

        [System.Web.Mvc.HttpPost]
        public System.Web.Mvc.ContentResult Set_History_Min_Delete(int u_idx, string history_idx)
        {
            string uip = Request.UserHostAddress;
            // Controller name for the log tag.
            string controller_name = ControllerContext.RouteData.Values["controller"].ToString();


            List<object> listResult = new List<object>();
            Dictionary<string, object> dicResult = new Dictionary<string, object>();

            string strResult = string.Empty;
            try
            {
                if (ModelState.IsValid)
                {
                    HistoryDac dac = new HistoryDac();

                    // Minute history delete; ret follows the same integer status contract as the
                    // coupon delete.
                    int ret = dac.Usp_Web_Set_History_Min_Delete(u_idx, history_idx);

                    dicResult.Add("ResultCode", ret);

                    // A non-success code is logged as Failure and returned early, with the array
                    // serialized before the log call.
                    if (ret != (int)Velveria.Framework.Manager.EnumMgr.ErrorCode.Success)
                    {
                        listResult.Add(dicResult);
                        strResult = JsonConvert.SerializeObject(listResult, Formatting.Indented);
                        new LogDac().Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.Failure, JsonConvert.SerializeObject(dicResult, Formatting.Indented), "ResultCode != 1", "web", "param", controller_name + "/" + MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), uip);

                        return Content(strResult);
                    }

                }
                else
                {
                    // Invalid parameters skip the delete entirely.
                    dicResult.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.InvalidParameters);
                    new LogDac().Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.InvalidParameters, JsonConvert.SerializeObject(dicResult, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controller_name + "/" + MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), uip);
                }
            }
            catch (Exception e)
            {
                // Exception code recorded before the exception message is logged.
                dicResult.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception);
                new LogDac().Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception, JsonConvert.SerializeObject(dicResult, Formatting.Indented), e.Message, "web", "Exception", controller_name + "/" + MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), uip);
            }

            // The success path ends here with ResultCode equal to the DAC's code.
            listResult.Add(dicResult);
            strResult = JsonConvert.SerializeObject(listResult, Formatting.Indented);
            return Content(strResult);
        }

        /// <summary>
        /// 코인 히스토리 삭제
        /// </summary>

        [System.Web.Mvc.HttpPost]
        public System.Web.Mvc.ContentResult Set_History_Coin_Delete(int u_idx, string history_idx)
        {
            string uip = Request.UserHostAddress;
            // Controller name for the log tag.
            string controller_name = ControllerContext.RouteData.Values["controller"].ToString();


            List<object> listResult = new List<object>();
            Dictionary<string, object> dicResult = new Dictionary<string, object>();

            string strResult = string.Empty;
            try
            {
                if (ModelState.IsValid)
                {
                    HistoryDac dac = new HistoryDac();

                    // Coin history delete, called with the bound user index and the unparsed
                    // history_idx string.
                    int ret = dac.Usp_Web_Set_History_Coin_Delete(u_idx, history_idx);

                    dicResult.Add("ResultCode", ret);

                    // Same early-return failure path as the other deletes, tagged with this
                    // method's name.
                    if (ret != (int)Velveria.Framework.Manager.EnumMgr.ErrorCode.Success)
                    {
                        listResult.Add(dicResult);
                        strResult = JsonConvert.SerializeObject(listResult, Formatting.Indented);
                        new LogDac().Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.Failure, JsonConvert.SerializeObject(dicResult, Formatting.Indented), "ResultCode != 1", "web", "param", controller_name + "/" + MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), uip);

                        return Content(strResult);
                    }

                }
                else
                {
                    // Invalid parameters skip the delete entirely.
                    dicResult.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.InvalidParameters);
                    new LogDac().Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.InvalidParameters, JsonConvert.SerializeObject(dicResult, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controller_name + "/" + MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), uip);
                }
            }
            catch (Exception e)
            {
                // Exception code recorded before the exception message is logged.
                dicResult.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception);
                new LogDac().Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception, JsonConvert.SerializeObject(dicResult, Formatting.Indented), e.Message, "web", "Exception", controller_name + "/" + MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), uip);
            }

            // Success path: serializes the dictionary that holds only the DAC's code.
            listResult.Add(dicResult);
            strResult = JsonConvert.SerializeObject(listResult, Formatting.Indented);
            return Content(strResult);
        }
    }
}
