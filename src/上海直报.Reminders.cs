/*
 * Sends the daily SMS reminders that push schools to file their attendance report, and reschedules
 * a polling timer after a background run. Each of the three reminder methods first checks
 * Report_PhoneMessage for a row with its own title suffix created today, so each kind runs at most
 * once per day. It then computes each school's report status from four report tables, keeps the
 * schools still at '未报', and writes one Report_PhoneMessage_detail row per school. Next it sends
 * the text through the SMS gateway in batches of up to 100 numbers, and finally inserts one
 * Report_PhoneMessage master row. All database writes share one MAction transaction that is rolled
 * back and logged on any failure.
 */
using Adf.Core.Entity;
using Adf.Core.Util;
using CYQ.Data;
using System;
using CYQ.Data.Table;
using System.Data;
using CYQ.Data.Tool;
using System.Security.Cryptography;
using System.Text;
using CYQ.Data.Cache;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;

namespace CompanyServer
{
    public partial class 上海直报 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Runs when the background work finishes. It turns timer1 back on and moves the next
        /// scheduled time forward by 执行间隔 seconds.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            this.timer1.Enabled = true;
            // The step is added to the previous scheduled time, not to DateTime.Now. For example,
            // 10:00:00 plus 300 gives 10:05:00, even if the work ended at 10:02.
            nextDatetime = nextDatetime.AddSeconds(执行间隔);
        }
        #region 催报发送短信消息
        /// <summary>
        /// Sends the reminder to each unreported school's ContactsPhone. message is the SMS text.
        /// schooltypenamex is an optional comma-separated list of SchoolTypeName values. Exceptions
        /// are caught and logged, not thrown to the caller.
        /// </summary>
        public void DoCLetterAllSent(string conn, string message, string schooltypenamex)
        {
            ExeMsgInfo _ExeMsgInfo = new ExeMsgInfo();
            // dateString is the full current timestamp used in the status CASE. dateString1 is
            // today's date, used to match each report table's date column and the once-per-day
            // guard.
            string dateString = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string dateString1 = DateTime.Now.ToString("yyyy-MM-dd");
            using (MAction ma = new MAction("Report_PhoneMessage", conn))
            {
                // Clears the shared cache field before reading, so the existence check and the
                // selects below run against the database on every call.
                cache.Clear();
                // This is the daily guard. CONVERT style 23 gives yyyy-mm-dd, so it compares with
                // dateString1. The leading % matches the yyyyMMddHHmmss prefix written into title
                // further down. The "2" version's titles do not match this pattern, so both kinds
                // can run on the same day.
                if (!ma.Exists("title like '%催报自动群发(填报人员)' and CONVERT(varchar(100),CreateDate,23)='" + dateString1 + "'"))
                {
                    // The transaction opened here covers every detail and master insert. Any throw
                    // inside the try reaches the catch below and is rolled back.
                    ma.BeginTransation();
                    try
                    {
                        ma.ResetTable("adf_datadic");
                        // Reads the 'curgrade' entry from adf_datadic. If the row is missing,
                        // Rows[0] throws, so the whole run is rolled back and logged.
                        string gradex = ma.Select("diccode = 'curgrade'").Rows[0].Get<string>("dicvalue", "");

                        string studenttablewhere = string.Empty;
                        // An empty grade setting leaves studenttablewhere empty, so the status
                        // query covers every school.
                        if (!string.IsNullOrEmpty(gradex))
                        {
                            string[] gradearr = gradex.Split(',');
                            string gradearrwhere = string.Empty;
                            int intx = 0;
                            foreach (var itemx in gradearr)
                            {
                                // The first term has no leading " or ". For example, "1,2" becomes
                                // grade like '%1%' or grade like '%2%'.
                                if (intx == 0)
                                {
                                    gradearrwhere += "grade like '%" + itemx.Replace("'", "''") + "%'";
                                }
                                else
                                {
                                    gradearrwhere += " or grade like '%" + itemx.Replace("'", "''") + "%'";
                                }
                                intx++;
                            }
                            // Restricts schools to those that have at least one report_student row
                            // whose grade matches any configured term.
                            studenttablewhere = " where a000.SchoolCode in(select schoolcode from report_student where (" + gradearrwhere + ")  group by schoolcode)";
                        }
                        // Builds one row per school joined to its community. Subquery a003
                        // combines four sources for today: no-absence filings of the given type,
                        // absences, suspensions with the given IsClasses value, and emergencies.
                        // It then keeps the largest count and the earliest CreateDate per school.
                        // A missing or zero count gives '未报'. A count whose earliest CreateDate is
                        // at or before dateString gives '已报'. Anything else gives '未及时报告'.
                        string sql = @"   select   a000.SchoolCode,a000.CountyName,a000.CommunityName, a000.isDirectly, 
             dbo.report_community.CommunityName as CommunityNames,a000.SchoolName,a000.SchoolTypeName,a000.Contacts,a000.ContactsPhone,
             a000.SchoolNumber,a003.OkCode,a003.CreateDate, CASE ISNULL(a003.OkCode,0) when 0 THEN '未报'  ELSE  
              CASE   WHEN datediff(SECOND,a003.CreateDate,'" + dateString + @"')>=0 THEN '已报' ELSE '未及时报告' END  END   as  ReportStatus 
             from  report_school  a000   inner join report_community 
            on report_community.CommunityCode=a000.CommunityName
            left join  (
            select max(OkCode)OkCode,SchoolCode,Min(CreateDate)CreateDate from(
            select  OkCode,SchoolCode,CreateDate from (select   
            COUNT(NoAbsenceId) as OkCode,SchoolCode,min(CreateDate) as CreateDate from  report_noabsence a001   where TianBiaoDate='" + dateString1 + @"'   
            and WuRenLeiXing='无人缺课'  group by SchoolCode
            union all 
            select   COUNT(AbsenceCode) as OkCode,SchoolCode,min(CreateDate) as CreateDate  from  report_student_absence 
             where AbsenceDate='" + dateString1 + @"'    group by SchoolCode
            union all 
            select    COUNT(SuspensionId) as OkCode,SchoolCode,min(CreateDate) as CreateDate  from  report_suspension 
             where SuspnDate='" + dateString1 + @"'  and IsClasses='停课'  group by SchoolCode
             union all 
            select    COUNT(EmergencyId)  as OkCode ,SchoolCode,min(CreateDate) as CreateDate  from  report_emergency  
            where  CONVERT(varchar(10), report_emergency.CreateDate, 20)='" + dateString1 + @"'  group by SchoolCode) a002
            )s001 group by SchoolCode 
                          ) a003  on  a003.SchoolCode=a000.SchoolCode " + studenttablewhere + @"";
                        string schooltypewhere = string.Empty;
                        if (!string.IsNullOrEmpty(schooltypenamex))
                        {
                            // Turns "A,B" into " and SchoolTypeName in('A','B')". Quotes are
                            // doubled first so that a value cannot close the literal.
                            schooltypewhere = " and SchoolTypeName in('" + schooltypenamex.Replace("'", "''").Replace(",", "','") + "')";
                        }
                        string contactmessage = message;
                        // Makes the composed statement the MAction source, so the Select that
                        // follows filters its result rows instead of a table.
                        ma.ResetTable(sql);
                        // Keeps only schools whose computed status is '未报', optionally narrowed to
                        // the requested school types.
                        MDataTable MDT = ma.Select("reportstatus='未报'" + schooltypewhere);
                        // One GUID links the master row to all of its detail rows through
                        // MessageCode.
                        string messageCode = Guid.NewGuid().ToString();
                        //获取schoolcode arr
                        string schoolcodearr = string.Empty;
                        // Collects the unreported school codes as a comma-separated string. It is
                        // stored later in SchoolCodeArr and also drives the re-query below.
                        foreach (var item in MDT.Rows)
                        {
                            schoolcodearr += item.Get<string>("SchoolCode", "") + ",";
                        }
                        if (!string.IsNullOrEmpty(schoolcodearr))
                        {
                            schoolcodearr = schoolcodearr.TrimEnd(',');
                        }
                        // Switches back to report_school to load full school rows. The status
                        // query does not return CityName or any leader phone column, and the
                        // detail rows need them.
                        ma.ResetTable("report_school");
                        MDataTable mdt = new MDataTable();
                        string strcode = string.Empty;
                        if (string.IsNullOrEmpty(schoolcodearr))
                        {
                            strcode = "''";
                        }
                        // Wraps each code in quotes. For example, "S1,S2" becomes "'S1','S2'," and
                        // the trailing comma is trimmed below.
                        foreach (var item in schoolcodearr.Split(','))
                        {
                            strcode += "'" + item.Replace("'", "''") + "',";
                        }


                        if (!string.IsNullOrEmpty(strcode))
                        {
                            strcode = strcode.TrimEnd(',');
                        }
                        string strschool = " schoolcode in (" + strcode + ")";

                        // If Select returns null, the empty table created above is kept, so the
                        // loop below simply does not run.
                        mdt = ma.Select(strschool) ?? mdt;


                        string pnumber = string.Empty;
                        int n = 0;
                        //先来个sms表插入数据
                        foreach (var item in mdt.Rows)
                        {

                            // ResetTable is called for each school because the same MAction later
                            // switches to the master table. Every school gets a detail row,
                            // whether or not its phone passes validation.
                            ma.ResetTable("Report_PhoneMessage_detail");
                            ma.Set("MessageDetailCode", Guid.NewGuid().ToString());
                            ma.Set("MessageCode", messageCode);
                            ma.Set("SendCommunityCode", item.Get<string>("CommunityName", ""));
                            ma.Set("SendCityName", item.Get<string>("CityName", ""));
                            ma.Set("SendCountyName", item.Get<string>("CountyName", ""));
                            ma.Set("SchoolCode", item.Get<string>("SchoolCode", ""));
                            // The phone number is recorded on the detail row as-is. Only numbers
                            // that pass CheckPhoneIsAble are added to the send list.
                            string currentphone = item.Get<string>("ContactsPhone", "");
                            ma.Set("PhoneNumber", currentphone);
                            if (CheckPhoneIsAble(currentphone))
                            {
                                // n counts only valid numbers. Every 100th number is followed by
                                // '|' instead of ','. So 250 numbers form groups of 100, 100 and
                                // 50, separated by '|', with commas inside each group.
                                if (++n % 100 == 0)
                                {
                                    pnumber += currentphone + "|";
                                }
                                else
                                {
                                    pnumber += currentphone + ",";
                                }
                            }


                            // A failed detail insert rolls back and throws. The outer catch then
                            // logs the error and rolls back again.
                            if (!ma.Insert())
                            {
                                ma.RollBack();
                                throw new Exception("短信记录保存失败");
                            }
                        }
                        // After all detail rows are written, the master row is prepared on the
                        // same transaction. Its fields are set now but inserted only after the
                        // gateway calls.
                        ma.ResetTable("Report_PhoneMessage");
                        ma.Set("MessageCode", messageCode);
                        ma.Set("CreateDate", DateTime.Now);
                        ma.Set("CreateUserCode", "admin");
                        // The timestamp prefix plus the fixed suffix is the value the daily
                        // guard's LIKE pattern matches on the next call.
                        ma.Set("title", DateTime.Now.ToString("yyyyMMddHHmmss") + "催报自动群发(填报人员)");
                        ma.Set("message", contactmessage);
                        ma.Set("SchoolCodeArr", schoolcodearr);
                        ma.Set("lettertype", 0);
                        //2发送短信时间
                        if (!string.IsNullOrEmpty(pnumber))
                        {

                            // Removes the final separator. With exactly 200 numbers the string
                            // ends in '|', and trimming it avoids an empty third batch.
                            pnumber = pnumber.TrimEnd(',', '|');

                            // The text is URL-encoded with Encoding.Default, the system's ANSI
                            // code page, before it is put into the query string.
                            string message1 = System.Web.HttpUtility.UrlEncode(contactmessage, System.Text.Encoding.Default);

                            // Sends one gateway request per '|' group. Each request carries up to
                            // 100 comma-separated numbers in destAddr.
                            for (int i = 0; i < pnumber.Split('|').Length; i++)
                            {
                                // The credentials, number group and encoded text are passed as
                                // query parameters. reqReport=true is sent with every batch.
                                string param = "username=" + SmsUsername + "&password=" + SmsPassword + "&destAddr=" + pnumber.Split('|')[i] + "&content=" + message1 + "&reqReport=true";

                                Root root = new Root();
                                string jsonResult = string.Empty;
                                try
                                {
                                    // HttpGet calls the gateway's SendSmsMessage endpoint. The
                                    // reply is expected to be JSON that maps to Root.
                                    jsonResult = HttpGet(SmsGateway + "/api/http/SendSmsMessage", param);
                                    root = Newtonsoft.Json.JsonConvert.DeserializeObject<Root>(jsonResult);
                                    //插入消息模板中
                                    ma.Set("batchId", root.batchId);
                                    ma.Set("code", root.code);
                                }
                                catch (Exception)
                                {
                                    // If the request or the deserialization throws, ReadRoot gets
                                    // a second attempt at parsing the raw reply. If HttpGet itself
                                    // threw, jsonResult is still empty.
                                    root = ReadRoot(jsonResult);
                                    if (root == null)
                                    {
                                        ma.Set("batchId", "");
                                        // When no result can be read, the row records an empty
                                        // batchId and code 400. The send loop continues with the
                                        // next batch.
                                        ma.Set("code", 400);
                                    }
                                    else
                                    {
                                        //插入消息模板中
                                        ma.Set("batchId", root.batchId);
                                        ma.Set("code", root.code);
                                    }

                                }
                            }
                        }

                        // The master row is inserted after the gateway calls. A failure here rolls
                        // back the database rows, but it does not recall texts the gateway has
                        // already accepted.
                        if (!ma.Insert())
                        {
                            ma.RollBack();
                            throw new Exception("短信记录保存失败");
                        }
                    }
                    catch (Exception _err)
                    {
                        // Every failure path ends here: database error, missing dictionary row, or
                        // failed insert. The error is only logged, and the method returns
                        // normally.
                        ma.RollBack();
                        _ExeMsgInfo.RetValue = _err.ToString();
                        _ExeMsgInfo.RetStatus = 400;
                        LogHelper.WriteLog(DateTime.Now.ToString() + "催报自动群发(填报人员)报错：" + _err.ToString());
                    }
                    finally
                    {
                        // Always ends the transaction opened above. On the success path the detail
                        // and master rows are committed at this point.
                        ma.EndTransation();
                    }
                }
            }
        }
        /// <summary>
        /// Same flow as DoCLetterAllSent, with two differences. It texts the number in each
        /// school's LContactsPhone column, and it uses its own title suffix for the once-per-day
        /// guard.
        /// </summary>
        public void DoCLetterAllLeaderSent(string conn, string message, string schooltypenamex)
        {
            ExeMsgInfo _ExeMsgInfo = new ExeMsgInfo();
            string dateString = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string dateString1 = DateTime.Now.ToString("yyyy-MM-dd");
            using (MAction ma = new MAction("Report_PhoneMessage", conn))
            {
                cache.Clear();
                // This title suffix is separate from the staff reminder's suffix. The leader
                // reminder therefore has its own daily run regardless of whether the staff
                // reminder ran.
                if (!ma.Exists("title like '%催报自动群发(分管校级领导)' and CONVERT(varchar(100),CreateDate,23)='" + dateString1 + "'"))
                {
                    ma.BeginTransation();
                    try
                    {
                        ma.ResetTable("adf_datadic");
                        // The same 'curgrade' dictionary value limits schools by student grade. A
                        // missing row aborts the run through the catch below.
                        string gradex = ma.Select("diccode = 'curgrade'").Rows[0].Get<string>("dicvalue", "");

                        string studenttablewhere = string.Empty;
                        if (!string.IsNullOrEmpty(gradex))
                        {
                            string[] gradearr = gradex.Split(',');
                            string gradearrwhere = string.Empty;
                            int intx = 0;
                            foreach (var itemx in gradearr)
                            {
                                if (intx == 0)
                                {
                                    gradearrwhere += "grade like '%" + itemx.Replace("'", "''") + "%'";
                                }
                                else
                                {
                                    gradearrwhere += " or grade like '%" + itemx.Replace("'", "''") + "%'";
                                }
                                intx++;
                            }
                            studenttablewhere = " where a000.SchoolCode in(select schoolcode from report_student where (" + gradearrwhere + ")  group by schoolcode)";
                        }
                        // This is the same status query as in DoCLetterAllSent. A school is '未报'
                        // when none of the four report sources has a row for it today.
                        string sql = @"   select   a000.SchoolCode,a000.CountyName,a000.CommunityName, a000.isDirectly, 
             dbo.report_community.CommunityName as CommunityNames,a000.SchoolName,a000.SchoolTypeName,a000.Contacts,a000.ContactsPhone,
             a000.SchoolNumber,a003.OkCode,a003.CreateDate, CASE ISNULL(a003.OkCode,0) when 0 THEN '未报'  ELSE  
              CASE   WHEN datediff(SECOND,a003.CreateDate,'" + dateString + @"')>=0 THEN '已报' ELSE '未及时报告' END  END   as  ReportStatus 
             from  report_school  a000   inner join report_community 
            on report_community.CommunityCode=a000.CommunityName
            left join  (
            select max(OkCode)OkCode,SchoolCode,Min(CreateDate)CreateDate from(
            select  OkCode,SchoolCode,CreateDate from (select   
            COUNT(NoAbsenceId) as OkCode,SchoolCode,min(CreateDate) as CreateDate from  report_noabsence a001   where TianBiaoDate='" + dateString1 + @"'   
            and WuRenLeiXing='无人缺课'  group by SchoolCode
            union all 
            select   COUNT(AbsenceCode) as OkCode,SchoolCode,min(CreateDate) as CreateDate  from  report_student_absence 
             where AbsenceDate='" + dateString1 + @"'    group by SchoolCode
            union all 
            select    COUNT(SuspensionId) as OkCode,SchoolCode,min(CreateDate) as CreateDate  from  report_suspension 
             where SuspnDate='" + dateString1 + @"'  and IsClasses='停课'  group by SchoolCode
             union all 
            select    COUNT(EmergencyId)  as OkCode ,SchoolCode,min(CreateDate) as CreateDate  from  report_emergency  
            where  CONVERT(varchar(10), report_emergency.CreateDate, 20)='" + dateString1 + @"'  group by SchoolCode) a002  
            )s001 group by SchoolCode 
            ) a003  on  a003.SchoolCode=a000.SchoolCode " + studenttablewhere + @"";
                        string schooltypewhere = string.Empty;
                        if (!string.IsNullOrEmpty(schooltypenamex))
                        {
                            schooltypewhere = " and SchoolTypeName in('" + schooltypenamex.Replace("'", "''").Replace(",", "','") + "')";
                        }
                        string contactmessage = message;
                        ma.ResetTable(sql);
                        // The set of schools is the same as in the staff reminder. Only the phone
                        // column and the recorded title differ.
                        MDataTable MDT = ma.Select("reportstatus='未报'" + schooltypewhere);
                        string messageCode = Guid.NewGuid().ToString();
                        //获取schoolcode arr
                        string schoolcodearr = string.Empty;
                        foreach (var item in MDT.Rows)
                        {
                            schoolcodearr += item.Get<string>("SchoolCode", "") + ",";
                        }
                        if (!string.IsNullOrEmpty(schoolcodearr))
                        {
                            schoolcodearr = schoolcodearr.TrimEnd(',');
                        }
                        // report_school is re-queried because LContactsPhone is read from the full
                        // school row.
                        ma.ResetTable("report_school");
                        MDataTable mdt = new MDataTable();
                        string strcode = string.Empty;
                        if (string.IsNullOrEmpty(schoolcodearr))
                        {
                            strcode = "''";
                        }
                        foreach (var item in schoolcodearr.Split(','))
                        {
                            strcode += "'" + item.Replace("'", "''") + "',";
                        }

                        if (!string.IsNullOrEmpty(strcode))
                        {
                            strcode = strcode.TrimEnd(',');
                        }
                        string strschool = " schoolcode in (" + strcode + ")";

                        mdt = ma.Select(strschool) ?? mdt;


                        string pnumber = string.Empty;
                        int n = 0;
                        //先来个sms表插入数据
                        foreach (var item in mdt.Rows)
                        {

                            ma.ResetTable("Report_PhoneMessage_detail");
                            ma.Set("MessageDetailCode", Guid.NewGuid().ToString());
                            ma.Set("MessageCode", messageCode);
                            ma.Set("SendCommunityCode", item.Get<string>("CommunityName", ""));
                            ma.Set("SendCityName", item.Get<string>("CityName", ""));
                            ma.Set("SendCountyName", item.Get<string>("CountyName", ""));
                            ma.Set("SchoolCode", item.Get<string>("SchoolCode", ""));
                            // Reads LContactsPhone rather than ContactsPhone. This number is
                            // stored on the detail row and, if valid, added to the batches.
                            string currentphone = item.Get<string>("LContactsPhone", "");
                            ma.Set("PhoneNumber", currentphone);
                            if (CheckPhoneIsAble(currentphone))
                            {
                                // The batching is the same as before: groups of up to 100 valid
                                // numbers, separated by '|'.
                                if (++n % 100 == 0)
                                {
                                    pnumber += currentphone + "|";
                                }
                                else
                                {
                                    pnumber += currentphone + ",";
                                }
                            }


                            if (!ma.Insert())
                            {
                                ma.RollBack();
                                throw new Exception("短信记录保存失败");
                            }
                        }
                        // No lettertype value is set on this master row, unlike the two staff
                        // reminder methods.
                        ma.ResetTable("Report_PhoneMessage");
                        ma.Set("MessageCode", messageCode);
                        ma.Set("CreateDate", DateTime.Now);
                        ma.Set("CreateUserCode", "admin");
                        // This suffix is what the daily guard above searches for.
                        ma.Set("title", DateTime.Now.ToString("yyyyMMddHHmmss") + "催报自动群发(分管校级领导)");
                        ma.Set("message", contactmessage);
                        ma.Set("SchoolCodeArr", schoolcodearr);

                        //2发送短信时间
                        if (!string.IsNullOrEmpty(pnumber))
                        {

                            pnumber = pnumber.TrimEnd(',', '|');

                            string message1 = System.Web.HttpUtility.UrlEncode(contactmessage, System.Text.Encoding.Default);
                            // Each '|' group becomes one gateway call. The master row keeps the
                            // batchId and code of the last call.
                            for (int i = 0; i < pnumber.Split('|').Length; i++)
                            {
                                string param = "username=" + SmsUsername + "&password=" + SmsPassword + "&destAddr=" + pnumber.Split('|')[i] + "&content=" + message1 + "&reqReport=true";
                                Root root = new Root();
                                string jsonResult = string.Empty;
                                try
                                {
                                    jsonResult = HttpGet(SmsGateway + "/api/http/SendSmsMessage", param);
                                    root = Newtonsoft.Json.JsonConvert.DeserializeObject<Root>(jsonResult);
                                    //插入消息模板中
                                    ma.Set("batchId", root.batchId);
                                    ma.Set("code", root.code);
                                }
                                catch (Exception)
                                {
                                    // This is the fallback parse of the raw reply. A null result
                                    // is recorded as an empty batchId with code 400.
                                    root = ReadRoot(jsonResult);
                                    if (root == null)
                                    {
                                        ma.Set("batchId", "");
                                        ma.Set("code", 400);
                                    }
                                    else
                                    {
                                        //插入消息模板中
                                        ma.Set("batchId", root.batchId);
                                        ma.Set("code", root.code);
                                    }

                                }
                            }
                        }

                        // A failed master insert rolls back and throws. Texts already sent in the
                        // loop above stay sent.
                        if (!ma.Insert())
                        {
                            ma.RollBack();
                            throw new Exception("短信记录保存失败");
                        }
                    }
                    catch (Exception _err)
                    {
                        // The error is logged with the leader-reminder label, and the transaction
                        // is undone.
                        ma.RollBack();
                        _ExeMsgInfo.RetValue = _err.ToString();
                        _ExeMsgInfo.RetStatus = 400;
                        LogHelper.WriteLog(DateTime.Now.ToString() + "催报自动群发(分管校级领导)报错：" + _err.ToString());
                    }
                    finally
                    {
                        // Closes the transaction on every path.
                        ma.EndTransation();
                    }
                }
            }
        }

        //第二批催报
        public void DoCLetterAllSent2(string conn, string message, string schooltypenamex)
        {
            // This is a second daily staff reminder, identical to DoCLetterAllSent except for the
            // title suffix. That suffix gives it its own once-per-day guard, so it can run later
            // on the same day as the first one.
            ExeMsgInfo _ExeMsgInfo = new ExeMsgInfo();
            string dateString = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string dateString1 = DateTime.Now.ToString("yyyy-MM-dd");
            using (MAction ma = new MAction("Report_PhoneMessage", conn))
            {
                cache.Clear();
                // The '2' in the suffix keeps this check from matching titles written by the first
                // reminder, and the first reminder's check from matching these.
                if (!ma.Exists("title like '%催报自动群发2(填报人员)' and CONVERT(varchar(100),CreateDate,23)='" + dateString1 + "'"))
                {
                    ma.BeginTransation();
                    try
                    {
                        ma.ResetTable("adf_datadic");
                        string gradex = ma.Select("diccode = 'curgrade'").Rows[0].Get<string>("dicvalue", "");

                        string studenttablewhere = string.Empty;
                        if (!string.IsNullOrEmpty(gradex))
                        {
                            string[] gradearr = gradex.Split(',');
                            string gradearrwhere = string.Empty;
                            int intx = 0;
                            foreach (var itemx in gradearr)
                            {
                                if (intx == 0)
                                {
                                    gradearrwhere += "grade like '%" + itemx.Replace("'", "''") + "%'";
                                }
                                else
                                {
                                    gradearrwhere += " or grade like '%" + itemx.Replace("'", "''") + "%'";
                                }
                                intx++;
                            }
                            studenttablewhere = " where a000.SchoolCode in(select schoolcode from report_student where (" + gradearrwhere + ")  group by schoolcode)";
                        }
                        // Status is recomputed from the current time, so schools that filed after
                        // the first reminder are no longer '未报' and are skipped.
                        string sql = @"   select   a000.SchoolCode,a000.CountyName,a000.CommunityName, a000.isDirectly, 
             dbo.report_community.CommunityName as CommunityNames,a000.SchoolName,a000.SchoolTypeName,a000.Contacts,a000.ContactsPhone,
             a000.SchoolNumber,a003.OkCode,a003.CreateDate, CASE ISNULL(a003.OkCode,0) when 0 THEN '未报'  ELSE  
              CASE   WHEN datediff(SECOND,a003.CreateDate,'" + dateString + @"')>=0 THEN '已报' ELSE '未及时报告' END  END   as  ReportStatus 
             from  report_school  a000   inner join report_community 
            on report_community.CommunityCode=a000.CommunityName
            left join  (
            select max(OkCode)OkCode,SchoolCode,Min(CreateDate)CreateDate from(
            select  OkCode,SchoolCode,CreateDate from (select   
            COUNT(NoAbsenceId) as OkCode,SchoolCode,min(CreateDate) as CreateDate from  report_noabsence a001   where TianBiaoDate='" + dateString1 + @"'   
            and WuRenLeiXing='无人缺课'  group by SchoolCode
            union all 
            select   COUNT(AbsenceCode) as OkCode,SchoolCode,min(CreateDate) as CreateDate  from  report_student_absence 
             where AbsenceDate='" + dateString1 + @"'    group by SchoolCode
            union all 
            select    COUNT(SuspensionId) as OkCode,SchoolCode,min(CreateDate) as CreateDate  from  report_suspension 
             where SuspnDate='" + dateString1 + @"'  and IsClasses='停课'  group by SchoolCode
             union all 
            select    COUNT(EmergencyId)  as OkCode ,SchoolCode,min(CreateDate) as CreateDate  from  report_emergency  
            where  CONVERT(varchar(10), report_emergency.CreateDate, 20)='" + dateString1 + @"'  group by SchoolCode) a002
            )s001 group by SchoolCode 
                          ) a003  on  a003.SchoolCode=a000.SchoolCode " + studenttablewhere + @"";
                        string schooltypewhere = string.Empty;
                        if (!string.IsNullOrEmpty(schooltypenamex))
                        {
                            schooltypewhere = " and SchoolTypeName in('" + schooltypenamex.Replace("'", "''").Replace(",", "','") + "')";
                        }
                        string contactmessage = message;
                        ma.ResetTable(sql);
                        // Only schools still unreported at this call are selected, optionally
                        // narrowed by school type.
                        MDataTable MDT = ma.Select("reportstatus='未报'" + schooltypewhere);
                        string messageCode = Guid.NewGuid().ToString();
                        //获取schoolcode arr
                        string schoolcodearr = string.Empty;
                        foreach (var item in MDT.Rows)
                        {
                            schoolcodearr += item.Get<string>("SchoolCode", "") + ",";
                        }
                        if (!string.IsNullOrEmpty(schoolcodearr))
                        {
                            schoolcodearr = schoolcodearr.TrimEnd(',');
                        }
                        ma.ResetTable("report_school");
                        MDataTable mdt = new MDataTable();
                        string strcode = string.Empty;
                        if (string.IsNullOrEmpty(schoolcodearr))
                        {
                            strcode = "''";
                        }
                        foreach (var item in schoolcodearr.Split(','))
                        {
                            strcode += "'" + item.Replace("'", "''") + "',";
                        }

                        if (!string.IsNullOrEmpty(strcode))
                        {
                            strcode = strcode.TrimEnd(',');
                        }
                        string strschool = " schoolcode in (" + strcode + ")";

                        mdt = ma.Select(strschool) ?? mdt;


                        string pnumber = string.Empty;
                        int n = 0;
                        //先来个sms表插入数据
                        foreach (var item in mdt.Rows)
                        {

                            ma.ResetTable("Report_PhoneMessage_detail");
                            ma.Set("MessageDetailCode", Guid.NewGuid().ToString());
                            ma.Set("MessageCode", messageCode);
                            ma.Set("SendCommunityCode", item.Get<string>("CommunityName", ""));
                            ma.Set("SendCityName", item.Get<string>("CityName", ""));
                            ma.Set("SendCountyName", item.Get<string>("CountyName", ""));
                            ma.Set("SchoolCode", item.Get<string>("SchoolCode", ""));
                            // This reminder goes to ContactsPhone, the same column as the first
                            // staff reminder.
                            string currentphone = item.Get<string>("ContactsPhone", "");
                            ma.Set("PhoneNumber", currentphone);
                            if (CheckPhoneIsAble(currentphone))
                            {
                                // Every 100th valid number closes a batch with '|'.
                                if (++n % 100 == 0)
                                {
                                    pnumber += currentphone + "|";
                                }
                                else
                                {
                                    pnumber += currentphone + ",";
                                }
                            }


                            if (!ma.Insert())
                            {
                                ma.RollBack();
                                throw new Exception("短信记录保存失败");
                            }
                        }
                        ma.ResetTable("Report_PhoneMessage");
                        ma.Set("MessageCode", messageCode);
                        ma.Set("CreateDate", DateTime.Now);
                        ma.Set("CreateUserCode", "admin");
                        // The saved title carries the '2' suffix that the daily guard above
                        // matches on later calls.
                        ma.Set("title", DateTime.Now.ToString("yyyyMMddHHmmss") + "催报自动群发2(填报人员)");
                        ma.Set("message", contactmessage);
                        ma.Set("SchoolCodeArr", schoolcodearr);
                        ma.Set("lettertype", 0);
                        //2发送短信时间
                        if (!string.IsNullOrEmpty(pnumber))
                        {

                            pnumber = pnumber.TrimEnd(',', '|');

                            string message1 = System.Web.HttpUtility.UrlEncode(contactmessage, System.Text.Encoding.Default);

                            // One gateway request is sent per batch. Each response overwrites
                            // batchId and code on the pending master row.
                            for (int i = 0; i < pnumber.Split('|').Length; i++)
                            {
                                string param = "username=" + SmsUsername + "&password=" + SmsPassword + "&destAddr=" + pnumber.Split('|')[i] + "&content=" + message1 + "&reqReport=true";

                                Root root = new Root();
                                string jsonResult = string.Empty;
                                try
                                {
                                    jsonResult = HttpGet(SmsGateway + "/api/http/SendSmsMessage", param);
                                    root = Newtonsoft.Json.JsonConvert.DeserializeObject<Root>(jsonResult);
                                    //插入消息模板中
                                    ma.Set("batchId", root.batchId);
                                    ma.Set("code", root.code);
                                }
                                catch (Exception)
                                {
                                    // If the request or the JSON parse fails, ReadRoot retries on
                                    // the raw text. A null result records code 400 with an empty
                                    // batchId.
                                    root = ReadRoot(jsonResult);
                                    if (root == null)
                                    {
                                        ma.Set("batchId", "");
                                        ma.Set("code", 400);
                                    }
                                    else
                                    {
                                        //插入消息模板中
                                        ma.Set("batchId", root.batchId);
                                        ma.Set("code", root.code);
                                    }

                                }
                            }
                        }

                        // The master insert happens last. A failure rolls back both the detail
                        // rows and this row.
                        if (!ma.Insert())
                        {
                            ma.RollBack();
                            throw new Exception("短信记录保存失败");
                        }
                    }
                    catch (Exception _err)
                    {
                        // This rollback also covers the case where a detail or master insert has
                        // already rolled back and thrown. The error is logged with the
                        // second-reminder label.
                        ma.RollBack();
                        _ExeMsgInfo.RetValue = _err.ToString();
                        _ExeMsgInfo.RetStatus = 400;
                        LogHelper.WriteLog(DateTime.Now.ToString() + "催报自动群发2(填报人员)报错：" + _err.ToString());
                    }
                    finally
                    {
                        // Ends the transaction. When no exception occurred, this commits the
                        // detail rows and the master row written above.
                        ma.EndTransation();
                    }
                }
            }
        }
        #endregion

    }
}
