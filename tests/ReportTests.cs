using System;
using System.IO;
using System.Linq;
using CompanyServer;
using CYQ.Data.Table;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace Tests
{
    public class ReportTests
    {
        private static readonly string Today = DateTime.Now.ToString("yyyy-MM-dd");

        /// <summary>
        /// A (黄浦区 小学) reported before the 09:00 deadline, B (黄浦区 幼儿园) after it, C (徐汇区 小学) not.
        /// </summary>
        private static void ThreeSchools()
        {
            Db.Reset();
            Db.School("A", "黄浦区", "小学", "13900000101");
            Db.School("B", "黄浦区", "幼儿园", "13900000102");
            Db.School("C", "徐汇区", "小学", "13900000103");
            Db.Exec("insert into report_noabsence (NoAbsenceId, SchoolCode, TianBiaoDate, WuRenLeiXing, CreateDate) values ('n1', 'A', @p0, '无人缺课', @p1)", Today, DateTime.Today.AddHours(8));
            Db.Absence("ab1", "B", Today, "小明", "发热", "新发", DateTime.Today.AddHours(10));
        }

        private static ISheet Newest(string pattern, int sheet = 0)
        {
            string file = Directory.GetFiles(Path.Combine(App.Folder, "upload"), pattern).OrderBy(File.GetLastWriteTime).Last();
            return WorkbookFactory.Create(file).GetSheetAt(sheet);
        }

        private static string[] Row(ISheet sheet, int row, int columns)
        {
            DataFormatter formatter = new DataFormatter();
            return Enumerable.Range(0, columns).Select(c => formatter.FormatCellValue(sheet.GetRow(row).GetCell(c))).ToArray();
        }

        [Fact]
        public void DayFiguresCountReportedLateAndMissingSchoolsByCountyAndCity()
        {
            ThreeSchools();
            MDataTable messages;
            using (上海直报 screen = App.Screen())
            {
                screen.GetListData(9, "");
                messages = screen.GetDayList(Db.Conn, 0);
            }
            ISheet sheet = Newest("上报表*.xls");
            Assert.EndsWith("全市因病缺课缺勤直报系统上报情况", Row(sheet, 0, 1)[0]);
            Assert.Equal(new[] { "1", "黄浦区", "2", "0", "0", "1", "1", "2", "100.0%" }, Row(sheet, 3, 9));
            Assert.Equal(new[] { "2", "徐汇区", "1", "1", "0", "0", "0", "0", "0.0%" }, Row(sheet, 4, 9));
            Assert.Equal(new[] { "", "幼儿园/托育点", "1", "0", "0", "1", "0", "1", "100.0%" }, Row(sheet, 5, 9));
            Assert.Equal(new[] { "", "全市", "3", "1", "0", "1", "1", "2", "66.7%" }, Row(sheet, 7, 9));
            Assert.Contains(sheet.MergedRegions, m => m.FirstRow == 7 && m.FirstColumn == 1 && m.LastColumn == 2);
            XSSFColor red = ((XSSFCellStyle)sheet.GetRow(4).GetCell(3).CellStyle).GetFont().GetXSSFColor();
            Assert.Equal(new byte[] { 255, 0, 0 }, red.RGB);
            Assert.Null(((XSSFCellStyle)sheet.GetRow(3).GetCell(3).CellStyle).GetFont().GetXSSFColor());

            // backgroundWorker1_DoWork joins all rows but the last, a line break, then the last one.
            string[] lines = messages.Rows.Select(r => r.Get<string>("message")).ToArray();
            string sms = string.Concat(lines.Take(lines.Length - 1)) + "\n" + lines.Last();
            Assert.Equal("黄浦区：应报2所，已报2所，未报0所；徐汇区：应报1所，已报0所，未报1所；\n全市应报3所，已报2所，未报1所。", sms);
        }

        [Fact]
        public void ReportListCountsPagesForNoneAnExactMultipleAndARemainder()
        {
            ThreeSchools();
            using (上海直报 screen = App.Screen())
            {
                int count = 0;
                int pages = 0;
                Assert.Equal(3, screen.GetNotTimelyList(Db.Conn, Today, "", "", 1, 3, "", ref count, ref pages).Rows.Count);
                Assert.Equal(new[] { 3, 1 }, new[] { count, pages });
                MDataTable second = screen.GetNotTimelyList(Db.Conn, Today, "", "", 2, 2, "", ref count, ref pages);
                Assert.Equal(new[] { 3, 2 }, new[] { count, pages });
                Assert.Single(second.Rows);
                screen.GetNotTimelyList(Db.Conn, Today, "静安区", "", 1, 2, "", ref count, ref pages);
                Assert.Equal(new[] { 0, 0 }, new[] { count, pages });
            }
        }

        [Fact]
        public void MissingReportsGoToTheGroupAsAPicture()
        {
            ThreeSchools();
            Db.School("D", "徐汇区", "初中", "13900000104");
            int mark = Services.Records("robot.jsonl").Count;
            using (上海直报 screen = App.Screen())
            {
                screen.GetListData(1, "测试群");
            }
            var sent = Services.Since("robot.jsonl", mark).Single();
            Assert.Equal("测试群", (string)sent["room"]);
            Assert.Equal("jpg", (string)sent["type"]);
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes((string)sent["file"]).Take(4));
            ISheet sheet = Newest("晨报表*.xls");
            Assert.Equal(new[] { "C学校", "D学校" }, new[] { Row(sheet, 3, 15), Row(sheet, 4, 15) }.Select(r => r[6]).OrderBy(n => n));
            Assert.All(new[] { Row(sheet, 3, 15), Row(sheet, 4, 15) }, r => Assert.Equal("未报", r[14]));
            Assert.Null(sheet.GetRow(5));
        }

        [Fact]
        public void SeedlingSummaryIsSavedWithItsTitleAndSentAsAPicture()
        {
            Db.Reset();
            Db.Exec("insert into Report_Seedling (SeedlingCode, SeedlingClaim, SchoolName, DiseaseNumber, CreateDate) values ('m1', '校级发热聚集', '一中', 3, now()), ('m2', '班级聚集', '二中', 2, now())");
            MDataTable seedlings;
            using (CYQ.Data.MAction action = new CYQ.Data.MAction("Report_Seedling", Db.Conn))
            {
                seedlings = action.Select("1=1 order by SeedlingCode");
            }
            int mark = Services.Records("robot.jsonl").Count;
            using (上海直报 screen = App.Screen())
            {
                screen.ReportInAll(seedlings, 6, "测试群");
            }
            Assert.Equal("测试群", (string)Services.Since("robot.jsonl", mark).Single()["room"]);
            ISheet sheet = Newest(System.Web.HttpUtility.UrlEncode("聚集发热苗", System.Text.Encoding.UTF8) + "*.xls");
            Assert.StartsWith("聚集性发热病例汇总", Row(sheet, 0, 1)[0]);
            Assert.Equal(new[] { "m1", "校级发热聚集", "一中", "3" }, Row(sheet, 3, 26).Where((v, i) => i == 0 || i == 2 || i == 17 || i == 25));
            Assert.Equal("二中", Row(sheet, 4, 18)[17]);
        }

        [Fact]
        public void FeverClosedLoopGoesToTheGroupAsTwoPicturesAndTheWorkbook()
        {
            ThreeSchools();
            Db.Absence("ab2", "C", Today, "小红", "发热,咳嗽");
            Db.Absence("ab3", "C", Today, "小刚", "咳嗽");
            Db.Exec("insert into Report_Student_Absence_Management (AbsenceCode, SchoolCode, DealStatus) values ('ab1', 'B', '已就医'), ('ab2', 'C', null), ('ab3', 'C', null)");
            int mark = Services.Records("robot.jsonl").Count;
            using (上海直报 screen = App.Screen())
            {
                screen.GetListData(10, "测试群");
            }
            Assert.Equal(new[] { "jpg", "jpg", "xls" }, Services.Since("robot.jsonl", mark).Select(s => (string)s["type"]));
            ISheet loop = Newest("闭环表*.xls");
            Assert.Equal(new[] { "黄浦区", "1", "1", "0" }, Row(loop, 3, 4));
            Assert.Equal(new[] { "徐汇区", "1", "0", "1" }, Row(loop, 4, 4));
            ISheet detail = Newest("闭环表*.xls", 1);
            Assert.Equal(new[] { "徐汇区", "C学校", "小红", Today }, Row(detail, 3, 4));
            Assert.Null(detail.GetRow(4));
        }

        [Fact]
        public void SmsDayReportIsSentRecordedAndQueuedForTheLeader()
        {
            ThreeSchools();
            Db.Exec("insert into Report_NoonSignIn (SignInCode, SchoolCode, CreateDate) values ('g1', 'A', @p0)", DateTime.Today.AddHours(11));
            int mark = Services.Records("sms.jsonl").Count;
            using (上海直报 screen = App.Screen())
            {
                string[] lines = screen.GetDayList(Db.Conn, 5).Rows.Select(r => r.Get<string>("message")).ToArray();
                Assert.Equal("全市应午检打卡3所，已打卡1所，未打卡2所。", lines.Last());
                screen.DoSentAllDayReport(Db.Conn, "13900000000,123", string.Concat(lines.Take(lines.Length - 2)) + "\n" + lines[lines.Length - 2] + lines.Last(), "因病数据报送群");
            }
            var sms = Services.Since("sms.jsonl", mark).Single();
            Assert.Equal("13900000000", (string)sms["phone"]);
            Assert.StartsWith("黄浦区：应报2所", (string)sms["content"]);
            var message = Db.Rows("select * from Report_PhoneMessage").Single();
            Assert.Equal((string)sms["content"], message["message"]);
            Assert.EndsWith("短信日报", (string)message["title"]);
            Assert.Equal("13900000000", Db.Rows("select PhoneNumber from Report_PhoneMessage_detail").Single()["PhoneNumber"]);
            var queued = Db.Rows("select * from report_timingsend").Single();
            Assert.Equal((string)sms["content"], queued["sendmessage"]);
            Assert.Equal("13900000008", queued["sendphone"]);
            Assert.Equal(0, queued["sendstatus"]);
        }
    }
}
