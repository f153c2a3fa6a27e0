/*
 * Makes a six-digit code and posts it with the phone number to the configured gateway, returning
 * both the code and the gateway's numeric answer.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using web.velveria.co.kr.Models;

namespace web.velveria.co.kr.Controllers
{
    // Sends SMS codes through the gateway at the SmsGatewayUrl setting (on this machine the stand-in stubs/sms_gateway.py).
    public class NihSms
    {
        public SMSViewModel SendCertificationCode(string phone)
        {
            var bytes = new byte[4];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(bytes);
            // A random 32-bit value is taken modulo 1,000,000 and padded by D6, so 42 becomes
            // "000042" and the code always has six digits.
            var sms = new SMSViewModel { CertCode = (BitConverter.ToUInt32(bytes, 0) % 1000000).ToString("D6") };
            try
            {
                using (var client = new WebClient())
                {
                    var message = new NameValueCollection { { "phone", phone }, { "msg", "[인증번호] " + sms.CertCode } };
                    var answer = client.UploadValues(ConfigurationManager.AppSettings["SmsGatewayUrl"], message);
                    // The gateway's body must be a bare integer. A non-number, a missing URL or a
                    // network error lands in the catch and gives -1, while CertCode stays set.
                    sms.ResultCode = int.Parse(Encoding.UTF8.GetString(answer).Trim());
                }
            }
            catch (Exception)
            {
                sms.ResultCode = -1;
            }
            return sms;
        }
    }
}
