namespace web.velveria.co.kr.Models
{
    // ResultCode: the gateway's answer (1 sent, 10000 no balance, 10001 refused number, -1 not reached); CertCode: the code sent.
    public class SMSViewModel
    {
        public int ResultCode { get; set; }
        public string CertCode { get; set; }
    }
}
