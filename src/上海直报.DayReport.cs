/*
 * Builds Shanghai-wide daily summaries of school reporting and sends them out as SMS or as
 * chat-room images. GetListData passes today's figures from GetDayList to ReportInAll.
 * ReportInAll, depending on typeindex, writes an Excel file under the upload folder, renders one
 * or two sheets to PNG with Aspose.Cells, and posts each image to every room listed in groupstr.
 * GetDayList and DayCount derive per-county counts from two sources: GetNotTimelyList, whose SQL
 * labels each school's report status against a cut-off time kept in adf_datadic, and
 * GetCensusList. DoSentAllDayReport sends the SMS, records it in one transaction, and queues a
 * follow-up through SendMsgAuto and AddByTimingsend.
 */
namespace CompanyServer
{
    using Adf.Core.Db;
    using Adf.Core.Entity;
    using Adf.Core.Util;
    using Aspose.Cells;
    using CYQ.Data;
    using CYQ.Data.Cache;
    using CYQ.Data.Table;
    using CYQ.Data.Tool;
    using Newtonsoft.Json;
    using System;
    using System.Data;
    using System.ServiceModel;
    using System.Text;
    using System.Web;
    using System.Windows.Forms;

    public partial class 上海直报 : Form
    {
        /// <summary>
        /// Sends one SMS to every number that passes CheckPhoneIsAble. Inside one transaction it
        /// writes a detail row and then a message row, both carrying the same MessageCode; the
        /// gateway is called between the two inserts so its batchId and code can go on the message
        /// row. If every number is rejected, nothing is written or sent. A failed insert rolls back
        /// and throws.
        /// </summary>
        public void DoSentAllDayReport(string conn, string phonestr, string mess, string groupstr = "")
        {
            string phones = string.Empty;
            // Splitting on commas keeps empty entries, so input like "a,,b" also hands an empty
            // string to CheckPhoneIsAble.
            string[] numbers = phonestr.Split(new char[] { ',' });
            foreach (string phone in numbers)
            {
                if (CheckPhoneIsAble(phone))
                {
                    // Each accepted number gets a trailing comma. Valid "a" and "b" build "a,b,",
                    // and the TrimEnd below turns that into "a,b".
                    phones = phones + phone + ",";
                }
            }
            if (!string.IsNullOrEmpty(phones))
            {
                phones = phones.TrimEnd(new char[] { ',' });
            }
            using (MAction action = new MAction("Report_PhoneMessage", conn))
            {
                // The form's cache is cleared before the branch, so this happens even when no
                // number was accepted.
                this.cache.Clear();
                if (!string.IsNullOrEmpty(phones))
                {
                    action.BeginTransation();
                    // guid is the MessageCode that ties the detail row to the message row inserted
                    // further down.
                    string guid = Guid.NewGuid().ToString();
                    // ResetTable points the same action, with the transaction begun above, at the
                    // detail table, so both inserts share that transaction.
                    action.ResetTable("Report_PhoneMessage_detail");
                    action.Set("MessageDetailCode", Guid.NewGuid().ToString());
                    action.Set("MessageCode", guid);
                    action.Set("SendCommunityCode", "2df768c3-0620-4cfa-b854-7c722858df5f");
                    action.Set("SendCityName", "上海市");
                    action.Set("SendCountyName", "市级日报短信");
                    action.Set("SchoolCode", "");
                    // All accepted numbers are stored together in this one row as a single
                    // comma-separated value.
                    action.Set("PhoneNumber", phones);
                    // If this insert fails, the rollback and throw happen before the gateway is
                    // called, so no SMS goes out.
                    if (!action.Insert())
                    {
                        action.RollBack();
                        throw new Exception("短信记录保存失败");
                    }
                    action.ResetTable("Report_PhoneMessage");
                    action.Set("MessageCode", guid);
                    action.Set("CreateDate", DateTime.Now);
                    action.Set("CreateUserCode", "admin");
                    // The title is the local time in yyyyMMddHHmmss form followed by a fixed
                    // suffix.
                    action.Set("title", DateTime.Now.ToString("yyyyMMddHHmmss") + "短信日报");
                    action.Set("message", mess);
                    action.Set("SchoolCodeArr", "");
                    action.Set("lettertype", 0);
                    if (!string.IsNullOrEmpty(phones))
                    {
                        // Only the message text is URL-encoded, using the process's default
                        // encoding. The gateway therefore receives bytes in that encoding.
                        string content = HttpUtility.UrlEncode(mess, Encoding.Default);
                        // Credentials, the comma-separated destination list and the encoded text
                        // all travel in the query string. reqReport=true is always sent.
                        string paramStr = "username=" + SmsUsername + "&password=" + SmsPassword + "&destAddr=" + phones + "&content=" + content + "&reqReport=true";
                        Root root = new Root();
                        string json = string.Empty;
                        try
                        {
                            json = HttpGet(SmsGateway + "/api/http/SendSmsMessage", paramStr);
                            
                            // A successful parse copies the gateway's batchId and code onto the
                            // message row.
                            root = JsonConvert.DeserializeObject<Root>(json);
                            action.Set("batchId", root.batchId);
                            action.Set("code", root.code);
                        }
                        catch (Exception)
                        {
                            // If the request or the parse throws, ReadRoot gets whatever json
                            // holds, which is empty if HttpGet itself threw. When ReadRoot returns
                            // null, the row records a blank batchId and code 400.
                            root = ReadRoot(json);
                            if (root == null)
                            {
                                action.Set("batchId", "");
                                action.Set("code", 400);
                            }
                            else
                            {
                                action.Set("batchId", root.batchId);
                                action.Set("code", root.code);
                            }
                        }
                        // The follow-up is queued whether or not the gateway call succeeded.
                        // SendMsgAuto catches its own exceptions and writes through its own
                        // MAction, so it cannot abort this transaction.
                        this.SendMsgAuto(mess);
                    }
                    // A failure here also rolls back the detail row, but by this point the gateway
                    // request has already been made.
                    if (!action.Insert())
                    {
                        action.RollBack();
                        throw new Exception("短信记录保存失败");
                    }
                    // Commits the detail row and the message row together.
                    action.EndTransation();
                }
            }
        }
        /// <summary>
        /// Uses the form's connection con. For typeindex 6, GetDayList has no branch and returns an
        /// empty table, so ReportInAll stops at its empty-table check. For 0, 5 and 7, ReportInAll
        /// has no branch, so the message rows are built here but not sent from this path.
        /// </summary>
        public void GetListData(int typeindex = 0, string groupstr = "")
        {
            MDataTable dayList = this.GetDayList(this.con, typeindex);
            this.ReportInAll(dayList, typeindex, groupstr);
        }

