/*
 * Sends daily SMS reminders about the day's school reporting and records each send in
 * Report_PhoneMessage, which holds one header per send, and Report_PhoneMessage_detail, which
 * holds the recipient rows. Each of the three methods first looks for a header created today whose
 * title ends with its own suffix, and returns at once if one exists. Otherwise it opens a
 * transaction on one MAction and reads the curgrade dictionary entry to limit schools to those
 * with students in the listed grades. It then applies the optional comma-separated school-type
 * list, finds the schools still outstanding, and writes detail rows. It calls the SMS gateway
 * through HttpGet, and stores the gateway's batchId and code on the header before inserting it.
 * Any exception rolls the transaction back and is logged through LogHelper, and the method returns
 * normally.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using CYQ.Data.Cache;
using CYQ.Data.Tool;
using CYQ.Data;

using CYQ.Data.Table;

using Adf.Core;
using Newtonsoft.Json;
using CYQ.Data.SQL;
using System.Net.Sockets;
using System.Security.Cryptography;
using Adf.Core.Entity;
using Adf.Core.Util;
using System.Data;
using System.Web;

namespace CompanyServer
{
    public partial class 上海直报 : Form
    {
        #region 催报 发送给全体学校 群发消息
        /// <summary>
        /// 自动群发 催报未填报学校的分管校级领导
        /// </summary>
        public void DoCLetterAllLeaderSent2(string conn, string message,string schooltypenamex)
        {
            //校级领导
            Adf.Core.Entity.ExeMsgInfo authMsg2 = new Adf.Core.Entity.ExeMsgInfo();
            // Both stamps are taken once, at the start. currtime is the cut-off that the status
            // query compares each school's first entry against, and currdate (yyyy-MM-dd) selects
            // today's report rows and today's earlier headers.
            var currtime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            var currdate = DateTime.Now.ToString("yyyy-MM-dd");
            // One MAction serves every table and query in the method. Each ResetTable call points
            // it at the next table or SQL text before the Set, Insert or Select calls that follow,
            // so that order has to be kept for every row written.
            using (MAction maction = new MAction("Report_PhoneMessage", conn))
            {
                // Clears the form's shared cache before the once-a-day check below reads
                // Report_PhoneMessage.
                cache.Clear();
                // A title is stored as a yyyyMMddHHmmss stamp followed by this suffix, so the
                // leading wildcard matches any header of this kind. Style 23 turns CreateDate into
                // yyyy-mm-dd for comparison with currdate. If such a header already exists today,
                // nothing further happens.
                if (!maction.Exists("title like '%催报自动群发2(分管校级领导)' and CONVERT(varchar(100),CreateDate,23)='" + currdate + "'"))
                {
                    // Detail rows and the header are written inside this transaction, so a
                    // rollback removes every row this run wrote.
                    maction.BeginTransation();
                    try
                    {

                        #region 添加学生年级过滤
                        maction.ResetTable("adf_datadic");
                        // The curgrade entry holds a comma-separated grade list. Rows[0] needs
                        // that entry to exist; without it the indexer throws and the outer catch
                        // logs the failure.
                        var curgradedatadic=maction.Select("diccode = 'curgrade'");
                        var curgrade = curgradedatadic.Rows[0].Get<string>("dicvalue", "");
                        string swhere= string.Empty;
                        // An empty curgrade leaves swhere empty, so every school is considered
                        // whatever its students' grades.
                        if (!string.IsNullOrEmpty(curgrade))
                        {

                            // Each piece becomes a LIKE test and the tests are joined by OR, with
                            // quotes doubled inside each item. For curgrade "7,8" the result is
                            // grade like '%7%' or grade like '%8%'.
                            var gradearr = curgrade.Split(',');
                            string grades = string.Empty;
                            var gradeindex = 0;
                            foreach (var item in gradearr)
                            {


                                // Only the first clause is written without a leading or, and
                                // gradeindex tracks which clause is first.
                                if (gradeindex == 0)
                                {
                                    grades = grades + "grade like '%" + item.Replace("'", "''") + "%'";

                                }
                                else
                                {

                                    grades = grades + " or grade like '%" + item.Replace("'", "''") + "%'";
                                }

                                gradeindex++;
                            }

                            // Keeps schools that have at least one report_student row whose grade
                            // matches any clause. a000 is the report_school alias in sqlinit,
                            // where this text is appended.
                            swhere= " where a000.SchoolCode in(select schoolcode from report_student where (" + grades + ")  group by schoolcode)";
                        }

                        // Lists every school with a ReportStatus. Today's rows are counted per
                        // school from four sources: report_noabsence rows marked '无人缺课', student
                        // absences, report_suspension rows with IsClasses '停课', and emergencies.
                        // These counts are merged so that OkCode is the largest count and
                        // CreateDate is the earliest entry. A school with no entry gets '未报'.
                        // Otherwise it gets '已报' when that entry is at or before currtime and
                        // '未及时报告' when it is later. The inner join drops schools whose
                        // CommunityName has no report_community code.
                        string sqlinit = @"   select   a000.SchoolCode,a000.CountyName,a000.CommunityName, a000.isDirectly, 
             dbo.report_community.CommunityName as CommunityNames,a000.SchoolName,a000.SchoolTypeName,a000.Contacts,a000.ContactsPhone,
             a000.SchoolNumber,a003.OkCode,a003.CreateDate, CASE ISNULL(a003.OkCode,0) when 0 THEN '未报'  ELSE  
              CASE   WHEN datediff(SECOND,a003.CreateDate,'" + currtime+ @"')>=0 THEN '已报' ELSE '未及时报告' END  END   as  ReportStatus 
             from  report_school  a000   inner join report_community 
            on report_community.CommunityCode=a000.CommunityName
            left join  (
            select max(OkCode)OkCode,SchoolCode,Min(CreateDate)CreateDate from(
            select  OkCode,SchoolCode,CreateDate from (select   
            COUNT(NoAbsenceId) as OkCode,SchoolCode,min(CreateDate) as CreateDate from  report_noabsence a001   where TianBiaoDate='"+currdate+@"'   
            and WuRenLeiXing='无人缺课'  group by SchoolCode
            union all 
            select   COUNT(AbsenceCode) as OkCode,SchoolCode,min(CreateDate) as CreateDate  from  report_student_absence 
             where AbsenceDate='" + currdate + @"'    group by SchoolCode
            union all 
            select    COUNT(SuspensionId) as OkCode,SchoolCode,min(CreateDate) as CreateDate  from  report_suspension 
             where SuspnDate='" + currdate + @"'  and IsClasses='停课'  group by SchoolCode
             union all 
            select    COUNT(EmergencyId)  as OkCode ,SchoolCode,min(CreateDate) as CreateDate  from  report_emergency  
            where  CONVERT(varchar(10), report_emergency.CreateDate, 20)='" + currdate + @"'  group by SchoolCode) a002  
            )s001 group by SchoolCode 
            ) a003  on  a003.SchoolCode=a000.SchoolCode " + swhere;
                        string strschooltypename = string.Empty;
                        // A null or empty schooltypenamex adds no type condition, so all school
                        // types are reminded.
                        if (!string.IsNullOrEmpty(schooltypenamex))
                        {
                            // Quotes are doubled first, then each comma becomes a
                            // quote-comma-quote boundary, so "A,B" becomes and SchoolTypeName
                            // in('A','B').
                            strschooltypename = " and SchoolTypeName in('"+ schooltypenamex.Replace("'", "''").Replace(",","','") + "')";
                        }
                        // The status query takes the place of a table, so the where text passed to
                        // Select is applied to the columns sqlinit returns, such as ReportStatus
                        // and SchoolTypeName.
                        maction.ResetTable(sqlinit);
                        // Only schools with no entry at all today are kept; schools marked '已报' or
                        // '未及时报告' are left out.
                        var dtschoolnoign = maction.Select("reportstatus='未报'"+ strschooltypename);//未报
                        #endregion
                        // This one messageCode links the header with every detail row written
                        // below.
                        string messageCode = Guid.NewGuid().ToString();
                        // strschoolCodeArr gathers the outstanding codes as "c1,c2" and is saved
                        // on the header. Phonenum gathers the usable numbers only to tell whether
                        // anything is to be sent.
                        string strschoolCodeArr = string.Empty;
                        string Phonenum = string.Empty;
                        foreach (var rowss in dtschoolnoign.Rows)
                        {
                            strschoolCodeArr += rowss.Get<string>("SchoolCode", "") + ",";
                        }

                        if (!string.IsNullOrEmpty(strschoolCodeArr))
                        {
                            // Dropping the final comma leaves a clean list, which is later split
                            // for the IN clause and stored as is.
                            strschoolCodeArr = strschoolCodeArr.TrimEnd(',');
                        }
                        // report_school is queried again by the collected codes because sqlinit
                        // does not return the LContactsPhone and CityName columns used for the
                        // detail rows.
                        maction.ResetTable("report_school");
                        string strcode = string.Empty;
                        // With no outstanding code, strcode starts as '' and the Split below still
                        // yields one empty item. strcode then ends as '''', so the IN list is
                        // never empty text.
                        if(string.IsNullOrEmpty(strschoolCodeArr))
                        {
                            strcode = "''";
                        }
                        foreach (var ritem in strschoolCodeArr.Split(','))
                        {
                            // Each code is quoted with inner quotes doubled; for "c1,c2" strcode
                            // ends as 'c1','c2' once the trailing comma is trimmed.
                            strcode += "'" + ritem.Replace("'", "''") + "',";
                        }

                        if (!string.IsNullOrEmpty(strcode))
                        {
                            strcode = strcode.TrimEnd(',');
                        }
                        var wheres = " schoolcode in (" + strcode + ")";
                        // A null result is replaced by an empty table, so the loop below then runs
                        // zero times.
                        var leadersAndPhone = maction.Select(wheres) ?? new MDataTable();

                        // pnumber holds the numbers in send batches. Numbers within a batch are
                        // separated by commas, and a bar follows every hundredth usable number.
                        string pnumber = string.Empty;
                        //事件计数
                        int n = 0;
                        // One detail row is written per school, including schools whose number
                        // fails the check and is left out of the send.
                        foreach (var rows in leadersAndPhone.Rows)
                        {
                            maction.ResetTable("Report_PhoneMessage_detail");
                            maction.Set("MessageDetailCode", Guid.NewGuid().ToString());
                            maction.Set("MessageCode", messageCode);
                            maction.Set("SendCommunityCode", rows.Get<string>("CommunityName", ""));
                            maction.Set("SendCityName", rows.Get<string>("CityName", ""));
                            maction.Set("SendCountyName", rows.Get<string>("CountyName", ""));
                            maction.Set("SchoolCode", rows.Get<string>("SchoolCode", ""));
                            // The LContactsPhone value is both stored on the detail row and sent
                            // to. A row without it stores an empty number.
                            var ph = rows.Get<string>("LContactsPhone", "");
                            maction.Set("PhoneNumber", ph);
                            if (CheckPhoneIsAble(ph))
                            {
                                // n counts only usable numbers. The 100th, 200th and so on get a
                                // bar after them, so 250 numbers become batches of 100, 100 and 50
                                // when pnumber is split on bars.
                                Phonenum += ph + ",";
                                //每隔100条 一个
                                if (++n % 100 == 0)
                                {
                                    pnumber = pnumber + ph + "|";
                                }
                                else
                                {
                                    pnumber = pnumber + ph + ",";
                                }
                            }

                            // A failed detail insert rolls back and throws before any gateway
                            // call. The outer catch then rolls back again, logs, and returns
                            // without sending.
                            if (!maction.Insert())
                            {
                                maction.RollBack();
                                throw new Exception("短信记录保存失败");
                            }

                        }

                        // The header is built after all detail rows so it can carry the school
                        // list and the gateway result. Its title (stamp plus suffix) is what the
                        // daily check matches.
                        maction.ResetTable("Report_PhoneMessage");
                        maction.Set("MessageCode", messageCode);
                        maction.Set("CreateDate", DateTime.Now);
                        maction.Set("CreateUserCode", "admin");
                        maction.Set("title", DateTime.Now.ToString("yyyyMMddHHmmss") + "催报自动群发2(分管校级领导)");
                        maction.Set("message", message);
                        maction.Set("SchoolCodeArr", strschoolCodeArr);//保存未填报的学校
                        // With no usable number the gateway is not called, and the header is
                        // inserted without batchId or code.
                        if (!string.IsNullOrEmpty(Phonenum))
                        {
                            Phonenum = Phonenum.TrimEnd(',');
                            // Trimming both separators covers a list that ends exactly on a
                            // hundredth number. With 200 numbers, for example, pnumber ends with a
                            // bar instead of a comma.
                            pnumber = pnumber.TrimEnd(',', '|');
                            // The message is URL-encoded with the system default code page before
                            // it goes into the query string.
                            var messag = HttpUtility.UrlEncode(message, Encoding.Default);
                            var pitem = pnumber.Split('|');
                            // One gateway request is sent per batch. batchId and code are set on
                            // the same header on each pass, so the header keeps only the last
                            // batch's result.
                            for (int j = 0; j < pitem.Length; j++)
                            {
                                // The query string carries the account fields, the batch's
                                // comma-separated numbers as destAddr, the encoded text, and a
                                // request for delivery reports.
                                var getpara = "username=" + SmsUsername + "&password=" + SmsPassword + "&destAddr=" + pitem[j] + "&content=" + messag + "&reqReport=true";
                                Root rootobj = new Root();
                                string restr = string.Empty;
                                try
                                {
                                    // HttpGet receives the endpoint and the query string
                                    // separately; its reply is parsed as JSON into Root.
                                    restr = HttpGet(SmsGateway + "/api/http/SendSmsMessage", getpara);
                                    rootobj = JsonConvert.DeserializeObject<Root>(restr);
                                    maction.Set("batchId", rootobj.batchId);
                                    maction.Set("code", rootobj.code);
                                }
                                catch (Exception)
                                {
                                    // If the request or the parsing throws, ReadRoot is tried on
                                    // the raw reply, which is still empty when HttpGet itself
                                    // threw. A null result records an empty batchId and code 400.
                                    rootobj = ReadRoot(restr);
                                    if (rootobj == null)
                                    {
                                        maction.Set("batchId", "");
                                        maction.Set("code", 400);
                                    }
                                    else
                                    {
                                        maction.Set("batchId", rootobj.batchId);
                                        maction.Set("code", rootobj.code);
                                    }
                                }
                                //发送短信
                            }

                        }
                        // This is the only header insert in this method, made after every batch
                        // has been attempted. A failure here rolls back the detail rows too, while
                        // the gateway calls already made stay made.
                        if (!maction.Insert())
                        {
                            maction.RollBack();
                            throw new Exception("短信记录保存失败");
                        }

                    }
                    catch (Exception ex)
                    {
                        // Every exception ends here, including those thrown after a failed insert.
                        // The transaction is rolled back, the full exception text is logged with a
                        // timestamp, and nothing is rethrown.
                        maction.RollBack();
                        authMsg2.RetValue = ex.ToString();
                        authMsg2.RetStatus = 400;
                        LogHelper.WriteLog(DateTime.Now.ToString() + "催报自动群发2(分管校级领导)报错：" + ex.ToString());
                    }
                    finally
                    {
                        // EndTransation runs on success and on failure alike.
                        maction.EndTransation();
                    }

                }

            }

        }




        /// <summary>
        /// 催报发送消息给区领导人
        /// </summary>
        /// <param name="schooltypenamex">学校类型，逗号分隔，为空发送所有</param>
        public void DoCLetterAreaLeaderSent(string conn, string message, string schooltypenamex)
        {
            #region 区领导人
            // Sends the reminder to county-level users rather than to schools. The count of
            // outstanding schools per county is taken in two passes by school type, and each
            // county with any outstanding school gets its own header and detail row per pass.
            Adf.Core.Entity.ExeMsgInfo authMsg2 = new Adf.Core.Entity.ExeMsgInfo();
            var currtime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            var currdate = DateTime.Now.ToString("yyyy-MM-dd");
            using (MAction maction = new MAction("Report_PhoneMessage", conn))
            {
                cache.Clear();
                // This suffix differs from the other two methods, so each kind has its own
                // once-a-day check. Both school-type passes below write headers with this same
                // suffix.
                if (!maction.Exists("title like '%催报自动群发(区领导人)' and CONVERT(varchar(100),CreateDate,23)='" + currdate + "'"))
                {
                    maction.BeginTransation();
                    try
                    {

                        #region 添加学生年级过滤
                        // The grade filter is built the same way as in DoCLetterAllLeaderSent2,
                        // from the curgrade entry, which must exist.
                        maction.ResetTable("adf_datadic");
                        var curgradedatadic = maction.Select("diccode = 'curgrade'");
                        var curgrade = curgradedatadic.Rows[0].Get<string>("dicvalue", "");
                        string swhere = string.Empty;
                        // An empty curgrade means no grade condition is applied.
                        if (!string.IsNullOrEmpty(curgrade))
                        {

                            var gradearr = curgrade.Split(',');
                            string grades = string.Empty;
                            var gradeindex = 0;
                            foreach (var item in gradearr)
                            {


                                if (gradeindex == 0)
                                {
                                    grades = grades + "grade like '%" + item.Replace("'", "''") + "%'";

                                }
                                else
                                {

                                    grades = grades + " or grade like '%" + item.Replace("'", "''") + "%'";
                                }

                                gradeindex++;
                            }

                            // a000 is report_school inside the innermost query of sql, where
                            // swhere is spliced in.
                            swhere = " where a000.SchoolCode in(select schoolcode from report_student where (" + grades + ")  group by schoolcode)";
                        }
                        #endregion

                        #region 区填报后剩余未填报的数量
                        string strschooltypename = string.Empty;
                        if (!string.IsNullOrEmpty(schooltypenamex))
                        {
                            // "A,B" becomes and SchoolTypeName in('A','B'); an empty
                            // schooltypenamex leaves all types in.
                            strschooltypename = " and SchoolTypeName in('" + schooltypenamex.Replace("'", "''").Replace(",", "','") + "')";
                        }

                        // Wraps the same status query, keeps schools marked '未报' that pass the
                        // type list and the @swhere slot, and counts them per CountyName. @swhere
                        // is plain text replaced below, not a SQL parameter.
                        string sql = @"  select CountyName,count(1)num
from(
select * from (
select   a000.SchoolCode,a000.CountyName,a000.CommunityName, a000.isDirectly, 
dbo.report_community.CommunityName as CommunityNames,a000.SchoolName,a000.SchoolTypeName,a000.Contacts,a000.ContactsPhone,
a000.SchoolNumber,a003.OkCode,a003.CreateDate, CASE ISNULL(a003.OkCode,0) when 0 THEN '未报'  ELSE  
CASE   WHEN datediff(SECOND,a003.CreateDate,'" + currtime + @"')>=0 THEN '已报' ELSE '未及时报告' END  END   as  ReportStatus 
from  report_school  a000   inner join report_community 
on report_community.CommunityCode=a000.CommunityName
left join  (
select max(OkCode)OkCode,SchoolCode,Min(CreateDate)CreateDate from(
select  OkCode,SchoolCode,CreateDate from (select   
COUNT(NoAbsenceId) as OkCode,SchoolCode,min(CreateDate) as CreateDate from  report_noabsence a001   where TianBiaoDate='" + currdate + @"'   
and WuRenLeiXing='无人缺课'  group by SchoolCode
union all 
select   COUNT(AbsenceCode) as OkCode,SchoolCode,min(CreateDate) as CreateDate  from  report_student_absence 
where AbsenceDate='" + currdate + @"'    group by SchoolCode
union all 
select    COUNT(SuspensionId) as OkCode,SchoolCode,min(CreateDate) as CreateDate  from  report_suspension 
where SuspnDate='" + currdate + @"'  and IsClasses='停课'  group by SchoolCode
union all 
select    COUNT(EmergencyId)  as OkCode ,SchoolCode,min(CreateDate) as CreateDate  from  report_emergency  
where  CONVERT(varchar(10), report_emergency.CreateDate, 20)='" + currdate + @"'  group by SchoolCode) a002  
)s001 group by SchoolCode 
) a003  on  a003.SchoolCode=a000.SchoolCode "+ swhere + @"
)s where reportstatus='未报' "+ strschooltypename + @" @swhere
)m group by CountyName ";
                        #region 幼儿园
                        // Both passes send this same text.
                        var message2 = message;
                        // First pass: only the '幼儿园' and '托育点' types. This condition and
                        // strschooltypename must both hold, so a type list naming neither gives no
                        // rows here.
                        maction.ResetTable(sql.Replace("@swhere"," and SchoolTypeName in ('幼儿园','托育点') "));
                        var pingcount = maction.Select();
                        if (pingcount.Rows.Count > 0)
                        {
                            string strphone = string.Empty;
                            foreach (var item in pingcount.Rows)
                            {
                                // Counties whose count is zero for this group get no message.
                                if(item.Get<int>("num",0) >0)
                                {
                                   //获取剩余区督导的电话号码
                                   var area = item.Get<string>("CountyName", "");
                                   // strphone is reset per county, so each county's message only
                                   // goes to that county's users.
                                   strphone = string.Empty;

                                    // Picks users holding role qujk or xianqu whose CountyName
                                    // equals the grouped county and whose usercode ends in ty. A
                                    // user holding both roles appears twice, and so do that user's
                                    // numbers.
                                    var str = @"select * from (select a.* from adf_user a inner join adf_userrole b on a.usercode=b.UserCode where b.RoleCode ='qujk' or b.RoleCode='xianqu')v where CountyName='"+area.Replace("'", "''")+"' and usercode like'%ty'";
                                    maction.ResetTable(str);
                                    var phonenum = maction.Select();
                                    foreach (var phoneitem in phonenum.Rows)
                                    {
                                        // Each user contributes up to three numbers, each only if
                                        // it passes CheckPhoneIsAble. Two users with two usable
                                        // numbers each give a comma-terminated list of four.
                                        if (CheckPhoneIsAble(phoneitem.Get<string>("fzcellphone1", "")))
                                        {
                                            strphone = strphone + phoneitem.Get<string>("fzcellphone1", "") + ",";
                                        }
                                        if (CheckPhoneIsAble(phoneitem.Get<string>("fzcellphone2", "")))
                                        {
                                            strphone = strphone + phoneitem.Get<string>("fzcellphone2", "") + ",";
                                        }
                                        if (CheckPhoneIsAble(phoneitem.Get<string>("fzcellphone3", "")))
                                        {
                                            strphone = strphone + phoneitem.Get<string>("fzcellphone3", "") + ",";
                                        }
                                    }

                                    // Each county gets a fresh messageCode, so one run can write
                                    // several headers.
                                    string messageCode = Guid.NewGuid().ToString();

                                    var Phonenum = strphone;
                                    maction.ResetTable("Report_PhoneMessage_detail");
                                    maction.Set("MessageDetailCode", Guid.NewGuid().ToString());
                                    maction.Set("MessageCode", messageCode);
                                    // SendCommunityCode holds the county name, and the city is
                                    // fixed. The whole number list goes into one detail row,
                                    // stored before its trailing comma is trimmed.
                                    maction.Set("SendCommunityCode", area);
                                    maction.Set("SendCityName", "上海市");
                                    maction.Set("SendCountyName", "");
                                    maction.Set("SchoolCode", "");
                                    maction.Set("PhoneNumber", Phonenum);
                                    if (!maction.Insert())
                                    {
                                        maction.RollBack();
                                        throw new Exception("短信记录保存失败");
                                    }
                                    maction.ResetTable("Report_PhoneMessage");
                                    maction.Set("MessageCode", messageCode);
                                    maction.Set("CreateDate", DateTime.Now);
                                    maction.Set("CreateUserCode", "admin");
                                    maction.Set("title", DateTime.Now.ToString("yyyyMMddHHmmss") + "催报自动群发(区领导人)");
                                    maction.Set("message", message2);
                                    maction.Set("SchoolCodeArr", "");
                                    // With no usable number the header is still written, without a
                                    // gateway result.
                                    if (!string.IsNullOrEmpty(Phonenum))
                                    {
                                        Phonenum = Phonenum.TrimEnd(',');
                                        var messag = HttpUtility.UrlEncode(message2, Encoding.Default);
                                        // All of a county's numbers go into one request; there is
                                        // no batching by hundred here.
                                        var getpara = "username=" + SmsUsername + "&password=" + SmsPassword + "&destAddr=" + Phonenum + "&content=" + messag + "&reqReport=true";
                                        Root rootobj = new Root();
                                        string restr = string.Empty;
                                        try
                                        {
                                            restr = HttpGet(SmsGateway + "/api/http/SendSmsMessage", getpara);
                                            rootobj = JsonConvert.DeserializeObject<Root>(restr);
                                            maction.Set("batchId", rootobj.batchId);
                                            maction.Set("code", rootobj.code);
                                        }
                                        catch (Exception)
                                        {
                                            // The same fallback as in the school sends: the raw
                                            // reply goes through ReadRoot, and a null result gives
                                            // an empty batchId and code 400.
                                            rootobj = ReadRoot(restr);
                                            if (rootobj == null)
                                            {
                                                maction.Set("batchId", "");
                                                maction.Set("code", 400);
                                            }
                                            else
                                            {
                                                maction.Set("batchId", rootobj.batchId);
                                                maction.Set("code", rootobj.code);
                                            }
                                        }
                                        //发送短信
                                    }
                                    // A failed header insert rolls back everything this run wrote,
                                    // including rows for counties handled earlier.
                                    if (!maction.Insert())
                                    {
                                        maction.RollBack();
                                        throw new Exception("短信记录保存失败");
                                    }

                                }
                              
                            }
                        }
                        #endregion

                        #region 非幼儿园

                        // Second pass: every other school type. A county with outstanding schools
                        // in both groups therefore receives two messages in one run.
                        maction.ResetTable(sql.Replace("@swhere", " and SchoolTypeName not in ('幼儿园','托育点') "));
                        var pingfcount = maction.Select();
                        if (pingfcount.Rows.Count > 0)
                        {
                            string strphone = string.Empty;
                            foreach (var item in pingfcount.Rows)
                            {
                                if (item.Get<int>("num", 0) > 0)
                                {
                                    //获取剩余区督导的电话号码
                                    var area = item.Get<string>("CountyName", "");
                                    strphone = string.Empty;

                                    // The same user lookup as in the first pass, again per county.
                                    var str = @"select * from (select a.* from adf_user a inner join adf_userrole b on a.usercode=b.UserCode where b.RoleCode ='qujk' or b.RoleCode='xianqu')v where CountyName='" + area.Replace("'", "''") + "' and usercode like'%ty'";
                                    maction.ResetTable(str);
                                    var phonenum = maction.Select();
                                    foreach (var phoneitem in phonenum.Rows)
                                    {
                                        if (CheckPhoneIsAble(phoneitem.Get<string>("fzcellphone1", "")))
                                        {
                                            strphone = strphone + phoneitem.Get<string>("fzcellphone1", "") + ",";
                                        }
                                        if (CheckPhoneIsAble(phoneitem.Get<string>("fzcellphone2", "")))
                                        {
                                            strphone = strphone + phoneitem.Get<string>("fzcellphone2", "") + ",";
                                        }
                                        if (CheckPhoneIsAble(phoneitem.Get<string>("fzcellphone3", "")))
                                        {
                                            strphone = strphone + phoneitem.Get<string>("fzcellphone3", "") + ",";
                                        }
                                    }
                                    // A separate messageCode, detail row and header are created
                                    // per county for this group.
                                    string messageCode = Guid.NewGuid().ToString();
                                    var Phonenum = strphone;
                                    maction.ResetTable("Report_PhoneMessage_detail");
                                    maction.Set("MessageDetailCode", Guid.NewGuid().ToString());
                                    maction.Set("MessageCode", messageCode);
                                    maction.Set("SendCommunityCode",area);
                                    maction.Set("SendCityName", "上海市");
                                    maction.Set("SendCountyName", "");
                                    maction.Set("SchoolCode", "");
                                    maction.Set("PhoneNumber", Phonenum);
                                    if (!maction.Insert())
                                    {
                                        maction.RollBack();
                                        throw new Exception("短信记录保存失败");
                                    }
                                    maction.ResetTable("Report_PhoneMessage");
                                    maction.Set("MessageCode", messageCode);
                                    maction.Set("CreateDate", DateTime.Now);
                                    maction.Set("CreateUserCode", "admin");
                                    maction.Set("title", DateTime.Now.ToString("yyyyMMddHHmmss") + "催报自动群发(区领导人)");
                                    maction.Set("message", message2);
                                    maction.Set("SchoolCodeArr", "");
                                    if (!string.IsNullOrEmpty(Phonenum))
                                    {
                                        // Only the trailing comma is removed; the list is sent as
                                        // a single destAddr.
                                        Phonenum = Phonenum.TrimEnd(',');
                                        var messag = HttpUtility.UrlEncode(message2, Encoding.Default);
                                        var getpara = "username=" + SmsUsername + "&password=" + SmsPassword + "&destAddr=" + Phonenum + "&content=" + messag + "&reqReport=true";
                                        Root rootobj = new Root();
                                        string restr = string.Empty;
                                        try
                                        {
                                            restr = HttpGet(SmsGateway + "/api/http/SendSmsMessage", getpara);
                                            rootobj = JsonConvert.DeserializeObject<Root>(restr);
                                            maction.Set("batchId", rootobj.batchId);
                                            maction.Set("code", rootobj.code);
                                        }
                                        catch (Exception)
                                        {
                                            rootobj = ReadRoot(restr);
                                            if (rootobj == null)
                                            {
                                                maction.Set("batchId", "");
                                                maction.Set("code", 400);
                                            }
                                            else
                                            {
                                                maction.Set("batchId", rootobj.batchId);
                                                maction.Set("code", rootobj.code);
                                            }
                                        }
                                        //发送短信
                                    }
                                    // A failure here also undoes the first pass's rows, because
                                    // both passes share one transaction.
                                    if (!maction.Insert())
                                    {
                                        maction.RollBack();
                                        throw new Exception("短信记录保存失败");
                                    }

                                }

                            }
                        }
                        #endregion

                        #endregion
                    }
                    catch (Exception ex)
                    {
                        // Rolls back both passes, logs the exception with a timestamp, and returns
                        // normally.
                        maction.RollBack();
                        authMsg2.RetValue = ex.ToString();
                        authMsg2.RetStatus = 400;
                        LogHelper.WriteLog(DateTime.Now.ToString() + "催报自动群发(区领导人)报错：" + ex.ToString());
                    }
                    finally
                    {
                        // EndTransation runs on success and on failure alike.
                        maction.EndTransation();
                    }

                }

            }
            #endregion

        }

        #region  催报发送消息给填报人(打卡)
        /// <summary>
        /// 催报发送消息给填报人(打卡)
        /// </summary>
        /// <param name="schooltypenamex">学校类型，逗号分隔，为空发送所有</param>
        public void DoCLetterAllSentK(string conn, string message, string schooltypenamex)
        {
            //填报人员
            Adf.Core.Entity.ExeMsgInfo authMsg2 = new Adf.Core.Entity.ExeMsgInfo();
            // Reminds the filler contact (ContactsPhone) of each school with no noon sign-in
            // today. The flow matches DoCLetterAllLeaderSent2 except for the status query, the
            // phone column, the title and lettertype.
            var currtime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            var currdate = DateTime.Now.ToString("yyyy-MM-dd");
            using (MAction maction = new MAction("Report_PhoneMessage", conn))
            {
                cache.Clear();
                // Own title suffix, so this reminder is checked separately and goes out at most
                // once per day.
                if (!maction.Exists("title like '%催报自动群发<打卡>(填报人员)' and CONVERT(varchar(100),CreateDate,23)='" + currdate + "'"))
                {
                    maction.BeginTransation();
                    try
                    {

                        #region 添加学生年级过滤
                        maction.ResetTable("adf_datadic");
                        var curgradedatadic = maction.Select("diccode = 'curgrade'");
                        // curgrade is read the same way; a missing dictionary row throws and is
                        // logged by the catch below.
                        var curgrade = curgradedatadic.Rows[0].Get<string>("dicvalue", "");
                        string swhere = string.Empty;
                        // With an empty curgrade no grade condition is appended.
                        if (!string.IsNullOrEmpty(curgrade))
                        {

                            var gradearr = curgrade.Split(',');
                            string grades = string.Empty;
                            var gradeindex = 0;
                            foreach (var item in gradearr)
                            {


                                if (gradeindex == 0)
                                {
                                    grades = grades + "grade like '%" + item.Replace("'", "''") + "%'";

                                }
                                else
                                {

                                    grades = grades + " or grade like '%" + item.Replace("'", "''") + "%'";
                                }

                                gradeindex++;
                            }

                            // This swhere has no a000 alias because it filters the outer derived
                            // table s001, whose SchoolCode column comes from report_school.
                            swhere = " where SchoolCode in(select schoolcode from report_student where (" + grades + ")  group by schoolcode)";
                        }
                        #endregion
                        // isSigin adds up, per school, today's Report_NoonSignIn rows and
                        // full-school suspensions (SuspensionType '全校' with IsClasses '停课'). Any
                        // total above zero gives '已午检打卡', so a school closed all day is not
                        // reminded. The left joins keep schools with neither at zero.
                        string sqlinit = @"  select Contacts,ContactsPhone,SchoolLeaders,LContactsPhone,CityName,SchoolTypeName,CommunityName,CountyName,CommunityName2,SchoolCode,SchoolName,(case when isSigin>0 then '已午检打卡' else '未午检打卡' end)isSiginStr from (
select a.Contacts,a.ContactsPhone,a.SchoolLeaders,a.LContactsPhone,a.CityName,a.SchoolTypeName,a.CommunityName,a.CountyName,b.CommunityName as CommunityName2,a.SchoolCode,a.SchoolName,(COUNT(c.SignInCode)+COUNT(d.SchoolCode))as'isSigin' 
from report_school a 
inner join report_community b on a.CommunityName=b.CommunityCode
left join (select * from Report_NoonSignIn where CONVERT(varchar(100),CreateDate,23)='" + currdate + @"') c on a.SchoolCode=c.SchoolCode
left join (select SchoolCode  from Report_Suspension where SuspnDate='" + currdate + @"' and IsClasses='停课' and SuspensionType='全校')d on a.SchoolCode=d.SchoolCode
group by a.Contacts,a.ContactsPhone,a.SchoolLeaders,a.LContactsPhone,a.CityName,a.SchoolTypeName,a.CommunityName,a.CountyName,b.CommunityName,a.SchoolCode,a.SchoolName
)s001 " + swhere;

                        string strschooltypename = string.Empty;
                        if (!string.IsNullOrEmpty(schooltypenamex))
                        {
                              // "A,B" becomes and SchoolTypeName in('A','B') after quotes are
                              // doubled.
                              strschooltypename = " and SchoolTypeName in('" + schooltypenamex.Replace("'", "''").Replace(",", "','") + "')";
                        }
                        var message2 = message;

                        maction.ResetTable(sqlinit);
                        // Keeps only '未午检打卡' schools, narrowed by the optional type list.
                        var dtschoolnoign = maction.Select("isSiginStr='未午检打卡'" + strschooltypename+"");//未报

                        string messageCode = Guid.NewGuid().ToString();
                        string strschoolCodeArr = string.Empty;
                        string Phonenum = string.Empty;
                        foreach (var rowss in dtschoolnoign.Rows)
                        {
                            strschoolCodeArr += rowss.Get<string>("SchoolCode", "") + ",";
                        }

                        if (!string.IsNullOrEmpty(strschoolCodeArr))
                        {
                            // Leaves "c1,c2" with no trailing comma for the IN list and the
                            // header.
                            strschoolCodeArr = strschoolCodeArr.TrimEnd(',');
                        }
                        // report_school is queried again by the collected codes, and those rows
                        // drive the detail records below.
                        maction.ResetTable("report_school");
                        string strcode = string.Empty;
                        // With no unsigned school the Split still yields one empty item, so
                        // strcode ends as '''' and the IN list is never empty text.
                        if (string.IsNullOrEmpty(strschoolCodeArr))
                        {
                            strcode = "''";
                        }
                        foreach (var ritem in strschoolCodeArr.Split(','))
                        {
                            strcode += "'" + ritem.Replace("'", "''") + "',";
                        }
                        if (!string.IsNullOrEmpty(strcode))
                        {
                            strcode = strcode.TrimEnd(',');
                        }
                       
                       var wheres = " schoolcode in (" + strcode + ")";
                        // A null result becomes an empty table, so no detail row is written.
                        var leadersAndPhone = maction.Select(wheres) ?? new MDataTable();

                        string pnumber = string.Empty;
                        //事件计数
                        int n = 0;
                        // One detail row per school, whether or not its number is usable.
                        foreach (var rows in leadersAndPhone.Rows)
                        {
                            maction.ResetTable("Report_PhoneMessage_detail");
                            maction.Set("MessageDetailCode", Guid.NewGuid().ToString());
                            maction.Set("MessageCode", messageCode);
                            maction.Set("SendCommunityCode", rows.Get<string>("CommunityName", ""));
                            maction.Set("SendCityName", rows.Get<string>("CityName", ""));
                            maction.Set("SendCountyName", rows.Get<string>("CountyName", ""));
                            maction.Set("SchoolCode", rows.Get<string>("SchoolCode", ""));
                            // ContactsPhone is used here rather than the leader number used by
                            // DoCLetterAllLeaderSent2.
                            var ph = rows.Get<string>("ContactsPhone", "");
                            maction.Set("PhoneNumber", ph);
                            if (CheckPhoneIsAble(ph))
                            {
                                // Usable numbers are batched by hundred as in the leader send: a
                                // bar follows every hundredth number, so 130 numbers give batches
                                // of 100 and 30.
                                Phonenum = Phonenum + ph + ",";
                                //每隔100条 一个
                                if (++n % 100 == 0)
                                {
                                    pnumber = pnumber + ph + "|";
                                }
                                else
                                {
                                    pnumber = pnumber + ph + ",";
                                }
                            }

                            // A failed detail insert rolls back and throws before any message is
                            // sent.
                            if (!maction.Insert())
                            {
                                maction.RollBack();
                                throw new Exception("短信记录保存失败");
                            }

                        }

                        maction.ResetTable("Report_PhoneMessage");
                        maction.Set("MessageCode", messageCode);
                        maction.Set("CreateDate", DateTime.Now);
                        maction.Set("CreateUserCode", "admin");
                        maction.Set("title", DateTime.Now.ToString("yyyyMMddHHmmss") + "催报自动群发<打卡>(填报人员)");
                        maction.Set("message", message2);
                        maction.Set("SchoolCodeArr", strschoolCodeArr);
                        // lettertype is set to 0 only on this kind of header.
                        maction.Set("lettertype", 0);
                        if (!string.IsNullOrEmpty(Phonenum))
                        {
                            Phonenum = Phonenum.TrimEnd(',');
                            // Trims whichever separator ends the list, for example a bar after
                            // exactly 100 numbers.
                            pnumber = pnumber.TrimEnd(',', '|');
                            var messag = HttpUtility.UrlEncode(message2, Encoding.Default);
                            var pitem = pnumber.Split('|');
                            // One request per batch. Each pass overwrites batchId and code, so the
                            // single header keeps the last batch's result.
                            for (int j = 0; j < pitem.Length; j++)
                            {

                                var getpara = "username=" + SmsUsername + "&password=" + SmsPassword + "&destAddr=" + pitem[j] + "&content=" + messag + "&reqReport=true";
                                Root rootobj = new Root();
                                string restr = string.Empty;
                                try
                                {
                                    restr = HttpGet(SmsGateway + "/api/http/SendSmsMessage", getpara);
                                    rootobj = JsonConvert.DeserializeObject<Root>(restr);
                                    maction.Set("batchId", rootobj.batchId);
                                    maction.Set("code", rootobj.code);
                                }
                                catch (Exception)
                                {
                                    // ReadRoot is tried on the raw reply when the request or
                                    // parsing throws; a null result gives code 400 with an empty
                                    // batchId.
                                    rootobj = ReadRoot(restr);
                                    if (rootobj == null)
                                    {
                                        maction.Set("batchId", "");
                                        maction.Set("code", 400);
                                    }
                                    else
                                    {
                                        maction.Set("batchId", rootobj.batchId);
                                        maction.Set("code", rootobj.code);
                                    }
                                }
                            }
                        }
                        // This single header insert follows every batch; a failure rolls back the
                        // detail rows as well.
                        if (!maction.Insert())
                        {
                            maction.RollBack();
                            throw new Exception("短信记录保存失败");
                        }

                    }
                    catch (Exception ex)
                    {
                        // Rolls back, logs the exception with a timestamp, and returns without
                        // rethrowing.
                        maction.RollBack();
                        authMsg2.RetValue = ex.ToString();
                        authMsg2.RetStatus = 400;
                        LogHelper.WriteLog(DateTime.Now.ToString() + "催报自动群发<打卡>(填报人员)报错：" + ex.ToString());
                    }
                    finally
                    {
                        // EndTransation runs whether the send finished or failed.
                        maction.EndTransation();
                    }

                }

            }

        }
        #endregion
        #endregion

    }

}
