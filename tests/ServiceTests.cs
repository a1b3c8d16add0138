using System;
using System.IO;
using System.Linq;
using System.Net;
using Adf.Core.Util;
using CompanyServer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class ServiceTests
    {
        [Fact]
        public void DeAesDecryptsWhatJavaAndTheFeverServerEncrypt()
        {
            // Made with the JDK: KeyGenerator AES, init(128, SHA1PRNG seeded with the key text), AES/ECB/PKCS5Padding.
            Assert.Equal("[{\"name\":\"张三\",\"temperature\":\"38.5\"}]",
                上海直报.DeAES("n6Q3X2d9jLreXCFsss9wJTpxj97QvSN8hZqkFNSQ5MMQGYMJDvU6PQTJWwcLKgnk", "AES_KEY_16_CHARS"));

            string records = "[{\"school\":\"一中\",\"count\":2}]";
            File.WriteAllText(Path.Combine(Services.Folder, "fever.json"), records);
            try
            {
                JObject answer = JObject.Parse(上海直报.HttpGet(App.Setting("FeverInfo") + "/edu_health/api/GetfeverInfo.jsp", ""));
                Assert.Equal(records, 上海直报.DeAES((string)answer["items"], "AES_KEY_16_CHARS"));
            }
            finally
            {
                File.Delete(Path.Combine(Services.Folder, "fever.json"));
            }
        }

        [Fact]
        public void DueTimedMessageIsSentOnceAndMarkedSent()
        {
            Db.Reset();
            App.AwayFromMinuteEnd();
            Db.Exec("insert into report_timingsend (timingsendcode, sendmessage, sendphone, sendappointmenttime, remindertime, sendstatus) values ('due', '全市日报', '13900000001', @p0, @p1, 0), ('later', '明日', '13900000002', @p2, @p2, 0)",
                DateTime.Now, DateTime.Now.AddMinutes(-5), DateTime.Now.AddHours(2));
            int mark = Services.Records("sms.jsonl").Count;
            using (上海直报 screen = App.Screen())
            {
                screen.DoAtuoLoopTSent(Db.Conn);
            }
            var sms = Services.Since("sms.jsonl", mark);
            Assert.Equal("\n全市日报", (string)sms.Single(s => (string)s["phone"] == "13900000001")["content"]);
            Assert.Equal("短信发送成功", (string)sms.Single(s => (string)s["phone"] == "13900000009")["content"]);
            Assert.Equal(2, sms.Count);
            var message = Db.Rows("select * from Report_PhoneMessage").Single();
            Assert.Equal("全市日报", message["message"]);
            Assert.Equal((string)sms[0]["batchId"], message["batchId"]);
            Assert.Equal(1, Db.Count("select count(*) from Report_PhoneMessage_detail where PhoneNumber='13900000001'"));
            Assert.Equal(new object[] { 1, 0 }, Db.Rows("select sendstatus from report_timingsend order by timingsendcode").Select(r => r["sendstatus"]));
        }

        [Fact]
        public void MessageCentreSendsWeChatWithACachedTokenAndMailAndLeavesUnknownKinds()
        {
            Db.Reset();
            Db.Exec("insert into adf_wxcfg (appid, appsecret, isenabled) values ('wx-stand-in-app', 'wx-stand-in-secret', 1)");
            Db.Exec("insert into adf_emailcfg (smtpservice, sendemail, sendpwd, isenabled) values ('localhost', 'robot@example.com', 'secret', 1)");
            Db.Exec("insert into adf_messagecenter (sendcode, sendtype, wxopenid, wxtemplatecode, email, sendtitle, msgcontent, issend, createdatetime) values "
                + "('wx1', 2, 'openid-1', 'tpl-1', null, null, '\"data\":{\"first\":{\"value\":\"提醒\"}}', 0, now()), "
                + "('mail1', 3, null, null, 'user@example.com', '日报', '正文', 0, now()), "
                + "('odd1', 9, null, null, null, null, 'x', 0, now())");
            int wechat = Services.Records("wechat.jsonl").Count;
            int mail = Services.Records("mail.jsonl").Count;
            ServerClass.SendMessage(Db.Conn);
            Db.Exec("insert into adf_messagecenter (sendcode, sendtype, wxopenid, wxtemplatecode, msgcontent, issend, createdatetime) values ('wx2', 2, 'openid-2', 'tpl-1', '\"data\":{}', 0, now())");
            ServerClass.SendMessage(Db.Conn);

            var sent = Services.Since("wechat.jsonl", wechat);
            Assert.Equal(new[] { "openid-1", "openid-2" }, sent.Select(s => (string)s["message"]["touser"]));
            Assert.Equal("提醒", (string)sent[0]["message"]["data"]["first"]["value"]);
            Assert.Equal((string)sent[0]["token"], (string)sent[1]["token"]);
            Assert.Equal((string)sent[0]["token"], Db.Rows("select accesstoken from adf_wxaccesstoken").Single()["accesstoken"]);
            Assert.Equal("user@example.com", (string)Services.Since("mail.jsonl", mail).Single()["to"][0]);
            Assert.Equal(new object[] { 1, 0, 1, 1 }, Db.Rows("select issend from adf_messagecenter order by sendcode").Select(r => r["issend"]));
        }

        [Fact]
        public void UnknownTokenIsDroppedAndTheNextRunFetchesANewOne()
        {
            Db.Reset();
            Db.Exec("insert into adf_wxcfg (appid, appsecret, isenabled) values ('wx-stand-in-app', 'wx-stand-in-secret', 1)");
            Db.Exec("insert into adf_wxaccesstoken (accesstoken, usetime, expiretime, tokengetdate, gettimes) values ('stale', 7200, @p0, @p1, 1)", DateTime.Now.AddHours(1), DateTime.Now.ToString("yyyy-MM-dd"));
            Db.Exec("insert into adf_messagecenter (sendcode, sendtype, wxopenid, wxtemplatecode, msgcontent, issend, createdatetime) values ('wx1', 2, 'openid-1', 'tpl-1', '\"data\":{}', 0, now())");
            string log = Path.Combine(App.Folder, "log", DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            int logged = File.Exists(log) ? File.ReadAllText(log).Length : 0;
            ServerClass.SendMessage(Db.Conn);
            Assert.Equal(0, Db.Count("select count(*) from adf_wxaccesstoken"));
            Assert.Equal(0, Db.Count("select issend from adf_messagecenter"));
            Assert.Contains("【wx1】发送失败!", File.ReadAllText(log).Substring(logged));

            ServerClass.SendMessage(Db.Conn);
            Assert.Equal(1, Db.Count("select issend from adf_messagecenter"));
            Assert.NotEqual("stale", Db.Rows("select accesstoken from adf_wxaccesstoken").Single()["accesstoken"]);
        }

        [Fact]
        public void LogHelperCreatesTheFolderItIsGiven()
        {
            string folder = Path.Combine(App.Folder, "log-" + Guid.NewGuid().ToString("N"), "inner");
            LogHelper.WriteLog("第一行", folder);
            LogHelper.WriteLog("第二行", folder);
            string[] lines = File.ReadAllLines(Path.Combine(folder, DateTime.Now.ToString("yyyy-MM-dd") + ".log"));
            Assert.Equal(2, lines.Length);
            Assert.EndsWith(" 第二行", lines[1]);
        }

        [Fact]
        public void DataSyncPostsNewerAbsencesAndKeepsTheLastVersion()
        {
            Db.Reset();
            Db.Exec("update report_VersionTab set stucodeversion=null, delversion=null");
            Db.School("s1", "黄浦区", "小学", "13900000101");
            Db.Absence("a1", "s1", "2026-12-01", "甲");
            Db.Absence("a2", "s1", "2026-12-02", "乙");
            Db.Exec("update report_student_absence set rv=case AbsenceCode when 'a1' then 0x0000000000000101 else 0x0000000000000102 end");
            Db.Exec("insert into report_delstuTab (AbsenceCode, delversion) values ('d1', 0x0000000000000201), ('d2', 0x0000000000000202)");
            int mark = Services.Records("datasync.jsonl").Count;
            using (上海直报 screen = App.Screen())
            {
                // Refused without a token: nothing is taken as sent.
                screen.DataSync("", "");
                screen.DeleteData("", "");
                Assert.Equal(new object[] { null, null }, Db.Rows("select stucodeversion, delversion from report_VersionTab where code='123456789'").Single().Values);

                screen.DataSync("token-1", "0x0000000000000101");
                screen.DeleteData("token-1", "");
            }
            var calls = Services.Since("datasync.jsonl", mark);
            JToken record = calls.Single(c => (string)c["action"] == "post")["record"];
            Assert.Equal("乙", (string)record["studentName"]);
            Assert.Equal(new DateTime(2026, 12, 2), (DateTime)record["absenceDate"]);
            Assert.Equal(new[] { "d1", "d2" }, calls.Where(c => (string)c["action"] == "delete").Select(c => (string)c["code"]));
            Assert.Equal("token-1", (string)calls[0]["token"]);
            var version = Db.Rows("select * from report_VersionTab where code='123456789'").Single();
            Assert.Equal("0x0000000000000102", version["stucodeversion"]);
            Assert.Equal("0x0000000000000202", version["delversion"]);
        }
    }
}