        /// <summary>
        /// 当天统计。0、5、7：短信日报，每区一行 message，再一行全市合计，5、7 再加一行全市午检打卡合计；
        /// 9 上报统计、8 午检打卡统计：每区一行，再加幼儿园/托育点、中小学、全市三行合计，列位合 ExcelHelper.ToSaveExcel
        /// （第 3 至倒数第 4 列及第 5 列为数字，合计行标签占第 1、2 列，首个数字占第 3、4 列）；
        /// 10 每区当天发热缺课的处置闭环数，11 尚未处置的发热缺课明细；其他为空表。
        /// 已报、已打卡以 GetNotTimelyList 的 ReportStatus、GetCensusList 的 isSiginStr 为准。
        /// </summary>
        public MDataTable GetDayList(string conn, int typeindex)
        {
            MDataTable table = new MDataTable();
            // Today's date as yyyy-MM-dd. It is bound as the absence date for the fever query and
            // passed as the report date to GetNotTimelyList and GetCensusList.
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            int recordCount = 0;
            int pageCount = 0;
            MDataTable counties;
            using (MAction action = new MAction("report_county", conn))
            {
                // Counties are ordered by countycode, and that order fixes the row order of every
                // per-county section below.
                counties = action.Select("1=1 order by countycode");
            }
            if (typeindex == 10 || typeindex == 11)
            {
                MDataTable fever;
                // The inner joins drop any absence that has no school row or no management row.
                // Only symptoms containing the fever keyword are selected.
                using (MAction action = new MAction("select s.CountyName,s.SchoolName,a.StudentName,a.AbsenceDate,m.DealStatus from report_student_absence a inner join report_school s on a.SchoolCode=s.SchoolCode inner join Report_Student_Absence_Management m on a.AbsenceCode=m.AbsenceCode where a.AbsenceDate=@date and a.Symptom like '%发热%'", conn))
                {
                    action.SetPara("date", today);
                    fever = action.Select();
                }
                foreach (MDataRow county in counties.Rows)
                {
                    string countyname = county.Get<string>("countyname", "");
                    int dealcount = 0;
                    int nodealcount = 0;
                    // Every fever row is scanned once per county. A row whose CountyName matches
                    // no report_county name is counted nowhere.
                    foreach (MDataRow dr in fever.Rows)
                    {
                        if (dr.Get<string>("CountyName", "") != countyname)
                        {
                            continue;
                        }
                        // Any non-empty DealStatus counts as handled, whatever its value.
                        if (!string.IsNullOrEmpty(dr.Get<string>("DealStatus", "")))
                        {
                            dealcount++;
                            continue;
                        }
                        nodealcount++;
                        // Type 11 returns only the unhandled cases, one row each, with no summary
                        // rows.
                        if (typeindex == 11)
                        {
                            MDataRow detail = new MDataRow();
                            detail.Set("CountyName", countyname);
                            detail.Set("SchoolName", dr.Get<string>("SchoolName", ""));
                            detail.Set("StudentName", dr.Get<string>("StudentName", ""));
                            detail.Set("AbsenceDate", dr.Get<string>("AbsenceDate", ""));
                            table.Rows.Add(detail);
                        }
                    }
                    // Type 10 adds one row per county even when it has no cases. For example, 3
                    // handled and 1 unhandled case give fevercount 4, dealcount 3 and nodealcount
                    // 1.
                    if (typeindex == 10)
                    {
                        MDataRow row = new MDataRow();
                        row.Set("CountyName", countyname);
                        row.Set("fevercount", dealcount + nodealcount);
                        row.Set("dealcount", dealcount);
                        row.Set("nodealcount", nodealcount);
                        table.Rows.Add(row);
                    }
                }
                return table;
            }
            if (typeindex == 8 || typeindex == 9)
            {
                // Both sources are asked for page 1 with page size 0. Type 8 reads today's sign-in
                // list; type 9 reads today's report list.
                MDataTable schools = typeindex == 8
                    ? GetCensusList(conn, "", "", "", "", "", new string[] { today }, "", 1, 0, "", ref recordCount, ref pageCount)
                    : GetNotTimelyList(conn, today, "", "", 1, 0, "", ref recordCount, ref pageCount);
                // Only the status column and its two labels differ between types 8 and 9, which is
                // what lets DayCount serve both.
                string column = typeindex == 8 ? "isSiginStr" : "ReportStatus";
                string done = typeindex == 8 ? "已午检打卡" : "已报";
                string late = typeindex == 8 ? "未及时午检打卡" : "未及时报告";
                int rowno = 1;
                foreach (MDataRow county in counties.Rows)
                {
                    string countyname = county.Get<string>("countyname", "");
                    // Counties are numbered from 1. The three summary rows below get an empty
                    // rowno.
                    AddDayRow(table, (rowno++).ToString(), countyname, DayCount(schools, column, done, late, countyname, null));
                }
                // Every school is either a kindergarten or nursery, or not, so the first two
                // summary rows add up to the city row.
                AddDayRow(table, "", "幼儿园/托育点", DayCount(schools, column, done, late, null, true));
                AddDayRow(table, "", "中小学", DayCount(schools, column, done, late, null, false));
                AddDayRow(table, "", "全市", DayCount(schools, column, done, late, null, null));
                return table;
            }
            // Text branch: each county becomes a sentence, followed by a citywide sentence.
            if (typeindex == 0 || typeindex == 5 || typeindex == 7)
            {
                MDataTable schools = GetNotTimelyList(conn, today, "", "", 1, 0, "", ref recordCount, ref pageCount);
                foreach (MDataRow county in counties.Rows)
                {
                    string countyname = county.Get<string>("countyname", "");
                    int[] counts = DayCount(schools, "ReportStatus", "已报", "未及时报告", countyname, null);
                    // The reported count is late plus on-time. For example, 10 schools with 6 on
                    // time, 2 late and 2 missing give 应报10所，已报8所，未报2所.
                    AddDayMessage(table, countyname + "：应报" + counts[0] + "所，已报" + (counts[3] + counts[4]) + "所，未报" + counts[1] + "所；");
                }
                int[] all = DayCount(schools, "ReportStatus", "已报", "未及时报告", null, null);
                AddDayMessage(table, "全市应报" + all[0] + "所，已报" + (all[3] + all[4]) + "所，未报" + all[1] + "所。");
                // Types 5 and 7 add a citywide noon sign-in sentence built from the same counters
                // over GetCensusList; type 0 does not.
                if (typeindex != 0)
                {
                    MDataTable signin = GetCensusList(conn, "", "", "", "", "", new string[] { today }, "", 1, 0, "", ref recordCount, ref pageCount);
                    int[] signs = DayCount(signin, "isSiginStr", "已午检打卡", "未及时午检打卡", null, null);
                    AddDayMessage(table, "全市应午检打卡" + signs[0] + "所，已打卡" + (signs[3] + signs[4]) + "所，未打卡" + signs[1] + "所。");
                }
            }
            // Any typeindex not handled above returns the empty table.
            return table;
        }

