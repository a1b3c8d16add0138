/*
 * Runs one pass of a timed reporting job: it fetches and decrypts a remote JSON payload and runs
 * two sends, then acts further only on ticks whose minute is 0, 5, 15, 30 or 45. It reads message
 * templates and send times from adf_datadic and today's rows from report_teaching_calendar. A
 * class day runs a fixed timetable of day-list texts, GetListData reports, letter sends and
 * closed-loop sends; on a holiday the ispressreport flag from report_configure picks the
 * timetable. Report sends log failures and continue, while letter and closed-loop sends are
 * unguarded.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Net.Mail;
using CYQ.Data;
using Adf.Core.Util;
using Aspose.Cells;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.ServiceModel;
using CYQ.Data.Table;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Drawing.Imaging;
using Newtonsoft.Json;
using System.Web.Util;
using System.Timers;

namespace CompanyServer
{
    public partial class 上海直报 : Form
    {
        /// <summary>
        /// Body of the BackgroundWorker; every database and send call uses the shared con
        /// connection, and nothing is returned through e. Any exception not caught below leaves
        /// this method, and BackgroundWorker passes it to the RunWorkerCompleted handler as e.Error
        /// instead of letting it crash the process.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            // The fever-info endpoint is queried with an empty second argument on every run,
            // before any of the timed logic. An exception from the request or from the JSON or AES
            // steps after it therefore stops the whole pass, including the two sends that follow.
            string feverJson = HttpGet(FeverInfo + "/edu_health/api/GetfeverInfo.jsp", "");
            // The response is read as a GXResult whose items member holds encrypted text;
            // Newtonsoft returns null for an empty body, and the next line then throws when it
            // reads items.
            GXResult GXfeverInfo = JsonConvert.DeserializeObject<GXResult>(feverJson);
            // items is turned into text with ToString and passed to DeAES together with the
            // literal key string.
            string GXfeverInfo2 = DeAES(GXfeverInfo.items.ToString(), "AES_KEY_16_CHARS");
            // These two sends run on every invocation, whatever the minute, so the minute filter
            // below does not limit them; they still depend on the fetch above succeeding.
            DoAtuoLoopTSent(con);
            ServerClass.SendMessage(con);
            // Every fixed window below straddles one of these minutes. For example, the
            // 09:14:59–09:16:00 window is matched by the 09:15 tick and the 15:59:59–16:01:00
            // window by the 16:00 tick. A tick that starts a few seconds late still matches,
            // because each window stays open to the end of its minute. DateTime.Now is read again
            // in each comparison, not captured once.
            if ((System.DateTime.Now.Minute == 0 || System.DateTime.Now.Minute == 5 || System.DateTime.Now.Minute == 15 || System.DateTime.Now.Minute == 30 || System.DateTime.Now.Minute == 45))
            {
                // These locals receive templates, the phone value and send times from the
                // dictionary lookups below; every lookup has to succeed before any of the
                // timetable can run.
                string cbtime = string.Empty;
                string cbtimex = string.Empty;
                string cbmb = string.Empty;
                string cbmbx = string.Empty;
                string schooltypenamex = string.Empty;
                string checkmessage = string.Empty;
                string kbtime = string.Empty;
                string miaomessage = string.Empty;
                string jiumessage = string.Empty;
                string curphone = string.Empty;
                string kbtimex = string.Empty;
                string cbtime10 = string.Empty;
                string cbtimex10 = string.Empty;
                string kbmb = string.Empty;
                string kbmbx = string.Empty;
                string cbmb10 = string.Empty;
                string cbmbx10 = string.Empty;
                // Stays 0 when report_configure has no rows; 0 and any value other than 1, 2 or 3
                // select the smallest holiday timetable further down.
                int ispressreport = 0;
                // report_configure is opened and disposed before the dictionary table is read, and
                // only ispressreport is taken from it.
                using (MAction ma1 = new MAction("report_configure", con))
                {
                    // Only the first row is read, so extra rows are ignored; a null result from
                    // Select becomes an empty table so that the count check can run.
                    MDataTable dtConfigure = ma1.Select() ?? new MDataTable();
                    if (dtConfigure.Rows.Count > 0)
                    {
                        ispressreport = dtConfigure.Rows[0].Get<int>("ispressreport");
                    }
                }
                // One MAction on adf_datadic serves every lookup and is disposed when this block
                // ends, after all values have been copied into locals.
                using (MAction ma = new MAction("adf_datadic", con))
                {
                    // Each setting is the dicvalue of the row whose diccode matches, with the
                    // empty string as the fallback passed to Get. The ?? covers only a null
                    // result: if a code has no row, Rows[0] throws outside any try, the pass ends
                    // here, and nothing after it is sent.
                    MDataTable dtMrsprphone = ma.Select("diccode = 'mrsprphone' ") ?? new MDataTable();
                    // This value is overwritten by the later schooltypenamex lookup before it is
                    // used, so only that code's dicvalue reaches the letter sends.
                    schooltypenamex = dtMrsprphone.Rows[0].Get<string>("dicvalue", "");
                    MDataTable dtCbtime = ma.Select("diccode = 'cbtime' ") ?? new MDataTable();
                    cbtime = dtCbtime.Rows[0].Get<string>("dicvalue", "");
                    MDataTable dtCbtimex = ma.Select("diccode = 'cbtimex' ") ?? new MDataTable();
                    cbtimex = dtCbtimex.Rows[0].Get<string>("dicvalue", "");
                    MDataTable dtCbmb = ma.Select("diccode = 'cbmb' ") ?? new MDataTable();
                    cbmb = dtCbmb.Rows[0].Get<string>("dicvalue", "");
                    MDataTable dtCbmbx = ma.Select("diccode = 'cbmbx' ") ?? new MDataTable();
                    cbmbx = dtCbmbx.Rows[0].Get<string>("dicvalue", "");
                    MDataTable dtCbtime10 = ma.Select("diccode = 'cbtime10' ") ?? new MDataTable();
                    cbtime10 = dtCbtime10.Rows[0].Get<string>("dicvalue", "");
                    MDataTable dtCbtimex10 = ma.Select("diccode = 'cbtimex10' ") ?? new MDataTable();
                    cbtimex10 = dtCbtimex10.Rows[0].Get<string>("dicvalue", "");
                    MDataTable dtCbmb10 = ma.Select("diccode = 'cbmb10' ") ?? new MDataTable();
                    cbmb10 = dtCbmb10.Rows[0].Get<string>("dicvalue", "");
                    MDataTable dtCbmbx10 = ma.Select("diccode = 'cbmbx10' ") ?? new MDataTable();
                    cbmbx10 = dtCbmbx10.Rows[0].Get<string>("dicvalue", "");
                    // Today's month and day, in a pattern with Chinese unit characters, replace
                    // every {date} placeholder in the message templates; the plain templates and
                    // the 10 variants are filled the same way.
                    string date2 = System.DateTime.Now.ToString("MM 月 dd 日");
                    cbmb10 = cbmb10.Replace("{date}", date2);
                    cbmbx10 = cbmbx10.Replace("{date}", date2);
                    // The stored time of day gets today's date in front, so a stored value of
                    // 16:00 becomes today's yyyy-MM-dd text plus " 16:00" and Convert.ToDateTime
                    // can parse it later. A stored value that does not parse after this prefix
                    // makes the later comparison throw.
                    cbtime10 = System.DateTime.Now.ToString("yyyy-MM-dd") + " " + cbtime10;
                    cbtimex10 = System.DateTime.Now.ToString("yyyy-MM-dd") + " " + cbtimex10;
                    cbmb = cbmb.Replace("{date}", date2);
                    cbmbx = cbmbx.Replace("{date}", date2);
                    MDataTable dtCurphone = ma.Select("diccode = 'curphone' ") ?? new MDataTable();
                    curphone = dtCurphone.Rows[0].Get<string>("dicvalue", "");
                    MDataTable dtSchooltypenamex = ma.Select("diccode = 'schooltypenamex' ") ?? new MDataTable();
                    schooltypenamex = dtSchooltypenamex.Rows[0].Get<string>("dicvalue", "");
                    MDataTable dtMiaomessage = ma.Select("diccode = 'miaomessage' ") ?? new MDataTable();
                    miaomessage = dtMiaomessage.Rows[0].Get<string>("dicvalue", "");
                    MDataTable dtJiumessage = ma.Select("diccode = 'jiumessage' ") ?? new MDataTable();
                    jiumessage = dtJiumessage.Rows[0].Get<string>("dicvalue", "");
                    MDataTable dtCheckmessage = ma.Select("diccode = 'checkmessage' ") ?? new MDataTable();
                    checkmessage = dtCheckmessage.Rows[0].Get<string>("dicvalue", "");
                    // cbtime and cbtimex are prefixed after the lookups in between but before any
                    // comparison, which is the only order the code needs.
                    cbtime = System.DateTime.Now.ToString("yyyy-MM-dd") + " " + cbtime;
                    cbtimex = System.DateTime.Now.ToString("yyyy-MM-dd") + " " + cbtimex;
                    MDataTable dtKbtime = ma.Select("diccode = 'kbtime' ") ?? new MDataTable();
                    kbtime = dtKbtime.Rows[0].Get<string>("dicvalue", "");
                    MDataTable dtKbtimex = ma.Select("diccode = 'kbtimex' ") ?? new MDataTable();
                    kbtimex = dtKbtimex.Rows[0].Get<string>("dicvalue", "");
                    MDataTable dtKbmb = ma.Select("diccode = 'kbmb' ") ?? new MDataTable();
                    kbmb = dtKbmb.Rows[0].Get<string>("dicvalue", "");
                    MDataTable dtKbmbx = ma.Select("diccode = 'kbmbx' ") ?? new MDataTable();
                    kbmbx = dtKbmbx.Rows[0].Get<string>("dicvalue", "");
                    // The kb templates and times get the same date substitution and date prefix as
                    // the cb ones, so all six configured send times become absolute moments of
                    // today.
                    kbmb = kbmb.Replace("{date}", date2);
                    kbmbx = kbmbx.Replace("{date}", date2);
                    kbtime = System.DateTime.Now.ToString("yyyy-MM-dd") + " " + kbtime;
                    kbtimex = System.DateTime.Now.ToString("yyyy-MM-dd") + " " + kbtimex;

                }
                // Today's calendar rows decide the timetable. The class-day query and the holiday
                // query run independently, so a date with both kinds of row runs both blocks, and
                // a date with neither runs no timetable but still reaches the final two sends.
                using (MAction ma1 = new MAction("report_teaching_calendar", con))
                {
                    // The date filter is built as yyyy-MM-dd text, so teachingdate must compare
                    // equal to that text for today's row to be found.
                    MDataTable dtSchoolDay = ma1.Select("IsClasses = '开课' and teachingdate='" + System.DateTime.Now.ToString("yyyy-MM-dd") + "' ") ?? new MDataTable();
                    if (dtSchoolDay.Rows.Count > 0)
                    {
                        // In this 10:00 window the day-list text from GetDayList with argument 0
                        // is built and then sent with DoSentAllDayReport to a single group.
                        if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 09:59:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 10:01:00"))
                        {
                            try
                            {
                                // The loop adds the message of every row except the last, with no
                                // separator, then a newline and the last row. With four rows the
                                // text is rows 0, 1 and 2 joined, a newline, then row 3. With one
                                // row the loop adds nothing, and the text is a newline followed by
                                // row 0.
                                MDataTable dt = GetDayList(con, 0) ?? new MDataTable();
                                int ii = 1;
                                string MSG = string.Empty;
                                int rowcount = dt.Rows.Count;
                                foreach (MDataRow dr in dt.Rows)
                                {
                                    if (rowcount == ii)
                                    {
                                        break;
                                    }
                                    MSG += (dr.Get<string>("message", "")) + "";
                                    ii += 1;
                                }
                                string MSG2 = string.Empty;
                                // On an empty table rowcount is 0, so this index is -1 and throws;
                                // the catch logs it, and no text is sent for this window.
                                MSG2 += dt.Rows[rowcount - 1].Get<string>("message", "");
                                MSG += "\n" + MSG2;
                                // DoSentAllDayReport receives the connection, a fixed second
                                // argument, the assembled text and a group name; every day-list
                                // send in this method uses the same recipient and group.
                                DoSentAllDayReport(con, "13900000000", MSG, "因病数据报送群");
                            }
                            catch (Exception ex)
                            {
                                // The log line starts with the current time and a label naming the
                                // 10:00 slot, so entries from different windows can be told apart.
                                LogHelper.WriteLog(System.DateTime.Now.ToString() + "10：00短信报错：" + ex.ToString());
                            }
                        }
                        // The 15:00 window repeats the 10:00 assembly with the same GetDayList
                        // argument. MSG2 is assigned here rather than appended to, which gives the
                        // same text because it starts empty.
                        if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 14:59:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 15:01:00"))
                        {
                            try
                            {
                                MDataTable dt = GetDayList(con, 0) ?? new MDataTable();
                                int ii = 1;
                                string MSG = string.Empty;
                                int rowcount = dt.Rows.Count;
                                foreach (MDataRow dr in dt.Rows)
                                {
                                    if (rowcount == ii)
                                    {
                                        break;
                                    }
                                    MSG += (dr.Get<string>("message", "")) + "";
                                    ii += 1;
                                }
                                string MSG2 = string.Empty;
                                MSG2 = dt.Rows[rowcount - 1].Get<string>("message", "");
                                MSG += "\n" + MSG2;
                                DoSentAllDayReport(con, "13900000000", MSG, "因病数据报送群");
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteLog(System.DateTime.Now.ToString() + "15：00短信报错：" + ex.ToString());
                            }
                        }
                        // The 16:30 window uses GetDayList with argument 5 and a different split:
                        // the last two rows go after the newline instead of one.
                        if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:29:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:31:00"))
                        {
                            try
                            {
                                // The loop stops when ii reaches rowcount - 1, so the first
                                // rowcount - 2 rows come before the newline and the last two rows
                                // are joined after it. With five rows the text is rows 0, 1 and 2,
                                // a newline, then rows 3 and 4. With fewer than two rows, rowcount
                                // - 2 is negative, the indexer throws, and the catch logs it.
                                MDataTable dt = GetDayList(con, 5) ?? new MDataTable();
                                int ii = 1;
                                string MSG = string.Empty;
                                int rowcount = dt.Rows.Count;
                                foreach (MDataRow dr in dt.Rows)
                                {
                                    if ((rowcount - 1) == ii)
                                    {
                                        break;
                                    }
                                    MSG += (dr.Get<string>("message", "")) + "";
                                    ii += 1;
                                }
                                string MSG2 = string.Empty;
                                MSG2 = dt.Rows[rowcount - 2].Get<string>("message", "") + dt.Rows[rowcount - 1].Get<string>("message", "");
                                MSG += "\n" + MSG2;
                                DoSentAllDayReport(con, "13900000000", MSG, "因病数据报送群");
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteLog(System.DateTime.Now.ToString() + "16：30短信报错：" + ex.ToString());
                            }
                        }
                        // From here each window calls GetListData with a numeric code and a
                        // comma-separated list of group names; the codes and names are passed
                        // through unchanged.
                        if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 09:14:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 09:16:00"))
                        {
                            try
                            {
                                GetListData(9, "因病直报教育技术群,数据报送侦探队");
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteLog(System.DateTime.Now.ToString() + "09：15上报统计报错：" + ex.ToString());
                            }
                        }
                        // At 09:30 code 9 runs again, followed by code 1, for the same two groups.
                        // Both calls share one try, so if the first throws, the second is skipped
                        // for this tick.
                        if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 09:29:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 09:31:00"))
                        {
                            try
                            {
                                GetListData(9, "因病直报教育技术群,数据报送侦探队");
                                GetListData(1, "因病直报教育技术群,数据报送侦探队");
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteLog(System.DateTime.Now.ToString() + "09：30未上报统计+明细报错：" + ex.ToString());
                            }
                        }
                        // The 10:00 tick reaches this block after the day-list send above for the
                        // same window, so that group gets the day-list text first and then codes 9
                        // and 1.
                        if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 09:59:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 10:01:00"))
                        {
                            try
                            {
                                GetListData(9, "因病数据报送群");
                                GetListData(1, "因病数据报送群");
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteLog(System.DateTime.Now.ToString() + "10：00上报统计+明细报错：" + ex.ToString());
                            }
                        }



                        // The afternoon windows at 14:15, 14:30 and 15:00 use code 8, adding codes
                        // 3 and 1 as the day goes on. The first two go to the two-group list and
                        // the 15:00 one to the single group.
                        if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 14:14:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 14:16:00"))
                        {
                            try
                            {
                                GetListData(8, "因病直报教育技术群,数据报送侦探队");
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteLog(System.DateTime.Now.ToString() + "14：15打卡统计报错：" + ex.ToString());
                            }
                        }
                        if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 14:29:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 14:31:00"))
                        {
                            try
                            {
                                GetListData(8, "因病直报教育技术群,数据报送侦探队");
                                GetListData(3, "因病直报教育技术群,数据报送侦探队");
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteLog(System.DateTime.Now.ToString() + "14：30打卡统计+明细报错：" + ex.ToString());
                            }
                        }
                        // Three calls share one try, so a failure in code 8 also skips codes 3 and
                        // 1 for this tick, and a failure in code 3 skips code 1.
                        if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 14:59:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 15:01:00"))
                        {
                            try
                            {
                                GetListData(8, "因病数据报送群");
                                GetListData(3, "因病数据报送群");
                                GetListData(1, "因病数据报送群");
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteLog(System.DateTime.Now.ToString() + "15：00打卡统计+明细+上报明细报错：" + ex.ToString());
                            }
                        }

                        // At 16:30 the two-group list gets codes 3 and 1; the same tick also ran
                        // the argument-5 day-list send above and runs code 10 further down.
                        if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:29:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:31:00"))
                        {
                            try
                            {
                                GetListData(3, "因病直报教育技术群,数据报送侦探队");
                                GetListData(1, "因病直报教育技术群,数据报送侦探队");
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteLog(System.DateTime.Now.ToString() + "16：30打卡明细+上报明细报错：" + ex.ToString());
                            }
                        }
                        // These six letter sends check only a start time, so from the configured
                        // moment on, every qualifying tick of the day reaches the call. They are
                        // not in try blocks: an exception, including one from parsing a configured
                        // time, ends the pass and skips everything after it, including the holiday
                        // block and the final two sends.
                        if (System.DateTime.Now > System.Convert.ToDateTime(cbtime))
                        {
                            // Each send uses its own template: cbmb with cbtime, cbmbx with
                            // cbtimex, the 10 variants with each other, and kbmb and kbmbx with
                            // kbtime and kbtimex; schooltypenamex goes to all six.
                            DoCLetterAllSent(con, cbmb, schooltypenamex);
                        }
                        if (System.DateTime.Now > System.Convert.ToDateTime(cbtimex))
                        {
                            DoCLetterAllLeaderSent(con, cbmbx, schooltypenamex);
                        }
                        if (System.DateTime.Now > System.Convert.ToDateTime(cbtime10))
                        {
                            DoCLetterAllSent2(con, cbmb10, schooltypenamex);
                        }
                        if (System.DateTime.Now > System.Convert.ToDateTime(cbtimex10))
                        {
                            DoCLetterAllLeaderSent2(con, cbmbx10, schooltypenamex);
                        }
                        if (System.DateTime.Now > System.Convert.ToDateTime(kbtime))
                        {
                            DoCLetterAllSentK(con, kbmb, schooltypenamex);
                        }
                        if (System.DateTime.Now > System.Convert.ToDateTime(kbtimex))
                        {
                            DoCLetterAllLeaderSentK(con, kbmbx, schooltypenamex);
                        }
                        // DoClosedLoopTSent runs in the 10:00 window with the jiumessage text, and
                        // DoClosedLoopLSent in the 16:00 window with checkmessage. Like the letter
                        // sends they are unguarded, so a failure ends the pass.
                        if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 09:59:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 10:01:00"))
                        {
                            DoClosedLoopTSent(con, jiumessage);
                        }
                        if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 15:59:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:01:00"))
                        {
                            DoClosedLoopLSent(con, checkmessage);
                        }

                        // Code 10 runs at 12:30 and again at 16:30 for the two-group list; both
                        // windows log under the same label, so only the logged time shows which
                        // one failed.
                        if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 12:29:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 12:31:00"))
                        {
                            try
                            {
                                GetListData(10, "因病直报教育技术群,数据报送侦探队");
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteLog(System.DateTime.Now.ToString() + "闭环统计报错：" + ex.ToString());
                            }
                        }

                        if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:29:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:31:00"))
                        {
                            try
                            {
                                GetListData(10, "因病直报教育技术群,数据报送侦探队");
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteLog(System.DateTime.Now.ToString() + "闭环统计报错：" + ex.ToString());
                            }
                        }
                    }

                    // The holiday query uses the same MAction and the same date text as the
                    // class-day query; what runs on a holiday depends on ispressreport.
                    MDataTable dtHoliday = ma1.Select("IsClasses = '休假' and teachingdate='" + System.DateTime.Now.ToString("yyyy-MM-dd") + "' ") ?? new MDataTable();
                    if (dtHoliday.Rows.Count > 0)
                    {
                        // With ispressreport 1, a holiday follows the class-day timetable window
                        // for window, with the same GetDayList arguments, GetListData codes and
                        // group lists.
                        if (ispressreport == 1)
                        {
                            if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 09:59:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 10:01:00"))
                            {
                                try
                                {
                                    // Same assembly as on a class day: all rows but the last, a
                                    // newline, then the last row, sent to the single group.
                                    MDataTable dt = GetDayList(con, 0) ?? new MDataTable();
                                    int ii = 1;
                                    string MSG = string.Empty;
                                    int rowcount = dt.Rows.Count;
                                    foreach (MDataRow dr in dt.Rows)
                                    {
                                        if (rowcount == ii)
                                        {
                                            break;
                                        }
                                        MSG += (dr.Get<string>("message", "")) + "";
                                        ii += 1;
                                    }
                                    string MSG2 = string.Empty;
                                    MSG2 += dt.Rows[rowcount - 1].Get<string>("message", "");
                                    MSG += "\n" + MSG2;
                                    DoSentAllDayReport(con, "13900000000", MSG, "因病数据报送群");
                                }
                                catch (Exception ex)
                                {

                                    LogHelper.WriteLog(System.DateTime.Now.ToString() + "10：00短信报错：" + ex.ToString());
                                }
                            }
                            // The 15:00 holiday window mirrors the class-day one; an empty table
                            // again ends in a logged index error rather than a send.
                            if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 14:59:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 15:01:00"))
                            {
                                try
                                {
                                    MDataTable dt = GetDayList(con, 0) ?? new MDataTable();
                                    int ii = 1;
                                    string MSG = string.Empty;
                                    int rowcount = dt.Rows.Count;
                                    foreach (MDataRow dr in dt.Rows)
                                    {
                                        if (rowcount == ii)
                                        {
                                            break;
                                        }
                                        MSG += (dr.Get<string>("message", "")) + "";
                                        ii += 1;
                                    }
                                    string MSG2 = string.Empty;
                                    MSG2 = dt.Rows[rowcount - 1].Get<string>("message", "");
                                    MSG += "\n" + MSG2;
                                    DoSentAllDayReport(con, "13900000000", MSG, "因病数据报送群");
                                }
                                catch (Exception ex)
                                {

                                    LogHelper.WriteLog(System.DateTime.Now.ToString() + "15：00短信报错：" + ex.ToString());
                                }
                            }
                            if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:29:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:31:00"))
                            {
                                try
                                {
                                    // Argument 5 with the last-two-rows split, as on class days,
                                    // so at least two rows are needed for any text to be sent.
                                    MDataTable dt = GetDayList(con, 5) ?? new MDataTable();
                                    int ii = 1;
                                    string MSG = string.Empty;
                                    int rowcount = dt.Rows.Count;
                                    foreach (MDataRow dr in dt.Rows)
                                    {
                                        if ((rowcount - 1) == ii)
                                        {
                                            break;
                                        }
                                        MSG += (dr.Get<string>("message", "")) + "";
                                        ii += 1;
                                    }
                                    string MSG2 = string.Empty;
                                    MSG2 = dt.Rows[rowcount - 2].Get<string>("message", "") + dt.Rows[rowcount - 1].Get<string>("message", "");
                                    MSG += "\n" + MSG2;
                                    DoSentAllDayReport(con, "13900000000", MSG, "因病数据报送群");
                                }
                                catch (Exception ex)
                                {

                                    LogHelper.WriteLog(System.DateTime.Now.ToString() + "16：30短信报错：" + ex.ToString());
                                }
                            }
                            // The GetListData windows from 09:15 to 16:30 match the class-day list
                            // exactly, including which windows put several codes in one try.
                            if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 09:14:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 09:16:00"))
                            {
                                try
                                {
                                    GetListData(9, "因病直报教育技术群,数据报送侦探队");
                                }
                                catch (Exception ex)
                                {

                                    LogHelper.WriteLog(System.DateTime.Now.ToString() + "09：15上报统计报错：" + ex.ToString());
                                }
                            }
                            if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 09:29:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 09:31:00"))
                            {
                                try
                                {
                                    GetListData(9, "因病直报教育技术群,数据报送侦探队");
                                    GetListData(1, "因病直报教育技术群,数据报送侦探队");
                                }
                                catch (Exception ex)
                                {

                                    LogHelper.WriteLog(System.DateTime.Now.ToString() + "09：30未上报统计+明细报错：" + ex.ToString());
                                }
                            }
                            if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 09:59:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 10:01:00"))
                            {
                                try
                                {
                                    GetListData(9, "因病数据报送群");
                                    GetListData(1, "因病数据报送群");
                                }
                                catch (Exception ex)
                                {

                                    LogHelper.WriteLog(System.DateTime.Now.ToString() + "10：00上报统计+明细报错：" + ex.ToString());
                                }
                            }
                            if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 14:14:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 14:16:00"))
                            {
                                try
                                {
                                    GetListData(8, "因病直报教育技术群,数据报送侦探队");
                                }
                                catch (Exception ex)
                                {

                                    LogHelper.WriteLog(System.DateTime.Now.ToString() + "14：15打卡统计报错：" + ex.ToString());
                                }
                            }
                            if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 14:29:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 14:31:00"))
                            {
                                try
                                {
                                    GetListData(8, "因病直报教育技术群,数据报送侦探队");
                                    GetListData(3, "因病直报教育技术群,数据报送侦探队");
                                }
                                catch (Exception ex)
                                {

                                    LogHelper.WriteLog(System.DateTime.Now.ToString() + "14：30打卡统计+明细报错：" + ex.ToString());
                                }
                            }
                            if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 14:59:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 15:01:00"))
                            {
                                try
                                {
                                    GetListData(8, "因病数据报送群");
                                    GetListData(3, "因病数据报送群");
                                    GetListData(1, "因病数据报送群");
                                }
                                catch (Exception ex)
                                {

                                    LogHelper.WriteLog(System.DateTime.Now.ToString() + "15：00打卡统计+明细+上报明细报错：" + ex.ToString());
                                }
                            }
                            if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:29:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:31:00"))
                            {
                                try
                                {
                                    GetListData(3, "因病直报教育技术群,数据报送侦探队");
                                    GetListData(1, "因病直报教育技术群,数据报送侦探队");
                                }
                                catch (Exception ex)
                                {

                                    LogHelper.WriteLog(System.DateTime.Now.ToString() + "16：30打卡明细+上报明细报错：" + ex.ToString());
                                }
                            }
                            // Under flag 1 the holiday letter sends also check only start times,
                            // so they keep firing on every qualifying tick after their configured
                            // times.
                            if (System.DateTime.Now > System.Convert.ToDateTime(cbtime))
                            {
                                DoCLetterAllSent(con, cbmb, schooltypenamex);
                            }
                            if (System.DateTime.Now > System.Convert.ToDateTime(cbtimex))
                            {
                                DoCLetterAllLeaderSent(con, cbmbx, schooltypenamex);
                            }
                            if (System.DateTime.Now > System.Convert.ToDateTime(cbtime10))
                            {
                                DoCLetterAllSent2(con, cbmb10, schooltypenamex);
                            }
                            if (System.DateTime.Now > System.Convert.ToDateTime(cbtimex10))
                            {
                                DoCLetterAllLeaderSent2(con, cbmbx10, schooltypenamex);
                            }
                            if (System.DateTime.Now > System.Convert.ToDateTime(kbtime))
                            {
                                DoCLetterAllSentK(con, kbmb, schooltypenamex);
                            }
                            if (System.DateTime.Now > System.Convert.ToDateTime(kbtimex))
                            {
                                DoCLetterAllLeaderSentK(con, kbmbx, schooltypenamex);
                            }
                            // The closed-loop sends keep their 10:00 and 16:00 windows and their
                            // templates on holidays under flag 1.
                            if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 09:59:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 10:01:00"))
                            {
                                DoClosedLoopTSent(con, jiumessage);
                            }
                            if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 15:59:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:01:00"))
                            {
                                DoClosedLoopLSent(con, checkmessage);
                            }

                            // The two code-10 windows at 12:30 and 16:30 close the flag-1 holiday
                            // timetable, just as they close the class-day one.
                            if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 12:29:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 12:31:00"))
                            {
                                try
                                {
                                    GetListData(10, "因病直报教育技术群,数据报送侦探队");
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.WriteLog(System.DateTime.Now.ToString() + "闭环统计报错：" + ex.ToString());
                                }
                            }

                            if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:29:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:31:00"))
                            {
                                try
                                {
                                    GetListData(10, "因病直报教育技术群,数据报送侦探队");
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.WriteLog(System.DateTime.Now.ToString() + "闭环统计报错：" + ex.ToString());
                                }
                            }
                        }
                        else if (ispressreport == 2)
                        {
                            // With ispressreport 2, the weekday test separates Monday to Friday
                            // from the weekend. DayOfWeek numbers Sunday as 0 and Saturday as 6,
                            // so both weekend days fall outside the range and take the else
                            // branch.
                            if (System.DateTime.Now.DayOfWeek >= DayOfWeek.Monday && System.DateTime.Now.DayOfWeek <= DayOfWeek.Friday)
                            {
                                // Weekday holidays send the day-list text only at 16:30, built
                                // from GetDayList with argument 7 and the last-two-rows split.
                                if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:29:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:31:00"))
                                {
                                    try
                                    {
                                        // As with argument 5, at least two rows are needed. With
                                        // three rows the text is row 0, a newline, then rows 1 and
                                        // 2 joined.
                                        MDataTable dt = GetDayList(con, 7) ?? new MDataTable();
                                        int ii = 1;
                                        string MSG = string.Empty;
                                        int rowcount = dt.Rows.Count;
                                        foreach (MDataRow dr in dt.Rows)
                                        {
                                            if ((rowcount - 1) == ii)
                                            {
                                                break;
                                            }
                                            MSG += (dr.Get<string>("message", "")) + "";
                                            ii += 1;
                                        }
                                        string MSG2 = string.Empty;
                                        MSG2 = dt.Rows[rowcount - 2].Get<string>("message", "") + dt.Rows[rowcount - 1].Get<string>("message", "");
                                        MSG += "\n" + MSG2;
                                        DoSentAllDayReport(con, "13900000000", MSG, "因病数据报送群");
                                    }
                                    catch (Exception ex)
                                    {
                                        LogHelper.WriteLog(System.DateTime.Now.ToString() + "16：30短信报错：" + ex.ToString());
                                    }
                                }
                                // Only the cbtime letter is sent on weekday holidays; the other
                                // five letter sends are never reached under this flag.
                                if (System.DateTime.Now > System.Convert.ToDateTime(cbtime))
                                {
                                    DoCLetterAllSent(con, cbmb, schooltypenamex);
                                }
                                if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 09:59:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 10:01:00"))
                                {
                                    DoClosedLoopTSent(con, jiumessage);
                                }
                                if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 15:59:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:01:00"))
                                {
                                    DoClosedLoopLSent(con, checkmessage);
                                }

                                // At 12:30 codes 9 and 10 share one try, so a failure in code 9
                                // skips code 10 for this tick; at 16:30 codes 10 and 1 share
                                // another.
                                if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 12:29:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 12:31:00"))
                                {
                                    try
                                    {
                                        GetListData(9, "因病直报教育技术群,数据报送侦探队");
                                        GetListData(10, "因病直报教育技术群,数据报送侦探队");
                                    }
                                    catch (Exception ex)
                                    {
                                        LogHelper.WriteLog(System.DateTime.Now.ToString() + "12：30上报统计报错：" + ex.ToString());
                                    }
                                }
                                // This window comes after the day-list send in the same tick, so
                                // the 16:30 tick runs both.
                                if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:29:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:31:00"))
                                {
                                    try
                                    {
                                        GetListData(10, "因病直报教育技术群,数据报送侦探队");
                                        GetListData(1, "因病直报教育技术群,数据报送侦探队");
                                    }
                                    catch (Exception ex)
                                    {

                                        LogHelper.WriteLog(System.DateTime.Now.ToString() + "16：30打卡明细+上报明细报错：" + ex.ToString());
                                    }
                                }
                            }

                            else
                            {
                                // The weekend window opens at 16:29:29 instead of 16:29:59, but
                                // the minute filter lets only the 16:30 tick through, so the
                                // effect is the same.
                                if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:29:29") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:31:00"))
                                {
                                    try
                                    {
                                        MDataTable dt = GetDayList(con, 7) ?? new MDataTable();
                                        int ii = 1;
                                        string MSG = string.Empty;
                                        int rowcount = dt.Rows.Count;
                                        foreach (MDataRow dr in dt.Rows)
                                        {
                                            if ((rowcount - 1) == ii)
                                            {
                                                break;
                                            }
                                            MSG += (dr.Get<string>("message", "")) + "";
                                            ii += 1;
                                        }
                                        string MSG2 = string.Empty;
                                        MSG2 = dt.Rows[rowcount - 2].Get<string>("message", "") + dt.Rows[rowcount - 1].Get<string>("message", "");
                                        MSG += "\n" + MSG2;
                                        DoSentAllDayReport(con, "13900000000", MSG, "因病数据报送群");
                                    }
                                    catch (Exception ex)
                                    {
                                        LogHelper.WriteLog(System.DateTime.Now.ToString() + "16：30短信报错：" + ex.ToString());
                                    }
                                }
                                // Weekend holidays keep the two closed-loop sends and code 10 at
                                // 12:30 and 16:30, but have no letter sends and no codes 1, 3, 8
                                // or 9.
                                if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 09:59:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 10:01:00"))
                                {
                                    DoClosedLoopTSent(con, jiumessage);
                                }
                                if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 15:59:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:01:00"))
                                {
                                    DoClosedLoopLSent(con, checkmessage);
                                }

                                // Each code-10 window has its own try, so a failure at 12:30 does
                                // not affect the 16:30 run.
                                if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 12:29:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 12:31:00"))
                                {
                                    try
                                    {
                                        GetListData(10, "因病直报教育技术群,数据报送侦探队");
                                    }
                                    catch (Exception ex)
                                    {
                                        LogHelper.WriteLog(System.DateTime.Now.ToString() + "闭环统计报错：" + ex.ToString());
                                    }
                                }
                                if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:29:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:31:00"))
                                {
                                    try
                                    {
                                        GetListData(10, "因病直报教育技术群,数据报送侦探队");
                                    }
                                    catch (Exception ex)
                                    {
                                        LogHelper.WriteLog(System.DateTime.Now.ToString() + "闭环统计报错：" + ex.ToString());
                                    }
                                }
                            }
                        }
                        else if (ispressreport == 3)
                        {
                            // With ispressreport 3, a holiday sends only the cbtime and cbtime10
                            // letters, each from its configured time on, with no day-list text,
                            // reports or closed-loop sends.
                            if (System.DateTime.Now > System.Convert.ToDateTime(cbtime))
                            {
                                DoCLetterAllSent(con, cbmb, schooltypenamex);
                            }
                            if (System.DateTime.Now > System.Convert.ToDateTime(cbtime10))
                            {
                                DoCLetterAllSent2(con, cbmb10, schooltypenamex);
                            }
                        }
                        else
                        {
                            // Any other flag value, including the default 0 from an empty
                            // report_configure, sends only the 16:30 day-list text from GetDayList
                            // with argument 7. The wider 16:29:29 start still matches only the
                            // 16:30 tick.
                            if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:29:29") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:31:00"))
                            {
                                try
                                {
                                    // Fewer than two rows make the tail index negative; the catch
                                    // then logs the error under the 16:30 label.
                                    MDataTable dt = GetDayList(con, 7) ?? new MDataTable();
                                    int ii = 1;
                                    string MSG = string.Empty;
                                    int rowcount = dt.Rows.Count;
                                    foreach (MDataRow dr in dt.Rows)
                                    {
                                        if ((rowcount - 1) == ii)
                                        {
                                            break;
                                        }
                                        MSG += (dr.Get<string>("message", "")) + "";
                                        ii += 1;
                                    }
                                    string MSG2 = string.Empty;
                                    MSG2 = dt.Rows[rowcount - 2].Get<string>("message", "") + dt.Rows[rowcount - 1].Get<string>("message", "");
                                    MSG += "\n" + MSG2;
                                    DoSentAllDayReport(con, "13900000000", MSG, "因病数据报送群");
                                }
                                catch (Exception ex)
                                {

                                    LogHelper.WriteLog(System.DateTime.Now.ToString() + "16：30短信报错：" + ex.ToString());
                                }
                            }
                        }
                    }
                }
                // These two run on every tick that passes the minute filter, after the calendar
                // blocks and whatever the calendar says, unless an unguarded send above has
                // already thrown. curphone and miaomessage come from the dictionary lookups.
                seleseedling();
                DoQLetterAllSent(con, curphone, miaomessage);
            }
        }
    }
}
