/*
 * Handles account changes for a user as POST actions: password change, profile update, account
 * leave and the coin auto-exchange setting. Each action binds one model, checks ModelState, calls
 * one UserDac or AppSettingDac method, and returns that method's integer code as ResultCode inside
 * a one-element JSON array. Invalid models and caught exceptions are written through LogDac. The
 * password and leave actions log only the validation messages and blank form and query strings.
 * The other two actions log whole ModelState entries and the raw request.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using Velveria.Framework.DataValue.User;
using Velveria.Framework.DataValue.Log;
using Newtonsoft.Json;
using System.Web.UI;

using Belnenix.Models;
using Velveria.Framework.DataValue.AppSetting;

namespace Belnenix.Controllers
{
    /// <summary>
    /// The controller has no fields; each action builds its own data access and log objects.
    /// </summary>
    public class MyWalletController : Controller
    {
        //회원정보수정

        [System.Web.Mvc.HttpPost]
        public System.Web.Mvc.ContentResult Set_Userinfo_Password_update(MyWalletUserPasswordUpdate model)
        {
            string uip = Request.UserHostAddress;
            string controller_name = ControllerContext.RouteData.Values["controller"].ToString();


            List<object> listResult = new List<object>();
            Dictionary<string, object> dicResult = new Dictionary<string, object>();

            string strResult = string.Empty;
            try
            {
                if (ModelState.IsValid)
                {

                    // The two new passwords are compared with C# string equality, which is ordinal
                    // and case-sensitive, and two nulls count as equal. A mismatch returns
                    // InvalidParameters with no database call and no log entry.
                    if (model.newPwd != model.newPwd2)
                    {
                        dicResult.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.InvalidParameters);

                        // Early return for a mismatch, wrapped in the same one-element array shape
                        // as the final block.
                        listResult.Add(dicResult);
                        strResult = JsonConvert.SerializeObject(listResult, Formatting.Indented);
                        return Content(strResult);
                    }



                    UserDac dac = new UserDac();

                    // The current password and the new one go to the DAC together. Its code is
                    // returned as is and not compared with Success here, so a rejected change
                    // reaches the client without a log entry.
                    int ret = dac.Usp_Web_Set_Userinfo_Password_update(model.u_idx, model.pwd, model.newPwd);

                    dicResult.Add("ResultCode", ret);
                }
                else
                {
                    dicResult.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.InvalidParameters);
                    // Only the error messages from ModelState are serialized, and the form and
                    // query slots are empty strings, so the submitted password fields are not
                    // written to the log.
                    new LogDac().Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.InvalidParameters, JsonConvert.SerializeObject(dicResult, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values.SelectMany(v => v.Errors).Select(err => err.ErrorMessage), Formatting.Indented), "web", "param", controller_name + "/" + MethodInfo.GetCurrentMethod().Name, string.Empty, string.Empty, uip);
                }
            }
            catch (Exception e)
            {
                // Exception code recorded before the exception message is logged, again without
                // request data.
                dicResult.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception);
                new LogDac().Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception, JsonConvert.SerializeObject(dicResult, Formatting.Indented), e.Message, "web", "Exception", controller_name + "/" + MethodInfo.GetCurrentMethod().Name, string.Empty, string.Empty, uip);
            }

            // Wraps and returns the DAC's code or the invalid-parameter code.
            listResult.Add(dicResult);
            strResult = JsonConvert.SerializeObject(listResult, Formatting.Indented);
            return Content(strResult);
        }

        //회원정보수정
        [System.Web.Mvc.HttpPost]
        public System.Web.Mvc.ContentResult Set_Userinfo_update(MyWalletUserinfoUpdate model)
        {
            string uip = Request.UserHostAddress;
            string controller_name = ControllerContext.RouteData.Values["controller"].ToString();


            List<object> listResult = new List<object>();
            Dictionary<string, object> dicResult = new Dictionary<string, object>();

            string strResult = string.Empty;
            try
            {
                if (ModelState.IsValid)
                {
                    UserDac dac = new UserDac();

                    // Profile fields are passed exactly as bound; beyond model validation this
                    // action adds no range checks on the birth date parts or the address.
                    int ret = dac.Usp_Web_Set_Userinfo_update(model.u_idx, model.sex, model.birth_Year, model.birth_Month, model.Birth_Day,model.addr);

                    
                    // The DAC's code is returned unchecked, and a non-success value is not logged.
                    dicResult.Add("ResultCode", ret);
                }
                else
                {
                    dicResult.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.InvalidParameters);
                    // Unlike the password action, this log entry includes whole ModelState entries
                    // and the raw form and query strings.
                    new LogDac().Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.InvalidParameters, JsonConvert.SerializeObject(dicResult, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controller_name + "/" + MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), uip);
                }
            }
            catch (Exception e)
            {
                dicResult.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception);
                // Exception log for the profile update, with the raw request data included.
                new LogDac().Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception, JsonConvert.SerializeObject(dicResult, Formatting.Indented), e.Message, "web", "Exception", controller_name + "/" + MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), uip);
            }

            listResult.Add(dicResult);
            strResult = JsonConvert.SerializeObject(listResult, Formatting.Indented);
            return Content(strResult);
        }

        //회원탈퇴
        [System.Web.Mvc.HttpPost]
        public System.Web.Mvc.ContentResult Set_User_Leave(MyWalletUserLeave model)
        {
            string uip = Request.UserHostAddress;
            string controller_name = ControllerContext.RouteData.Values["controller"].ToString();


            List<object> listResult = new List<object>();
            Dictionary<string, object> dicResult = new Dictionary<string, object>();

            string strResult = string.Empty;
            try
            {
                if (ModelState.IsValid)
                {
                    UserDac dac = new UserDac();

                    string deletedate;
                    // The leave call checks the password and reports a delete date through the out
                    // string.
                    int ret = dac.Usp_Web_Set_User_Leave(model.u_idx, model.pwd,out deletedate);
                    

                    dicResult.Add("ResultCode", ret);
                    // deleteDate is added whatever ret is, so a failed leave still returns the
                    // value the DAC wrote.
                    dicResult.Add("deleteDate", deletedate);

                    // A non-success code is serialized, logged as Failure with blank request
                    // strings, and returned early so the final block does not add the dictionary
                    // twice.
                    if (ret != (int)Velveria.Framework.Manager.EnumMgr.ErrorCode.Success)
                    {
                        listResult.Add(dicResult);
                        strResult = JsonConvert.SerializeObject(listResult, Formatting.Indented);
                        new LogDac().Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.Failure, JsonConvert.SerializeObject(dicResult, Formatting.Indented), "ResultCode != 1", "web", "param", controller_name + "/" + MethodInfo.GetCurrentMethod().Name, string.Empty, string.Empty, uip);

                        return Content(strResult);
                    }
                }
                else
                {
                    dicResult.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.InvalidParameters);
                    // Validation messages only and blank form and query, so the submitted password
                    // is not logged.
                    new LogDac().Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.InvalidParameters, JsonConvert.SerializeObject(dicResult, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values.SelectMany(v => v.Errors).Select(err => err.ErrorMessage), Formatting.Indented), "web", "param", controller_name + "/" + MethodInfo.GetCurrentMethod().Name, string.Empty, string.Empty, uip);
                }
            }
            catch (Exception e)
            {
                // The indexer replaces an existing ResultCode; a deleteDate already added stays in
                // the response.
                dicResult["ResultCode"] = Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception;
                new LogDac().Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception, JsonConvert.SerializeObject(dicResult, Formatting.Indented), e.Message, "web", "Exception", controller_name + "/" + MethodInfo.GetCurrentMethod().Name, string.Empty, string.Empty, uip);
            }

            // Success path: the array holds ResultCode and deleteDate.
            listResult.Add(dicResult);
            strResult = JsonConvert.SerializeObject(listResult, Formatting.Indented);
            return Content(strResult);
        }



        //코인 자동교환 설정 수정

        [System.Web.Mvc.HttpPost]
        public System.Web.Mvc.ContentResult Set_CoinAutoExchange_Update(CoinAutoExchangeUpdate model)
        {
            string uip = Request.UserHostAddress;
            string controller_name = ControllerContext.RouteData.Values["controller"].ToString();


            List<object> listResult = new List<object>();
            Dictionary<string, object> dicResult = new Dictionary<string, object>();

            string strResult = string.Empty;
            try
            {
                if (ModelState.IsValid)
                {

                    AppSettingDac dac = new AppSettingDac();

                    // The setting is stored per user through AppSettingDac, using the model's
                    // coin_auto_exchange value as bound.
                    int ret = dac.Usp_Web_Set_CoinAutoExchange_Update(model.u_idx, model.coin_auto_exchange);


                    // The DAC's code is returned unchecked, and no log entry is written for a
                    // non-success value.
                    dicResult.Add("ResultCode", ret);
                }
                else
                {
                    dicResult.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.InvalidParameters);
                    // The invalid-model log for this action includes whole ModelState entries and
                    // the raw request strings.
                    new LogDac().Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.InvalidParameters, JsonConvert.SerializeObject(dicResult, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controller_name + "/" + MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), uip);
                }
            }
            catch (Exception e)
            {
                dicResult.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception);
                // Exception log for the setting update, with the raw request data included.
                new LogDac().Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception, JsonConvert.SerializeObject(dicResult, Formatting.Indented), e.Message, "web", "Exception", controller_name + "/" + MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), uip);
            }

            // Wraps the single result dictionary in the same one-element array used by every
            // action here.
            listResult.Add(dicResult);
            strResult = JsonConvert.SerializeObject(listResult, Formatting.Indented);
            return Content(strResult);
        }
    }
}