        /// <summary>
        /// 学校数、未报、其中幼儿园/托育点未报、未及时、按时已报；countyname 为 null 时全市，
        /// kindergarten 为 true 只计幼儿园/托育点，false 只计其他学校，null 全计。
        /// </summary>
        private static int[] DayCount(MDataTable schools, string column, string done, string late, string countyname, bool? kindergarten)
        {
            // Every school that passes the filter is counted in index 0 and in exactly one of
            // indexes 1, 3 or 4, so counts[0] always equals counts[1] + counts[3] + counts[4].
            int[] counts = new int[5];
            foreach (MDataRow school in schools.Rows)
            {
                string typename = school.Get<string>("SchoolTypeName", "");
                // A school counts as a kindergarten only when its SchoolTypeName equals one of the
                // two names exactly.
                bool iskindergarten = typename == "幼儿园" || typename == "托育点";
                // The county test is exact string equality, unlike the partial LIKE match that
                // GetNotTimelyList applies to its countyname argument.
                if ((countyname != null && school.Get<string>("CountyName", "") != countyname) || (kindergarten != null && kindergarten != iskindergarten))
                {
                    continue;
                }
                string status = school.Get<string>(column, "");
                counts[0]++;
                // Any status that is neither done nor late, including an empty value or a missing
                // column, is counted as not reported.
                if (status == done)
                {
                    counts[4]++;
                }
                else if (status == late)
                {
                    counts[3]++;
                }
                else
                {
                    counts[1]++;
                    counts[2] += iskindergarten ? 1 : 0;
                }
            }
            return counts;
        }

        /// <summary>
        /// The column names set here are the ones the ToSaveExcel export in ReportInAll receives.
        /// reportcount is late plus on-time.
        /// </summary>
        private static void AddDayRow(MDataTable table, string rowno, string label, int[] counts)
        {
            MDataRow row = new MDataRow();
            row.Set("rowno", rowno);
            row.Set("CountyName", label);
            row.Set("allcount", counts[0]);
            row.Set("nocount", counts[1]);
            row.Set("nokindergarten", counts[2]);
            row.Set("latecount", counts[3]);
            row.Set("donecount", counts[4]);
            row.Set("reportcount", counts[3] + counts[4]);
            // For example, 8 reported out of 10 gives "80.0%". With zero schools the rate is left
            // empty, which avoids dividing by zero.
            row.Set("reportrate", counts[0] == 0 ? "" : ((counts[3] + counts[4]) * 100.0 / counts[0]).ToString("0.0") + "%");
            table.Rows.Add(row);
        }

        /// <summary>
        /// Message rows carry only a message column, one sentence per row.
        /// </summary>
        private static void AddDayMessage(MDataTable table, string message)
        {
            MDataRow row = new MDataRow();
            row.Set("message", message);
            table.Rows.Add(row);
        }

