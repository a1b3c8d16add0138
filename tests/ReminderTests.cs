using System;
using System.Collections.Generic;
using System.Linq;
using CompanyServer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class ReminderTests
    {
        private static readonly string Today = DateTime.Now.ToString("yyyy-MM-dd");

        private static void Run(Action<上海直报> action)
        {
            using (上海直报 screen = App.Screen())
            {
                action(screen);
            }
        }

        [Fact]
        public void UnreportedSchoolsAreRemindedOnceADayInBatchesOfAHundred()
        {
            Db.Reset();
            for (int i = 0; i < 101; i++)
            {
                Db.School("u" + i, i % 2 == 0 ? "黄浦区" : "徐汇区", "小学", "139" + (10000000 + i));
            }
            Db.School("done", "黄浦区", "小学", "13800000000");
            Db.Exec("insert into report_noabsence (NoAbsenceId, SchoolCode, TianBiaoDate, WuRenLeiXing, CreateDate) values ('n1', 'done', @p0, '无人缺课', now())", Today);
            int mark = Services.Records("sms.jsonl").Count;
            Run(s => s.DoCLetterAllSent(Db.Conn, "请填报", ""));
            Run(s => s.DoCLetterAllSent(Db.Conn, "请填报", ""));

            List<JObject> sms = Services.Since("sms.jsonl", mark);
            Assert.Equal(new[] { 1, 100 }, sms.GroupBy(s => (string)s["batchId"]).Select(g => g.Count()).OrderBy(n => n));
            Assert.DoesNotContain(sms, s => (string)s["phone"] == "13800000000");
            Assert.All(sms, s => Assert.Equal("请填报", (string)s["content"]));
            var message = Db.Rows("select * from Report_PhoneMessage").Single();
            Assert.EndsWith("催报自动群发(填报人员)", (string)message["title"]);
            Assert.Equal(101, ((string)message["SchoolCodeArr"]).Split(',').Length);
            Assert.Equal(101, Db.Count("select count(*) from Report_PhoneMessage_detail where MessageCode=@p0", message["MessageCode"]));
        }

        [Fact]
        public void AnErrorPageFromTheGatewayIsKeptAsAFailedSend()
        {
            Db.Reset();
            Db.School("A", "黄浦区", "小学", "13900000101", "13900000201");
            App.WithGatewayErrorPage(() => Run(s =>
            {
                s.DoCLetterAllLeaderSent2(Db.Conn, "第二次督促填报", "");
                s.DoCLetterAllLeaderSentK(Db.Conn, "请督促午检打卡", "");
                s.DoSentAllDayReport(Db.Conn, "13900000000", "全市日报");
            }));
            var messages = Db.Rows("select batchId, code from Report_PhoneMessage");
            Assert.Equal(3, messages.Count);
            Assert.All(messages, m => Assert.Equal(new object[] { "", 400 }, m.Values));
        }

        [Fact]
        public void SchoolsWithoutNoonSignInRemindTheirLeadersOnce()
        {
            Db.Reset();
            Db.School("signed", "黄浦区", "小学", "13900000101", "13900000201");
            Db.School("closed", "黄浦区", "小学", "13900000102", "13900000202");
            Db.School("missing", "徐汇区", "幼儿园", "13900000103", "13900000203");
            Db.Exec("insert into Report_NoonSignIn (SignInCode, SchoolCode, CreateDate) values ('g1', 'signed', now())");
            Db.Exec("insert into report_suspension (SuspensionId, SchoolCode, SuspnDate, IsClasses, SuspensionType, CreateDate) values ('p1', 'closed', @p0, '停课', '全校', now())", Today);
            int mark = Services.Records("sms.jsonl").Count;
            Run(s => s.DoCLetterAllLeaderSentK(Db.Conn, "请督促午检打卡", ""));
            Run(s => s.DoCLetterAllLeaderSentK(Db.Conn, "请督促午检打卡", ""));
            Assert.Equal(new[] { "13900000203" }, Services.Since("sms.jsonl", mark).Select(s => (string)s["phone"]));
            Assert.EndsWith("催报自动群发<打卡>(分管校级领导)", (string)Db.Rows("select title from Report_PhoneMessage").Single()["title"]);
        }

        [Fact]
        public void DistrictLeadersHearOfTheirOwnDistrictOnlyAndOfTheGradesToRemind()
        {
            Db.Reset(new Dictionary<string, string> { { "curgrade", "一年级" } });
            Db.School("k1", "黄浦区", "幼儿园", "13900000101");
            Db.School("k2", "徐汇区", "幼儿园", "13900000102");
            Db.Exec("insert into report_student (StudentCode, SchoolCode, Grade) values ('s1', 'k1', '一年级'), ('s2', 'k2', '一年级')");
            Db.Exec("insert into adf_user (usercode, CountyName, fzcellphone1) values ('hpty', '黄浦区', '13900000301'), ('xhty', '徐汇区', '13900000302')");
            Db.Exec("insert into adf_userrole (UserCode, RoleCode) values ('hpty', 'qujk'), ('xhty', 'xianqu')");
            int mark = Services.Records("sms.jsonl").Count;
            Run(s => s.DoCLetterAreaLeaderSent(Db.Conn, "区内尚有学校未报", ""));
            Assert.Equal(new[] { "13900000301", "13900000302" }, Services.Since("sms.jsonl", mark).Select(s => (string)s["phone"]).OrderBy(p => p));
            var details = Db.Rows("select SendCommunityCode, PhoneNumber from Report_PhoneMessage_detail order by SendCommunityCode");
            Assert.Equal(new[] { "13900000302,", "13900000301," }, details.Select(d => d["PhoneNumber"]));

            mark = Services.Records("sms.jsonl").Count;
            Run(s => s.DoCLetterAreaLeaderSentK(Db.Conn, "区内尚有学校未午检打卡", ""));
            Assert.Equal(new[] { "13900000301", "13900000302" }, Services.Since("sms.jsonl", mark).Select(s => (string)s["phone"]).OrderBy(p => p));
            Assert.Equal(2, Db.Count("select count(*) from Report_PhoneMessage where title like '%<打卡>(区领导人)'"));
        }

        [Fact]
        public void OpenCasesOfThreeDaysRemindTheSchoolWithTheirNames()
        {
            Db.Reset();
            Db.School("s1", "黄浦区", "小学", "13900000101");
            Db.School("s2", "徐汇区", "小学", "13900000102");
            Db.Absence("a1", "s1", DateTime.Now.AddDays(-4).ToString("yyyy-MM-dd"), "甲");
            Db.Absence("a2", "s1", DateTime.Now.AddDays(-3).ToString("yyyy-MM-dd"), "乙");
            Db.Absence("a3", "s1", DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"), "丙");
            Db.Absence("a4", "s2", DateTime.Now.AddDays(-5).ToString("yyyy-MM-dd"), "丁");
            Db.Exec("insert into Report_Student_Absence_Management (AbsenceCode, SchoolCode, isBlackSchool) values ('a1', 's1', null), ('a2', 's1', 0), ('a3', 's1', 0), ('a4', 's2', 1)");
            int mark = Services.Records("sms.jsonl").Count;
            Run(s => s.DoClosedLoopTSent(Db.Conn, "{学校}有{数量}名学生未闭环：{名单}"));
            JObject sms = Services.Since("sms.jsonl", mark).Single();
            Assert.Equal("13900000101", (string)sms["phone"]);
            string content = (string)sms["content"];
            Assert.StartsWith("s1学校有2名学生未闭环：", content);
            Assert.Equal(new[] { "乙", "甲" }, content.Substring(content.IndexOf('：') + 1).Split(';').OrderBy(n => n));
            Assert.EndsWith("提醒闭环(填报人员)", (string)Db.Rows("select title from Report_PhoneMessage").Single()["title"]);
        }

        [Fact]
        public void SeedlingsAreRecordedOnceADayAndWarnedOnce()
        {
            Db.Reset();
            Db.Exec("insert into report_standard (StandardCode, StandardName, StandardType, StandardTypeName, DiseaseCode, DiseaseCode2, DiseaseCode3, StandardDay, StandardPeoples) values "
                + "('st1', '校级发热聚集', '校级', '发热', 'D1', 'D2', 'D3', 3, 2), ('st2', '市级班级聚集', '班级', '呼吸道', 'D4', 'D5', '', 3, 2)");
            Db.School("A", "黄浦区", "小学", "13900000101", "13900000111");
            Db.School("B", "徐汇区", "幼儿园", "13900000102", "13900000112");
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            foreach (string student in new[] { "a1", "a2" })
            {
                Db.Absence(student, "A", today, student);
                Db.Exec("insert into report_absencedetail (AbsenceCode, DiseaseCode) values (@p0, 'D1'), (@p0, 'D2'), (@p0, 'D3')", student);
            }
            foreach (string student in new[] { "b1", "b2" })
            {
                Db.Absence(student, "B", today, student);
                Db.Exec("insert into report_absencedetail (AbsenceCode, DiseaseCode) values (@p0, 'D4'), (@p0, 'D5')", student);
            }
            // Three days back lies outside a standard of three days (today and the two before).
            string before = DateTime.Now.AddDays(-3).ToString("yyyy-MM-dd");
            Db.Absence("a0", "A", before, "a0");
            Db.Absence("b0", "B", before, "b0");
            Db.Exec("insert into report_absencedetail (AbsenceCode, DiseaseCode) values ('a0', 'D1'), ('a0', 'D2'), ('a0', 'D3'), ('b0', 'D4'), ('b0', 'D5')");
            Db.Exec("insert into adf_user (usercode, CountyName, fzcellphone1, departmentcellphone) values ('hpzxx', '黄浦区', '13900000301', null), ('hpty', '黄浦区', '13900000302', null), ('xhty', '徐汇区', '13900000303', '13900000304')");
            Db.Exec("insert into adf_userrole (UserCode, RoleCode) values ('hpzxx', 'qujk'), ('hpty', 'qujk'), ('xhty', 'qujk')");
            int mark = Services.Records("sms.jsonl").Count;
            Run(s =>
            {
                s.seleseedling();
                s.DoQLetterAllSent(Db.Conn, "13900000007", "{学校名称}{时间}发现{苗子名称}");
                s.seleseedling();
                s.DoQLetterAllSent(Db.Conn, "13900000007", "{学校名称}{时间}发现{苗子名称}");
            });

            var seedlings = Db.Rows("select SeedlingCode, SchoolCode, Grade, Class from Report_Seedling order by SchoolCode");
            Assert.Equal(new[] { "A", "B" }, seedlings.Select(r => r["SchoolCode"]));
            Assert.Equal("1班", seedlings[1]["Class"]);
            foreach (var seedling in seedlings)
            {
                Assert.Equal(2, Db.Count("select count(*) from report_seedlingcases where SeedlingCode=@p0", seedling["SeedlingCode"]));
            }
            var sms = Services.Since("sms.jsonl", mark);
            Assert.Equal(new[] { "13900000101", "13900000111", "13900000301" }, sms.Where(s => ((string)s["content"]).StartsWith("A学校")).Select(s => (string)s["phone"]).OrderBy(p => p));
            Assert.Equal(new[] { "13900000007", "13900000102", "13900000112", "13900000303", "13900000304" }, sms.Where(s => ((string)s["content"]).StartsWith("B学校")).Select(s => (string)s["phone"]).OrderBy(p => p));
            Assert.Equal("A学校" + today + "发现校级发热聚集", (string)sms.First(s => ((string)s["content"]).StartsWith("A学校"))["content"]);
            Assert.Equal(2, Db.Count("select count(*) from Report_QPhoneMessage_detail"));
            Assert.Equal(2, Db.Count("select count(*) from Report_PhoneMessage where lettertype=1"));
        }
    }
}
