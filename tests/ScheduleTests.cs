using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs with the clock at 10:00:05 today (tests/run.sh, faketime).
    /// </summary>
    public class ScheduleTests
    {
        [Fact]
        [Trait("Clock", "10:00")]
        public void TenOClockTickOnASchoolDaySendsTheDayReportPicturesAndReminders()
        {
            Assert.True(DateTime.Now.Hour == 10 && DateTime.Now.Minute == 0, "needs the clock at 10:00 (tests/run.sh)");
            int sms = Day("开课", 1);
            int robot = Services.Records("robot.jsonl").Count;
            Form main = Tick();
            try
            {
                App.Wait(() => Services.Since("sms.jsonl", sms).Any(s => (string)s["phone"] == "13900000101") ? "" : null, 50);
                var sent = Services.Since("sms.jsonl", sms);
                Assert.Equal("黄浦区：应报1所，已报1所，未报0所；徐汇区：应报1所，已报0所，未报1所；\n全市应报2所，已报1所，未报1所。",
                    (string)sent.Single(s => (string)s["phone"] == "13900000000")["content"]);
                string date = DateTime.Now.ToString("MM 月 dd 日");
                Assert.Equal(new[] { date + "请填报因病缺课", date + "第二次提醒填报" }, sent.Where(s => (string)s["phone"] == "13900000102").Select(s => (string)s["content"]));
                Assert.Equal("A学校有1名学生未闭环：甲", (string)sent.Single(s => (string)s["phone"] == "13900000101")["content"]);
                Assert.Equal(new[] { "因病数据报送群", "因病数据报送群" }, Services.Since("robot.jsonl", robot).Select(r => (string)r["room"]));
            }
            finally
            {
                App.Ui(main, () => main.Close());
            }
        }

        [Fact]
        [Trait("Clock", "10:00")]
        public void TenOClockTickOnAHolidayWithRemindersOnlySendsTheReminder()
        {
            Assert.True(DateTime.Now.Hour == 10 && DateTime.Now.Minute == 0, "needs the clock at 10:00 (tests/run.sh)");
            int sms = Day("休假", 3);
            int robot = Services.Records("robot.jsonl").Count;
            Form main = Tick();
            try
            {
                App.Wait(() => Services.Since("sms.jsonl", sms).Any(s => (string)s["phone"] == "13900000102") ? "" : null, 50);
                App.Wait(() => Db.Count("select count(*) from Report_PhoneMessage") == 2 ? "" : null, 30);
                Assert.Equal(new[] { "13900000102", "13900000102" }, Services.Since("sms.jsonl", sms).Select(s => (string)s["phone"]));
                Assert.Empty(Services.Since("robot.jsonl", robot));
            }
            finally
            {
                App.Ui(main, () => main.Close());
            }
        }

        /// <summary>
        /// A day of the given kind, with ispressreport, reminder times passed (cbtime 09:30, cbtime10
        /// 09:45), school A reported and with a case open for five days, school B not reported.
        /// Gives the count of SMS sent so far.
        /// </summary>
        private static int Day(string kind, int ispressreport)
        {
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            Db.Reset(new Dictionary<string, string> { { "cbtime", "09:30" }, { "cbtime10", "09:45" } });
            Db.Exec("update report_configure set ispressreport=@p0", ispressreport);
            Db.Exec("insert into report_teaching_calendar (teachingdate, IsClasses) values (@p0, @p1)", today, kind);
            Db.School("A", "黄浦区", "小学", "13900000101");
            Db.School("B", "徐汇区", "小学", "13900000102");
            Db.Exec("insert into report_noabsence (NoAbsenceId, SchoolCode, TianBiaoDate, WuRenLeiXing, CreateDate) values ('n1', 'A', @p0, '无人缺课', @p1)", today, DateTime.Today.AddHours(8));
            Db.Absence("old", "A", DateTime.Now.AddDays(-5).ToString("yyyy-MM-dd"), "甲");
            Db.Exec("insert into Report_Student_Absence_Management (AbsenceCode, SchoolCode) values ('old', 'A')");
            return Services.Records("sms.jsonl").Count;
        }

        /// <summary>
        /// Starts the program and 上海直报 with a long interval, so that one tick runs.
        /// </summary>
        private static Form Tick()
        {
            Form main = App.Start();
            App.Ui(main, () => main.MainMenuStrip.Items.Cast<ToolStripMenuItem>().SelectMany(i => i.DropDownItems.OfType<ToolStripMenuItem>()).First(i => i.Text == "上海直报").PerformClick());
            Form screen = App.Ui(main, () => main.MdiChildren.Single());
            App.Ui(main, () => App.Find<TextBox>(screen, "执行时间").Text = "600");
            App.Ui(main, () => App.Find<Button>(screen, "开启").PerformClick());
            return main;
        }
    }
}