        /// <summary>
        /// Dispatches on typeindex and returns null on every path. Types 1–4 ignore dtInfo and
        /// query fresh data. Types 6, 8 and 9 export dtInfo as it is. Type 10 also fetches the type
        /// 11 details.
        /// </summary>
        public ExeMsgInfo ReportInAll(MDataTable dtInfo, int typeindex = 0, string groupstr = "")
        {
            
            // Time is taken to the minute here and parsed back with Convert.ToDateTime when report
            // titles and query dates are built.
            string now = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            int pageCount = 1;
            int recordCount = 0;
            if ((typeindex == 1) || (typeindex == 2))
            {
                var fileToSave = string.Empty;
                
                // Types 1 and 2 fetch today's student-side list with istype "未报", which keeps only
                // schools whose computed ReportStatus is unreported.
                var rptresult = GetNotTimelyList(this.con, Convert.ToDateTime(now).ToString("yyyy-MM-dd"), "", "", 1, 99999, "", ref recordCount, ref pageCount, "1", "", "", "未报", "", "") ?? new MDataTable();
                // When every school has reported, nothing is exported or posted.
                if (rptresult.Rows.Count <= 0) //没有未报的
                {
                    return null;
                }

                  // ToSaveExcel2 returns the saved file name through fileToSave. The workbook is
                  // then reopened from the upload folder to render it.
                  ExcelHelper.ToSaveExcel2(rptresult, "全市每日未及时上报因病缺课缺勤报告学校表导出.xlsx", "晨报表", "", ref fileToSave);
                Workbook workbook = new Workbook(Application.StartupPath + "/upload/" + fileToSave);
                Worksheet worksheet = workbook.Worksheets[0];
                // Zero margins keep white borders out of the rendered image.
                worksheet.PageSetup.LeftMargin = 0.0;
                worksheet.PageSetup.RightMargin = 0.0;
                worksheet.PageSetup.BottomMargin = 0.0;
                worksheet.PageSetup.TopMargin = 0.0;
                Aspose.Cells.Rendering.ImageOrPrintOptions options = new Aspose.Cells.Rendering.ImageOrPrintOptions();
                options.ImageFormat = System.Drawing.Imaging.ImageFormat.Png;
                // OnePagePerSheet puts the whole sheet on a single image, and IgnoreBlank skips
                // empty pages, so ToImage(0, ...) captures the full table.
                options.OnePagePerSheet = true;
                options.PrintingPage = Aspose.Cells.PrintingPageType.IgnoreBlank;
                Aspose.Cells.Rendering.SheetRender render = new Aspose.Cells.Rendering.SheetRender(worksheet, options);
                string filename = Application.StartupPath + "/upload/晨报表" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".png";
                render.ToImage(0, filename); //保存到本地
                if (!string.IsNullOrEmpty(groupstr))
                {
                    // Each comma-separated room gets the same image file, and each response is
                    // appended to the log folder.
                    string[] rooms = groupstr.Split(new char[] { ',' });
                    foreach (string room in rooms)
                    {
                        string result = ServerClass.HttpPostByFile(ChatRobot + "/room/send/file?room=" + room + "&type=jpg", filename, "");
                        LogHelper.WriteLog(System.DateTime.Now.ToString() + "上报明细图片返回值：" + result, Application.StartupPath + "/log");
                    }
                }
                return null;
            }
            if ((typeindex == 3) || (typeindex == 4))
            {
                var fileToSave = string.Empty;
                string[] dates = new string[] { Convert.ToDateTime(now).ToString("yyyy-MM-dd") };
                // Types 3 and 4 query today's sign-in list with "未午检打卡" as the first argument and
                // a page size of 9999, then export and post it as types 1 and 2 do.
                MDataTable censusList = this.GetCensusList(this.con, "未午检打卡", "", "", "", "", dates, "", 1, 9999, "", ref recordCount, ref pageCount, "","");
                if (censusList.Rows.Count <= 0)
                {
                    return null;
                }
                ExcelHelper.ToSaveExcel2(censusList, "午检打卡报表导出.xlsx", "午检表", "", ref fileToSave);
                Workbook workbook = new Workbook(Application.StartupPath + "/upload/" + fileToSave);
                Worksheet worksheet = workbook.Worksheets[0];
                worksheet.PageSetup.LeftMargin = 0.0;
                worksheet.PageSetup.RightMargin = 0.0;
                worksheet.PageSetup.BottomMargin = 0.0;
                worksheet.PageSetup.TopMargin = 0.0;
                Aspose.Cells.Rendering.ImageOrPrintOptions options = new Aspose.Cells.Rendering.ImageOrPrintOptions();
                options.ImageFormat = System.Drawing.Imaging.ImageFormat.Png;
                options.OnePagePerSheet = true;
                options.PrintingPage = Aspose.Cells.PrintingPageType.IgnoreBlank;
                Aspose.Cells.Rendering.SheetRender render = new Aspose.Cells.Rendering.SheetRender(worksheet, options);
                string filename = Application.StartupPath + "/upload/午检表" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".png";
                render.ToImage(0, filename);
                if (!string.IsNullOrEmpty(groupstr))
                {
                    string[] rooms = groupstr.Split(new char[] { ',' });
                    foreach (string room in rooms)
                    {
                        string result = ServerClass.HttpPostByFile(ChatRobot + "/room/send/file?room=" + room + "&type=jpg", filename, "");
                        LogHelper.WriteLog(System.DateTime.Now.ToString() + "午检明细图片返回值：" + result, Application.StartupPath + "/log");
                    }
                }
                return null;
            }
            if (typeindex == 6)
            {
                string fileToSave = "";
                // The export runs before the row-count check, so an empty dtInfo still writes a
                // workbook; it is simply not rendered or posted.
                ExcelHelper.ToSaveExcel2(dtInfo, "聚集发热苗子汇总表格导出.xlsx", "聚集发热苗子汇总表格", "聚集性发热病例汇总" + System.DateTime.Now.ToString("MMddHHmmss"), ref fileToSave);
                if (dtInfo.Rows.Count <= 0)
                {
                    return null;
                }
                Workbook workbook = new Workbook(Application.StartupPath + "/upload/" + fileToSave);
                Worksheet worksheet = workbook.Worksheets[0];
                worksheet.PageSetup.LeftMargin = 0.0;
                worksheet.PageSetup.RightMargin = 0.0;
                worksheet.PageSetup.BottomMargin = 0.0;
                worksheet.PageSetup.TopMargin = 0.0;
                Aspose.Cells.Rendering.ImageOrPrintOptions options = new Aspose.Cells.Rendering.ImageOrPrintOptions();
                options.ImageFormat = System.Drawing.Imaging.ImageFormat.Png;
                options.OnePagePerSheet = true;
                options.PrintingPage = Aspose.Cells.PrintingPageType.IgnoreBlank;
                Aspose.Cells.Rendering.SheetRender render = new Aspose.Cells.Rendering.SheetRender(worksheet, options);
                string filename = Application.StartupPath + "/upload/" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".png";
                render.ToImage(0, filename);
                if (!string.IsNullOrEmpty(groupstr))
                {
                    string[] rooms = groupstr.Split(new char[] { ',' });
                    foreach (string room in rooms)
                    {
                        string result = ServerClass.HttpPostByFile(ChatRobot + "/room/send/file?room=" + room + "&type=jpg", filename, "");
                        LogHelper.WriteLog(System.DateTime.Now.ToString() + "聚集发热返回值：" + result, Application.StartupPath + "/log");
                    }
                }
                return null;
            }
            if (typeindex == 8)
            {
                string fileToSave = "";
                // The title holds the unpadded month and day, then the time as HH:mm.
                string title = Convert.ToDateTime(now).Month + " 月" + Convert.ToDateTime(now).Day + " 日截止 " + Convert.ToDateTime(now).ToString("HH:mm") + "全市因病缺课缺勤直报系统午检打卡情况";
                // Unlike ToSaveExcel2 above, ToSaveExcel takes a summary table laid out the way
                // the GetDayList doc comment describes.
                ExcelHelper.ToSaveExcel(dtInfo, "午检打卡报表导出(日报).xlsx", "午检表", title, ref fileToSave);
                Workbook workbook = new Workbook(Application.StartupPath + "/upload/" + fileToSave);
                Worksheet worksheet = workbook.Worksheets[0];
                worksheet.PageSetup.LeftMargin = 0.0;
                worksheet.PageSetup.RightMargin = 0.0;
                worksheet.PageSetup.BottomMargin = 0.0;
                worksheet.PageSetup.TopMargin = 0.0;
                Aspose.Cells.Rendering.ImageOrPrintOptions options = new Aspose.Cells.Rendering.ImageOrPrintOptions();
                options.ImageFormat = System.Drawing.Imaging.ImageFormat.Png;
                options.OnePagePerSheet = true;
                options.PrintingPage = Aspose.Cells.PrintingPageType.IgnoreBlank;
                Aspose.Cells.Rendering.SheetRender render = new Aspose.Cells.Rendering.SheetRender(worksheet, options);
                string filename = Application.StartupPath + "/upload/午检表" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".png";
                render.ToImage(0, filename);
                if (!string.IsNullOrEmpty(groupstr))
                {
                    string[] rooms = groupstr.Split(new char[] { ',' });
                    foreach (string room in rooms)
                    {
                        string result = ServerClass.HttpPostByFile(ChatRobot + "/room/send/file?room=" + room + "&type=jpg", filename, "");
                        LogHelper.WriteLog(System.DateTime.Now.ToString() + "午检打卡报表返回值：" + result, Application.StartupPath + "/log");
                    }
                }
                
                return null;
            }
            if (typeindex == 9)
            {
                string fileToSave = "";
                string title = Convert.ToDateTime(now).Month + " 月" + Convert.ToDateTime(now).Day + " 日截止 " + Convert.ToDateTime(now).ToString("HH:mm") + "全市因病缺课缺勤直报系统上报情况";
                ExcelHelper.ToSaveExcel(dtInfo, "上报统计表导出(日报).xlsx", "上报表", title, ref fileToSave);
                Workbook workbook = new Workbook(Application.StartupPath + "/upload/" + fileToSave);
                Worksheet worksheet = workbook.Worksheets[0];
                worksheet.PageSetup.LeftMargin = 0.0;
                worksheet.PageSetup.RightMargin = 0.0;
                worksheet.PageSetup.BottomMargin = 0.0;
                worksheet.PageSetup.TopMargin = 0.0;
                Aspose.Cells.Rendering.ImageOrPrintOptions options = new Aspose.Cells.Rendering.ImageOrPrintOptions();
                options.ImageFormat = System.Drawing.Imaging.ImageFormat.Png;
                options.OnePagePerSheet = true;
                options.PrintingPage = Aspose.Cells.PrintingPageType.IgnoreBlank;
                Aspose.Cells.Rendering.SheetRender render = new Aspose.Cells.Rendering.SheetRender(worksheet, options);
                string filename = Application.StartupPath + "/upload/上报表" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".png";
                render.ToImage(0, filename);
                if (!string.IsNullOrEmpty(groupstr))
                {
                    string[] rooms = groupstr.Split(new char[] { ',' });
                    foreach (string room in rooms)
                    {
                        string result = ServerClass.HttpPostByFile(ChatRobot + "/room/send/file?room=" + room + "&type=jpg", filename, "");
                        LogHelper.WriteLog(System.DateTime.Now.ToString() + "上报统计表返回值：" + result, Application.StartupPath + "/log");
                    }
                }
                return null;
            }
            if (typeindex == 10)
            {
                string fileToSave = "";
                // The detail table is type 11 from GetDayList. When no case is unhandled, nothing
                // at all is sent for type 10, not even the summary.
                MDataTable details = this.GetDayList(this.con, 11);
                if (details.Rows.Count > 0)
                {
                    string title = Convert.ToDateTime(now).Month + " 月" + Convert.ToDateTime(now).Day + " 日截止 " + Convert.ToDateTime(now).ToString("HH:mm") + "全市因病缺课缺勤直报系统发热处置闭环情况";
                    // ToExcelmian receives both tables. Sheets 0 and 1 of its output are rendered
                    // below, so it must produce at least two sheets.
                    ExcelHelper.ToExcelmian(dtInfo, details, "发热处置闭环情况导出(日报).xlsx", "闭环表", ref fileToSave, title);
                    Workbook workbook = new Workbook(Application.StartupPath + "/upload/" + fileToSave);
                    Worksheet worksheet = workbook.Worksheets[0];
                    worksheet.PageSetup.LeftMargin = 0.0;
                    worksheet.PageSetup.RightMargin = 0.0;
                    worksheet.PageSetup.BottomMargin = 0.0;
                    worksheet.PageSetup.TopMargin = 0.0;
                    Aspose.Cells.Rendering.ImageOrPrintOptions options = new Aspose.Cells.Rendering.ImageOrPrintOptions();
                    options.ImageFormat = System.Drawing.Imaging.ImageFormat.Png;
                    options.OnePagePerSheet = true;
                    options.PrintingPage = Aspose.Cells.PrintingPageType.IgnoreBlank;
                    Aspose.Cells.Rendering.SheetRender render = new Aspose.Cells.Rendering.SheetRender(worksheet, options);
                    string filename = Application.StartupPath + "/upload/闭环表" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".png";
                    render.ToImage(0, filename);
                    if (!string.IsNullOrEmpty(groupstr))
                    {
                        string[] rooms = groupstr.Split(new char[] { ',' });
                        foreach (string room in rooms)
                        {
                            string result = ServerClass.HttpPostByFile(ChatRobot + "/room/send/file?room=" + room + "&type=jpg", filename, "");
                            LogHelper.WriteLog(System.DateTime.Now.ToString() + "闭环表返回值：" + result, Application.StartupPath + "/log");
                        }
                    }
                    // The second sheet is rendered and posted in the same way as the first.
                    Worksheet detailWorksheet = workbook.Worksheets[1];
                    detailWorksheet.PageSetup.LeftMargin = 0.0;
                    detailWorksheet.PageSetup.RightMargin = 0.0;
                    detailWorksheet.PageSetup.BottomMargin = 0.0;
                    detailWorksheet.PageSetup.TopMargin = 0.0;
                    Aspose.Cells.Rendering.ImageOrPrintOptions detailOptions = new Aspose.Cells.Rendering.ImageOrPrintOptions();
                    detailOptions.ImageFormat = System.Drawing.Imaging.ImageFormat.Png;
                    detailOptions.OnePagePerSheet = true;
                    detailOptions.PrintingPage = Aspose.Cells.PrintingPageType.IgnoreBlank;
                    Aspose.Cells.Rendering.SheetRender detailRender = new Aspose.Cells.Rendering.SheetRender(detailWorksheet, detailOptions);
                    string detailFilename = Application.StartupPath + "/upload/闭环明细" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".png";
                    detailRender.ToImage(0, detailFilename);
                    if (!string.IsNullOrEmpty(groupstr))
                    {
                        string[] rooms = groupstr.Split(new char[] { ',' });
                        foreach (string room in rooms)
                        {
                            string result = ServerClass.HttpPostByFile(ChatRobot + "/room/send/file?room=" + room + "&type=jpg", detailFilename, "");
                            LogHelper.WriteLog(System.DateTime.Now.ToString() + "闭环表返回值：" + result, Application.StartupPath + "/log");
                        }
                    }
                    if (!string.IsNullOrEmpty(groupstr))
                    {
                        string[] rooms = groupstr.Split(new char[] { ',' });
                        foreach (string room in rooms)
                        {
                            // Each room finally receives the workbook itself as type xls. Its
                            // fileName ends in a yyyy-MM-dd:hh:mm timestamp, where hh is the
                            // 12-hour clock.
                            string result = ServerClass.HttpPostByFile(ChatRobot + "/room/send/file?room=" + room + "&type=xls&fileName=发热处置闭环情况(日报)" + System.DateTime.Now.ToString("yyyy-MM-dd:hh:mm"), Application.StartupPath + "/upload/" + fileToSave, "");
                            LogHelper.WriteLog(System.DateTime.Now.ToString() + "闭环表返回值：" + result, Application.StartupPath + "/log");
                        }
                    }
                }
            }
            // Type 10 and every typeindex without a branch reach this return.
            return null;
        }
        /// <summary>
        /// Queues curAnswer for the phone number stored under rbldcellphone in adf_datadic. The
        /// send is scheduled 10 minutes ahead with a reminder at 5 minutes. Exceptions are caught
        /// and logged, never passed to the caller.
        /// </summary>
        public void SendMsgAuto(string curAnswer)
        {
            ExeMsgInfo info = new ExeMsgInfo();
            try
            {
                if (!string.IsNullOrEmpty(curAnswer))
                {
                    string phoneNumber = string.Empty;
                    // If the dictionary row is missing, the phone is empty and AddByTimingsend
                    // rejects the row with status 400.
                    phoneNumber = (DbService.GetOne("adf_datadic", "diccode='rbldcellphone'", "", false) ?? new MDataRow()).Get<string>("dicvalue", "");
                    // The row is built from report_timingsend's columns so that LoadFrom in
                    // AddByTimingsend can map each field.
                    MDataRow dataRow = new MDataRow(DBTool.GetColumns("report_timingsend"));
                    string timingsendcode = Guid.NewGuid().ToString();
                    dataRow.Set("timingsendcode", timingsendcode);
                    dataRow.Set("sendmessage", curAnswer);
                    dataRow.Set("sendphone", phoneNumber);
                    dataRow.Set("wxteamname", "");
                    dataRow.Set("sendappointmenttime", DateTime.Now.AddMinutes(10.0));
                    dataRow.Set("remindertime", DateTime.Now.AddMinutes(5.0));
                    dataRow.Set("sendstatus", "0");
                    info = this.AddByTimingsend(dataRow);
                }
                else
                {
                    info.RetStatus = 400;
                    info.RetValue = "发送内容为空";
                }
            }
            catch (Exception exception)
            {
                info.RetStatus = 400;
                info.RetValue = exception.Message;
                LogHelper.WriteLog(DateTime.Now.ToString() + "日报定时短信报错：" + exception.ToString());
            }
        }
        /// <summary>
        /// Requires a non-empty sendmessage and sendphone. It resets clicknum and sendstatus to 0,
        /// stamps CreateDate, and inserts the row. Status 100 means the row was saved; 400 carries
        /// the reason.
        /// </summary>
        public ExeMsgInfo AddByTimingsend(MDataRow dataRow)
        {
            ExeMsgInfo info = new ExeMsgInfo();
            string sendmessage = dataRow.Get<string>("sendmessage", "");
            if (string.IsNullOrEmpty(sendmessage))
            {
                info.RetStatus = 400;
                info.RetValue = "发送内容不能为空";
                return info;
            }
            string sendphone = dataRow.Get<string>("sendphone", "");
            if (string.IsNullOrEmpty(sendphone))
            {
                info.RetStatus = 400;
                info.RetValue = "发送号码不能为空";
                return info;
            }
            dataRow.Set("clicknum", 0);
            dataRow.Set("sendstatus", 0);
            dataRow.Set("CreateDate", System.DateTime.Now);
            // No connection is passed, so this MAction uses the default connection rather than one
            // a caller might hold.
            using (MAction action = new MAction("report_timingsend"))
            {
                try
                {
                    action.BeginTransation();
                    // LoadFrom copies the prepared row's values into the action's data before the
                    // insert.
                    action.Data.LoadFrom(dataRow);
                    if (!action.Insert())
                    {
                        action.RollBack();
                        info.RetStatus = 400;
                        info.RetValue = "发送失败";
                        action.EndTransation();
                        return info;
                    }
                    info.RetStatus = 100;
                    info.RetValue = "发送成功";
                }
                catch (Exception exception)
                {
                    action.RollBack();
                    info.RetStatus = 400;
                    info.RetValue = exception.Message;
                }
                finally
                {
                    // The finally block runs EndTransation on every path, including after a
                    // rollback.
                    action.EndTransation();
                }
            }
            return info;
        }
        /// <summary>
        /// Returns one row per school joined to its community, with ReportStatus computed in SQL
        /// for startdate: unreported when the school has no record that day, reported when its
        /// earliest record is at or before the daytimeOne1 cut-off, and late otherwise. Filters and
        /// the sort order are passed to the paged Select as its where text.
        /// </summary>
        public MDataTable GetNotTimelyList(string conn, string startdate, string countyname, string communityname, int pageIndex, int pageSize, string orderBy, ref int recordCount, ref int pageCount, string wurenleixing = "1", string expWhere = "", string schooltypename = "", string istype = "", string gradesStr = "", string isinternational = "")
        {
            string strWhere = " 1=1 ";
            string dtime = string.Empty;
            using (MAction action = new MAction("adf_datadic", conn))
            {
                // A daytimeOne1 row is required; without one, Rows[0] has nothing to read.
                dtime = (action.Select("diccode='daytimeOne1'") ?? new MDataTable()).Rows[0].Get<string>("dicvalue", "");
            }
            if (!string.IsNullOrEmpty(countyname))
            {
                // County matching is partial via LIKE, with single quotes doubled. Community
                // matching is exact via SetQuotesValue.
                strWhere = strWhere + " and countyname like '%" + countyname.Replace("'", "''") + "%'";
            }
            if (!string.IsNullOrEmpty(communityname))
            {
                strWhere = strWhere + " and CommunityName =" + DbService.SetQuotesValue(communityname, true);
            }
            if (!string.IsNullOrEmpty(expWhere))
            {
                // expWhere is appended verbatim, so it must start with its own " and ".
                strWhere = strWhere + expWhere;
            }
            if (!string.IsNullOrEmpty(schooltypename))
            {
                schooltypename = schooltypename.TrimEnd(new char[] { ',' });
                // The list goes into IN(...) verbatim, so values must arrive already quoted. For
                // example, "'a','b'," becomes in('a','b').
                strWhere = strWhere + " and schooltypename in(" + schooltypename + ")";
            }
            if (!string.IsNullOrEmpty(istype))
            {
                // This filters on ReportStatus, the label the query computes, not on a stored
                // column.
                strWhere = strWhere + " and ReportStatus =" + DbService.SetQuotesValue(istype, true);
            }
            if (!string.IsNullOrEmpty(isinternational))
            {
                strWhere = strWhere + " and isinternational =" + DbService.SetQuotesValue(isinternational, true);
            }
            string studenttablewhere = string.Empty;
            if (!string.IsNullOrEmpty(gradesStr))
            {
                // Grades become an OR of LIKEs. "x,y" gives (grade like '%x%' or grade like
                // '%y%'), which keeps schools with at least one matching student.
                string[] gradearr = gradesStr.Split(new char[] { ',' });
                string gradearrwhere = string.Empty;
                int num = 0;
                foreach (string grade in gradearr)
                {
                    if (num == 0)
                    {
                        gradearrwhere = gradearrwhere + "grade like '%" + grade.Replace("'", "''") + "%'";
                    }
                    else
                    {
                        gradearrwhere = gradearrwhere + " or grade like '%" + grade.Replace("'", "''") + "%'";
                    }
                    num++;
                }
                studenttablewhere = " where a000.SchoolCode in(select schoolcode from report_student where (" + gradearrwhere + ")  group by schoolcode)";
            }
            string order = " order by CountyName asc,CommunityName asc";
            // The sort order is appended to the where text and travels with it into Select.
            strWhere = strWhere + order;
            // a003 merges four sources for the day: no-absence declarations, student absences,
            // suspensions marked as class stoppage, and emergencies. Per school it keeps the
            // maximum count and the earliest CreateDate. datediff compares that time with the day
            // plus dtime. With dtime 09:00, a first record at 08:45 gives reported, 09:10 gives
            // late, and no record at all gives unreported.
            string selectSql = "   select   '" + startdate + "' as 'daytime',a000.SchoolCode,a000.CountyName,a000.CommunityName, a000.isDirectly, \r\n  dbo.report_community.CommunityName as CommunityNames,a000.SchoolName,a000.SchoolTypeName,a000.Contacts,a000.ContactsPhone,\r\n  a000.organizationcode,a003.OkCode,a003.CreateDate,isnull(a000.isInternational,'0')isInternational,CASE ISNULL(a003.OkCode,0) when 0 THEN '未报'  ELSE  \r\n   CASE   WHEN datediff(SECOND,a003.CreateDate,'@datetime " + dtime + "')>=0 THEN '已报' ELSE '未及时报告' END  END   as  ReportStatus \r\n  from  report_school  a000   inner join report_community \r\n on report_community.CommunityCode=a000.CommunityName\r\n left join  (\r\n select max(OkCode)OkCode,SchoolCode,Min(CreateDate)CreateDate from(\r\nselect  OkCode,SchoolCode,CreateDate from (select   \r\n COUNT(NoAbsenceId) as OkCode,SchoolCode,min(CreateDate) as CreateDate from  report_noabsence a001   where TianBiaoDate='@datetime'   \r\n and WuRenLeiXing='无人缺课'  group by SchoolCode\r\n union all \r\n select   COUNT(AbsenceCode) as OkCode,SchoolCode,min(CreateDate) as CreateDate  from  report_student_absence \r\n  where AbsenceDate='@datetime'    group by SchoolCode\r\n union all \r\n select    COUNT(SuspensionId) as OkCode,SchoolCode,min(CreateDate) as CreateDate  from  report_suspension \r\n  where SuspnDate='@datetime'  and IsClasses='停课'  group by SchoolCode\r\n  union all \r\n select    COUNT(EmergencyId)  as OkCode ,SchoolCode,min(CreateDate) as CreateDate  from  report_emergency  \r\n where  CONVERT(varchar(10), report_emergency.CreateDate, 20)='@datetime'  group by SchoolCode) a002  \r\n)s001 group by SchoolCode\r\n) a003  on  a003.SchoolCode=a000.SchoolCode " + studenttablewhere;
            if (wurenleixing == "0")
            {
                // wurenleixing "0" builds the staff version, using the staff no-absence label and
                // report_teacher_absence, with no stoppage filter on suspensions. The union is not
                // regrouped, so a school with records in several sources joins to several rows.
                selectSql = "   select   '" + startdate + "' as 'daytime',a000.SchoolCode,a000.CountyName,a000.CommunityName,a000.isDirectly, \r\n  dbo.report_community.CommunityName as CommunityNames,a000.SchoolName,a000.SchoolTypeName,a000.Contacts,a000.ContactsPhone,\r\n  a000.organizationcode,a003.OkCode,a003.CreateDate,isnull(a000.isInternational,'0')isInternational, CASE ISNULL(a003.OkCode,0) when 0 THEN '未报'  ELSE  \r\n   CASE   WHEN datediff(SECOND,a003.CreateDate,'@datetime " + dtime + "')>=0 THEN '已报' ELSE '未及时报告' END  END   as  ReportStatus \r\n  from  report_school  a000   inner join report_community \r\n on report_community.CommunityCode=a000.CommunityName\r\n left join  (select  OkCode,SchoolCode,CreateDate from (select   \r\n COUNT(NoAbsenceId) as OkCode,SchoolCode,min(CreateDate) as CreateDate from  report_noabsence a001   where TianBiaoDate='@datetime'   \r\n and WuRenLeiXing='无人缺勤'  group by SchoolCode\r\n union all \r\n select   COUNT(AbsenceCode) as OkCode,SchoolCode,min(CreateDate) as CreateDate  from  report_teacher_absence \r\n  where AbsenceDate='@datetime'    group by SchoolCode\r\n union all \r\n select    COUNT(SuspensionId) as OkCode,SchoolCode,min(CreateDate) as CreateDate  from  report_suspension \r\n  where SuspnDate='@datetime'   group by SchoolCode\r\n  union all \r\n select    COUNT(EmergencyId)  as OkCode ,SchoolCode,min(CreateDate) as CreateDate  from  report_emergency  \r\n where  CONVERT(varchar(10), report_emergency.CreateDate, 20)='@datetime'  group by SchoolCode) a002  ) a003  on  a003.SchoolCode=a000.SchoolCode " + studenttablewhere;
            }
            if (!string.IsNullOrEmpty(startdate))
            {
                // Every @datetime token is replaced by startdate. When startdate is empty the
                // tokens stay in the SQL unchanged.
                selectSql = StringHelper.ReplaceAll(selectSql, "@datetime", startdate);
            }
            MDataTable table = new MDataTable();
            using (MAction action = new MAction(selectSql, conn))
            {
                this.cache.Clear();

                table = action.Select(pageIndex, pageSize, strWhere, out recordCount);

                if (pageSize > 0)
                {
                    // pageCount is set only for positive page sizes. Otherwise it keeps the
                    // caller's value.
                    pageCount = MathHelper.DivisionForMinInt(recordCount, pageSize);
                }
            }
            return table;
        }
    }
}
