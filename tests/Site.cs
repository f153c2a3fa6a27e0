using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace Belnenix.Tests
{
    // The running site as the app sees it, and what the stand-ins and the database hold.
    public static class Site
    {
        static readonly HttpClient Http = new HttpClient { BaseAddress = new Uri(Environment.GetEnvironmentVariable("BELNENIX_URL") ?? "http://127.0.0.1:8080/") };
        static readonly string Run = FindRunFolder();
        const string Db = "Server=127.0.0.1;Database=belnenix;User ID=belnenix;Password=belnenix";

        // The JSON answer; the Newtonsoft actions answer a list of one object, which is returned.
        public static JsonNode Get(string pathAndQuery)
        {
            return Answer(Http.GetAsync(pathAndQuery).Result);
        }

        public static JsonNode Post(string path, object form)
        {
            var fields = form.GetType().GetProperties().Select(p => new KeyValuePair<string, string>(p.Name, Convert.ToString(p.GetValue(form))));
            return Answer(Http.PostAsync(path, new FormUrlEncodedContent(fields)).Result);
        }

        static JsonNode Answer(HttpResponseMessage response)
        {
            Assert.True(response.IsSuccessStatusCode, response.StatusCode.ToString());
            var json = JsonNode.Parse(response.Content.ReadAsStringAsync().Result);
            return json is JsonArray list ? list[0] : json;
        }

        public static int Code(JsonNode answer)
        {
            return (int)answer["ResultCode"];
        }

        public static string NewPhone()
        {
            return "010" + Random.Shared.Next(10000000, 99999999);
        }

        // The code in the last SMS that the gateway stand-in took for the phone.
        public static string SmsCode(string phone)
        {
            var last = File.ReadLines(Path.Combine(Run, "sms_outbox.jsonl")).Select(l => JsonNode.Parse(l)).Last(m => (string)m["phone"] == phone);
            return Regex.Match((string)last["msg"], @"\b\d{6}\b").Value;
        }

        // The bodies of the mails in the mail stand-in's Maildir sent to the address.
        public static string[] Mails(string address)
        {
            return Directory.GetFiles(Path.Combine(Run, "maildir", "new")).Select(File.ReadAllText).Where(m => m.Contains("X-RcptTo: " + address))
                .Select(m => m.Split("\n\n", 2)).Select(m => m[0].Contains("base64") ? Encoding.UTF8.GetString(Convert.FromBase64String(m[1])) : m[1]).ToArray();
        }

        // Sends a code of auth_type by the send_sms action, checks it, and returns auth_idx and the code.
        public static (int auth_idx, string auth_num) CheckedCode(string sendAction, int auth_type, string phone, int u_idx = 0)
        {
            var sent = Get($"User/{sendAction}?auth_phone={phone}&u_idx={u_idx}");
            Assert.Equal(1, Code(sent));
            int auth_idx = (int)sent["auth_idx"];
            string code = SmsCode(phone);
            Assert.Equal(1, Code(Get($"User/Set_Auth_CheckProcess?auth_idx={auth_idx}&auth_type={auth_type}&auth_phone={phone}&auth_num={code}")));
            return (auth_idx, code);
        }

        // A new member joined through SMS; returns u_idx.
        public static int Join(string phone, string pwd)
        {
            var (auth_idx, code) = CheckedCode("send_sms_for_join", 1, phone);
            var joined = Post("User/Set_Userinfo_Insert", new { auth_idx, phone, auth_num = code, pwd, pwd2 = pwd, sex = "F", birth_year = "1995", device_id = "dev-" + phone, os_type = "android" });
            Assert.Equal(1, Code(joined));
            return (int)joined["u_idx"];
        }

        public const string Beacon = "beacon_uuid=E2C56DB5-DFFB-48D2-B060-D0F5A71096E0&Major=1&Minor=1&check_ip=10.0.0.1&la=37.49&lo=127.02&gps_enable=Y";

        // Opens a visit at the seeded shop 1 (10 coins an hour) and moves its start back by the minutes; returns the certkey.
        public static string Visit(int u_idx, int minutesAgo)
        {
            var opened = Get($"App/Set_Check_Insert?u_idx={u_idx}&{Beacon}");
            Assert.Equal(1, Code(opened));
            string certkey = (string)opened["check_certkey"];
            Scalar("UPDATE tb_check SET check_in_date = check_in_date - INTERVAL @m MINUTE WHERE certkey = @k", ("@m", minutesAgo), ("@k", certkey));
            return certkey;
        }

        public static object Scalar(string sql, params (string name, object value)[] parameters)
        {
            using var connection = new MySqlConnection(Db);
            connection.Open();
            using var command = new MySqlCommand(sql, connection);
            foreach (var (name, value) in parameters)
                command.Parameters.AddWithValue(name, value);
            return command.ExecuteScalar();
        }

        static string FindRunFolder()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "scripts", "start.sh")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, ".run");
        }
    }
}
