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
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            Db.Reset(new Dictionary<string, string> { { "cbtime", "09:30" } });
            Db.Exec("insert into report_teaching_calendar (teachingdate, IsClasses) values (@p0, '开课')", today);
            Db.School("A", "黄浦区", "小学", "13900000101");
            Db.School("B", "徐汇区", "小学", "13900000102");
            Db.Exec("insert into report_noabsence (NoAbsenceId, SchoolCode, TianBiaoDate, WuRenLeiXing, CreateDate) values ('n1', 'A', @p0, '无人缺课', @p1)", today, DateTime.Today.AddHours(8));
            Db.Absence("old", "A", DateTime.Now.AddDays(-5).ToString("yyyy-MM-dd"), "甲");
            Db.Exec("insert into Report_Student_Absence_Management (AbsenceCode, SchoolCode) values ('old', 'A')");
            int sms = Services.Records("sms.jsonl").Count;
            int robot = Services.Records("robot.jsonl").Count;
            Form main = App.Start();
            try
            {
                App.Ui(main, () => main.MainMenuStrip.Items.Cast<ToolStripMenuItem>().SelectMany(i => i.DropDownItems.OfType<ToolStripMenuItem>()).First(i => i.Text == "上海直报").PerformClick());
                Form screen = App.Ui(main, () => main.MdiChildren.Single());
                App.Ui(main, () => App.Find<TextBox>(screen, "执行时间").Text = "600");
                App.Ui(main, () => App.Find<Button>(screen, "开启").PerformClick());

                App.Wait(() => Services.Since("sms.jsonl", sms).Any(s => (string)s["phone"] == "13900000101") ? "" : null, 50);
                var sent = Services.Since("sms.jsonl", sms);
                Assert.Equal("黄浦区：应报1所，已报1所，未报0所；徐汇区：应报1所，已报0所，未报1所；\n全市应报2所，已报1所，未报1所。",
                    (string)sent.Single(s => (string)s["phone"] == "13900000000")["content"]);
                Assert.Equal(DateTime.Now.ToString("MM 月 dd 日") + "请填报因病缺课", (string)sent.Single(s => (string)s["phone"] == "13900000102")["content"]);
                Assert.Equal("A学校有1名学生未闭环：甲", (string)sent.Single(s => (string)s["phone"] == "13900000101")["content"]);
                Assert.Equal(new[] { "因病数据报送群", "因病数据报送群" }, Services.Since("robot.jsonl", robot).Select(r => (string)r["room"]));
            }
            finally
            {
                App.Ui(main, () => main.Close());
            }
        }
    }
}
