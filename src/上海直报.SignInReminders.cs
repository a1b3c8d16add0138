/*
 * Sends SMS reminder and alert messages through an HTTP SMS gateway and records each send as a
 * header row in Report_PhoneMessage plus detail rows that share its MessageCode. Each public
 * method opens an MAction on the caller's connection and clears the shared cache. It then runs its
 * inserts inside one transaction; on an exception it rolls back and writes the error to the log
 * instead of rethrowing. The two reminder methods build per-school figures from today's noon
 * sign-in and whole-school suspension rows and skip the run when today's header with their title
 * suffix already exists. The alert method takes seedling records from the last 30 days that have
 * no Report_QPhoneMessage_detail row yet and sends one message per record. Gateway replies are
 * parsed into Root, with ReadRoot as fallback, and their batchId and code go onto the header row.
 */
using Adf.Core.Entity;
using Adf.Core.Util;
using CYQ.Data;
using CYQ.Data.Table;
using Newtonsoft.Json;
using System;
using System.Text;
using System.Web;
using System.Windows.Forms;

namespace CompanyServer
{
    /// <summary>
    /// 上海直报
    /// </summary>
    public partial class 上海直报 : Form
    {
        /// <summary>
        /// 未午检打卡催报短信(分管校级领导)
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="message"></param>
        /// <param name="schooltypenamex"></param>
        public void DoCLetterAllLeaderSentK(string conn, string message, string schooltypenamex)
        {
            // Receives the exception text and status 400 in the catch below; nothing else in the
            // method reads it.
            ExeMsgInfo exeMsg = new ExeMsgInfo();

            // Formatted as yyyy-MM-dd so it compares equal to SQL Server CONVERT style 23, which
            // the duplicate guard and the sign-in filter both apply to CreateDate.
            string dateTimeNow = DateTime.Now.ToString("yyyy-MM-dd");
            using (MAction Action = new MAction("Report_PhoneMessage", conn))
            {
                cache.Clear();
                // Once-per-day guard: titles are written further down as a yyyyMMddHHmmss
                // timestamp followed by this suffix, so the leading % wildcard matches any run
                // saved today and the method then does nothing.
                if (!Action.Exists($"title like '%催报自动群发<打卡>(分管校级领导)' and CONVERT(varchar(100),CreateDate,23)='{dateTimeNow}'"))
                {
                    // The detail rows and the header row are inserted under this one transaction,
                    // so a failure in any insert discards the whole batch.
                    Action.BeginTransation();
                    try
                    {
                        //判断是否符合条件
                        Action.ResetTable("adf_datadic");
                        // The first 'curgrade' dictionary row holds a comma-separated list of
                        // current grades that limits which schools are reminded.
                        var curdatadics = Action.Select($"diccode = 'curgrade'").Rows;//从数据字典判断当前年级
                        var curgradestr = curdatadics[0].Get<string>("dicvalue", "");
                        string wheregrade = string.Empty;
                        if (!string.IsNullOrEmpty(curgradestr))
                        {
                            // Builds an OR chain of substring matches: a value of "7,8" gives
                            // "grade like '%7%' or grade like '%8%'", with quotes doubled so a
                            // grade name cannot end the SQL literal.
                            string[] garr = curgradestr.Split(',');
                            string whereg = string.Empty;
                            int inindex = 0;
                            foreach (var g in garr)
                            {
                                if (inindex == 0)
                                {
                                    whereg += "grade like '%" + g.Replace("'", "''") + "%'";
                                }
                                else
                                {
                                    whereg += " or grade like '%" + g.Replace("'", "''") + "%'";
                                }
                                inindex++;
                            }
                            // Keeps only schools that have at least one report_student row in a
                            // current grade; when the dictionary value is empty, no grade filter
                            // is applied.
                            wheregrade = " where SchoolCode in(select schoolcode from report_student where (" + whereg + ")  group by schoolcode)";
                        }

                        #region 获取数据
                        // Per school, isSigin adds the count of today's Report_NoonSignIn rows to
                        // the count of today's whole-school '停课' suspension rows. A school with
                        // either counts as '已午检打卡', so suspended schools are not reminded. The
                        // inner join drops schools whose CommunityName has no report_community
                        // row.
                        string selectsql001 = @"  select Contacts,ContactsPhone,SchoolLeaders,LContactsPhone,CityName,SchoolTypeName,CommunityName,CountyName,CommunityName2,SchoolCode,SchoolName,(case when isSigin>0 then '已午检打卡' else '未午检打卡' end)isSiginStr from (
select a.Contacts,a.ContactsPhone,a.SchoolLeaders,a.LContactsPhone,a.CityName,a.SchoolTypeName,a.CommunityName,a.CountyName,b.CommunityName as CommunityName2,a.SchoolCode,a.SchoolName,(COUNT(c.SignInCode)+COUNT(d.SchoolCode))as'isSigin' 
from report_school a 
inner join report_community b on a.CommunityName=b.CommunityCode
left join (select * from Report_NoonSignIn where CONVERT(varchar(100),CreateDate,23)='" + dateTimeNow + @"') c on a.SchoolCode=c.SchoolCode
left join (select SchoolCode  from Report_Suspension where SuspnDate='" + dateTimeNow + @"' and IsClasses='停课' and SuspensionType='全校')d on a.SchoolCode=d.SchoolCode
group by a.Contacts,a.ContactsPhone,a.SchoolLeaders,a.LContactsPhone,a.CityName,a.SchoolTypeName,a.CommunityName,a.CountyName,b.CommunityName,a.SchoolCode,a.SchoolName
)s001 " + wheregrade;

                        string schooltypenamew = string.Empty;
                        if (!string.IsNullOrEmpty(schooltypenamex))
                        {
                            // Turns a list such as "A,B" into " and SchoolTypeName in('A','B')";
                            // quotes are doubled before the commas are expanded, so the added
                            // quotes are not escaped.
                            schooltypenamew = " and SchoolTypeName in('" + schooltypenamex.Replace("'", "''").Replace(",", "','") + "')";
                        }
                        #endregion
                        string message001 = message;

                        // The SQL text becomes the table source, so the following Select filters
                        // the grouped result by status and school type.
                        Action.ResetTable(selectsql001);
                        CYQ.Data.Table.MDataTable dt001 = Action.Select($"isSiginStr='未午检打卡'" + schooltypenamew);
                        string MessageCode = Guid.NewGuid().ToString();
                        string SchoolCodechar = string.Empty;
                        string ph = string.Empty;
                        foreach (MDataRow dr in dt001.Rows)
                        {
                            // Collects the school codes of every unreminded school; the trimmed
                            // list is stored in the header's SchoolCodeArr.
                            SchoolCodechar += dr.Get<string>("SchoolCode", "") + ",";
                        }

                        if (!string.IsNullOrEmpty(SchoolCodechar))
                        {
                            SchoolCodechar = SchoolCodechar.TrimEnd(',');
                        }
                        Action.ResetTable("report_school");
                        string wherein = string.Empty;
                        if (string.IsNullOrEmpty(SchoolCodechar))
                        {
                            wherein = "''";
                        }
                        // Quotes each code for an IN list, so "A,B" becomes "'A','B'" after the
                        // trailing comma is trimmed.
                        foreach (string schools in SchoolCodechar.Split(','))
                        {
                            wherein = wherein + "'" + schools.Replace("'", "''") + "',";
                        }
                        if (!string.IsNullOrEmpty(wherein))
                        {
                            wherein = wherein.TrimEnd(',');
                        }


                        string wheres = $" schoolcode in ("+ wherein + ")";
                        // The null check lets the loop below run over an empty table rather than
                        // fail.
                        var leadersAndPhone = Action.Select(wheres)??new MDataTable();
                        string allphone = string.Empty;
                        int rowscount = 0;
                        // One detail row per school is inserted even when its leader phone fails
                        // CheckPhoneIsAble; only phones that pass are added to the send lists.
                        foreach (MDataRow dr in leadersAndPhone.Rows)
                        {
                            Action.ResetTable("Report_PhoneMessage_detail");
                            Action.Set("MessageDetailCode", Guid.NewGuid().ToString());
                            Action.Set("MessageCode", MessageCode);
                            Action.Set("SendCommunityCode", dr.Get<string>("CommunityName", ""));
                            Action.Set("SendCityName", dr.Get<string>("CityName", ""));
                            Action.Set("SendCountyName", dr.Get<string>("CountyName", ""));
                            Action.Set("SchoolCode", dr.Get<string>("SchoolCode", ""));
                            string phone = dr.Get<string>("LContactsPhone", "");
                            Action.Set("PhoneNumber", phone);
                            if (CheckPhoneIsAble(phone))
                            {
                                allphone += phone + ",";
                                // Every 100th valid phone is followed by '|' instead of ','.
                                // Splitting on '|' later then yields requests of at most 100
                                // numbers: 250 phones give batches of 100, 100 and 50.
                                if (++rowscount % 100 == 0)
                                {
                                    ph = ph + phone + "|";
                                }
                                else
                                {
                                    ph = ph + phone + ",";
                                }
                            }
                            // A failed insert rolls back and throws; the outer catch then rolls
                            // back again and logs the message.
                            if (!Action.Insert())
                            {
                                Action.RollBack();
                                throw new Exception("短信记录保存失败");
                            }
                        }
                        // The header is filled after all detail rows so it can carry the shared
                        // MessageCode and the full school list.
                        Action.ResetTable("Report_PhoneMessage");
                        Action.Set("MessageCode", MessageCode);
                        Action.Set("CreateDate", DateTime.Now);
                        Action.Set("CreateUserCode", "admin");
                        Action.Set("title", DateTime.Now.ToString("yyyyMMddHHmmss") + "催报自动群发<打卡>(分管校级领导)");
                        Action.Set("message", message001);
                        Action.Set("SchoolCodeArr", SchoolCodechar);
                        if (!string.IsNullOrEmpty(allphone))
                        {
                            allphone = allphone.TrimEnd(',');
                            // Trims both separators because, when the phone count is an exact
                            // multiple of 100, ph ends with '|', which would otherwise produce an
                            // empty last batch.
                            ph = ph.TrimEnd(',', '|');

                            // The message is URL-encoded using the system default code page rather
                            // than UTF-8; the phone numbers go into the query string without
                            // encoding.
                            string content = (HttpUtility.UrlEncode(message001, Encoding.Default));
                            string phspilder = ph.TrimEnd(',');
                            var phspilders = phspilder.Split('|');
                            // The loop sends one gateway request per batch and sets batchId and
                            // code on each pass, so the header keeps only the last batch's result.
                            for (int i = 0; i < phspilders.Length; i++)
                            {
                                string param = "username=" + SmsUsername + "&password=" + SmsPassword + "&destAddr=" + phspilders[i] + "&content=" + content + "&reqReport=true";
                                Root root = new Root();
                                string json = string.Empty;
                                try
                                {
                                    json = HttpGet(SmsGateway + "/api/http/SendSmsMessage", param);
                                    root = JsonConvert.DeserializeObject<Root>(json);
                                    Action.Set("batchId", root.batchId);
                                    Action.Set("code", root.code);
                                }
                                catch (Exception)
                                {
                                    // Reached when the request or JSON parsing throws. json is
                                    // still empty if HttpGet itself failed, and ReadRoot is given
                                    // the raw reply as a second parse attempt. A null result is
                                    // recorded as code 400 with an empty batchId.
                                    root = ReadRoot(json);
                                    if (root == null)
                                    {
                                        Action.Set("batchId", "");
                                        Action.Set("code", 400);
                                    }
                                    else
                                    {
                                        Action.Set("batchId", root.batchId);
                                        Action.Set("code", root.code);
                                    }
                                }
                            }
                        }
                        // The header is inserted even when no phone was valid; in that case it has
                        // no batchId or code.
                        if (!Action.Insert())
                        {
                            Action.RollBack();
                            throw new Exception("短信记录保存失败");
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception is logged and not rethrown, so the caller gets no sign
                        // that the batch failed.
                        Action.RollBack();
                        exeMsg.RetValue = ex.ToString();
                        exeMsg.RetStatus = 400;
                        LogHelper.WriteLog(DateTime.Now.ToString() + "催报自动群发<打卡>(分管校级领导)报错：" + ex.ToString());
                    }
                    finally
                    {
                        // Runs on every path after the transaction opens, including after a
                        // rollback.
                        Action.EndTransation();
                    }
                }
            }
        }
        /// <summary>
        /// 未午检打卡催报短信(区领导人)
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="message"></param>
        /// <param name="schooltypenamex"></param>
        public void DoCLetterAreaLeaderSentK(string conn, string message, string schooltypenamex)
        {
            // Receives the exception text and status 400 in the catch below; nothing else in the
            // method reads it.
            ExeMsgInfo exeMsg = new ExeMsgInfo();

            // Matches CONVERT style 23 in the guard and the sign-in filter, as in the
            // school-leader reminder.
            string dateTimeNow = DateTime.Now.ToString("yyyy-MM-dd");
            using (MAction Action = new MAction("Report_PhoneMessage", conn))
            {
                cache.Clear();
                // Once-per-day guard on this method's own title suffix, so it runs independently
                // of the school-leader reminder.
                if (!Action.Exists($"title like '%催报自动群发<打卡>(区领导人)' and CONVERT(varchar(100),CreateDate,23)='{dateTimeNow}'"))
                {
                    // Every county's detail and header rows share this transaction; a failed
                    // insert for any county discards all of them.
                    Action.BeginTransation();
                    try
                    {
                        //判断是否符合条件
                        Action.ResetTable("adf_datadic");
                        var curdatadics = Action.Select($"diccode = 'curgrade'").Rows;//从数据字典判断当前年级
                        var curgradestr = curdatadics[0].Get<string>("dicvalue", "");
                        string wheregrade = string.Empty;
                        if (!string.IsNullOrEmpty(curgradestr))
                        {
                            string[] garr = curgradestr.Split(',');
                            string whereg = string.Empty;
                            int inindex = 0;
                            foreach (var g in garr)
                            {
                                if (inindex == 0)
                                {
                                    // Same OR chain of grade substring matches as in the
                                    // school-leader reminder, with quotes doubled.
                                    whereg += "grade like '%" + g.Replace("'", "''") + "%'";
                                }
                                else
                                {
                                    whereg += " or grade like '%" + g.Replace("'", "''") + "%'";
                                }
                                inindex++;
                            }
                            // Starts with "and" and names s001 because it is appended after "where
                            // 1=1" inside the query, not applied as a Select filter.
                            wheregrade = "  and s001.SchoolCode in(select schoolcode from report_student where (" + whereg + ")  group by schoolcode)";
                        }
                        #region 获取数据

                        string schooltypenamew = string.Empty;
                        if (!string.IsNullOrEmpty(schooltypenamex))
                        {
                            // Turns "A,B" into " and SchoolTypeName in('A','B')", which is
                            // appended to the same inner WHERE.
                            schooltypenamew = " and SchoolTypeName in('" + schooltypenamex.Replace("'", "''").Replace(",", "','") + "')";
                        }
                        #endregion
                        string message001 = message;
                        // Counts, per CountyName, the schools that pass the grade and type
                        // filters. The @swhere placeholder is replaced twice below to split
                        // kindergartens and childcare points from all other school types.
                        string sqlnowtime = @"  select CountyName,count(1)num from ( 
select Contacts,ContactsPhone,SchoolLeaders,LContactsPhone,CityName,SchoolTypeName,CommunityName,CountyName,CommunityName2,SchoolCode,SchoolName,(case when isSigin>0 then '已午检打卡' else '未午检打卡' end)isSiginStr from (
select a.Contacts,a.ContactsPhone,a.SchoolLeaders,a.LContactsPhone,a.CityName,a.SchoolTypeName,a.CommunityName,a.CountyName,b.CommunityName as CommunityName2,a.SchoolCode,a.SchoolName,(COUNT(c.SignInCode)+COUNT(d.SchoolCode))as'isSigin' 
from report_school a 
inner join report_community b on a.CommunityName=b.CommunityCode
left join (select * from Report_NoonSignIn where CONVERT(varchar(100),CreateDate,23)='" + dateTimeNow + @"') c on a.SchoolCode=c.SchoolCode
left join (select SchoolCode  from Report_Suspension where SuspnDate='" + dateTimeNow + @"' and IsClasses='停课' and SuspensionType='全校')d on a.SchoolCode=d.SchoolCode
group by a.Contacts,a.ContactsPhone,a.SchoolLeaders,a.LContactsPhone,a.CityName,a.SchoolTypeName,a.CommunityName,a.CountyName,b.CommunityName,a.SchoolCode,a.SchoolName
)s001 where 1=1 " + wheregrade + schooltypenamew + @" @swhere)m group by CountyName";

                        // First pass: only '幼儿园' and '托育点' schools, whose county recipients are
                        // matched further down by usercode ending in 'ty'.
                        string orgsql001 = sqlnowtime.Replace("@swhere", " and SchoolTypeName in ('幼儿园','托育点') ");
                        Action.ResetTable(orgsql001);
                        CYQ.Data.Table.MDataTable orgsql_010_001 = Action.Select();
                        #region 全幼儿园
                        if (orgsql_010_001.Rows.Count > 0)
                        {
                            string phonestr = string.Empty;
                            foreach (var item in orgsql_010_001.Rows)
                            {
                                // Counties with a zero count are skipped, so they get no detail
                                // row, no header and no SMS.
                                int numcont = item.Get<int>("num", 0);
                                if (numcont > 0)
                                {
                                    string countyname = item.Get<string>("CountyName", "");
                                    phonestr = string.Empty;
                                    // Selects county users holding role 'qujk' or 'xianqu'. A user
                                    // with both roles appears twice after the join, so their
                                    // phones can be added twice.
                                    string phonesql001 = @"select * from (select a.* from adf_user a inner join adf_userrole b on a.usercode=b.UserCode where b.RoleCode ='qujk' or b.RoleCode='xianqu')v where CountyName='" + countyname.Replace("'", "''") + "' and usercode like'%ty'";
                                    Action.ResetTable(phonesql001);
                                    var phonesqlr = Action.Select();
                                    foreach (var item1 in phonesqlr.Rows)
                                    {
                                        // Up to three phones per user are added, each only if
                                        // CheckPhoneIsAble accepts it, giving a comma-terminated
                                        // list.
                                        if (CheckPhoneIsAble(item1.Get<string>("fzcellphone1", "")))
                                        {
                                            phonestr += item1.Get<string>("fzcellphone1", "") + ",";
                                        }
                                        if (CheckPhoneIsAble(item1.Get<string>("fzcellphone2", "")))
                                        {
                                            phonestr += item1.Get<string>("fzcellphone2", "") + ",";
                                        }
                                        if (CheckPhoneIsAble(item1.Get<string>("fzcellphone3", "")))
                                        {
                                            phonestr += item1.Get<string>("fzcellphone3", "") + ",";
                                        }
                                    }
                                    // One MessageCode per county links its single detail row to
                                    // its header row.
                                    string MessageCode = Guid.NewGuid().ToString();
                                    string ph = phonestr;
                                    Action.ResetTable("Report_PhoneMessage_detail");
                                    Action.Set("MessageDetailCode", Guid.NewGuid().ToString());
                                    Action.Set("MessageCode", MessageCode);
                                    // The county name is stored in SendCommunityCode, with
                                    // SendCountyName and SchoolCode left empty.
                                    Action.Set("SendCommunityCode", countyname);
                                    Action.Set("SendCityName", "上海市");
                                    Action.Set("SendCountyName", "");
                                    Action.Set("SchoolCode", "");
                                    // The detail row stores the whole comma-separated recipient
                                    // list, including the trailing comma, rather than one phone
                                    // per row.
                                    Action.Set("PhoneNumber", ph);
                                    if (!Action.Insert())
                                    {
                                        Action.RollBack();
                                        throw new Exception("短信记录保存失败");
                                    }
                                    Action.ResetTable("Report_PhoneMessage");
                                    Action.Set("MessageCode", MessageCode);
                                    Action.Set("CreateDate", DateTime.Now);
                                    Action.Set("CreateUserCode", "admin");
                                    Action.Set("title", DateTime.Now.ToString("yyyyMMddHHmmss") + "催报自动群发<打卡>(区领导人)");
                                    Action.Set("message", message001);
                                    Action.Set("SchoolCodeArr", "");
                                    // All recipients of a county go in a single gateway request;
                                    // there is no 100-number batching here.
                                    if (!string.IsNullOrEmpty(ph))
                                    {
                                        ph = ph.TrimEnd(',');
                                        string content = (HttpUtility.UrlEncode(message001, Encoding.Default));
                                        string phspilder = ph.TrimEnd(',');
                                        string param = "username=" + SmsUsername + "&password=" + SmsPassword + "&destAddr=" + phspilder + "&content=" + content + "&reqReport=true";
                                        Root root = new Root();
                                        string json = string.Empty;
                                        try
                                        {
                                            json = HttpGet(SmsGateway + "/api/http/SendSmsMessage", param);
                                            root = JsonConvert.DeserializeObject<Root>(json);
                                            Action.Set("batchId", root.batchId);
                                            Action.Set("code", root.code);
                                        }
                                        catch (Exception)
                                        {
                                            // Fallback parse of the raw reply when the request or
                                            // deserialisation throws; null is recorded as code 400
                                            // with an empty batchId.
                                            root = ReadRoot(json);
                                            if (root == null)
                                            {
                                                Action.Set("batchId", "");
                                                Action.Set("code", 400);
                                            }
                                            else
                                            {
                                                Action.Set("batchId", root.batchId);
                                                Action.Set("code", root.code);
                                            }
                                        }
                                    }
                                    // The header is inserted even when the county had no valid
                                    // phone, without batchId or code.
                                    if (!Action.Insert())
                                    {
                                        Action.RollBack();
                                        throw new Exception("短信记录保存失败");
                                    }
                                }
                            }
                        }
                        #endregion

                        // Second pass over every school type except kindergartens and childcare
                        // points; its recipients are users whose usercode ends in 'zxx'.
                        string orgsql002 = sqlnowtime.Replace("@swhere", " and SchoolTypeName not in ('幼儿园','托育点') ");
                        Action.ResetTable(orgsql002);
                        CYQ.Data.Table.MDataTable orgsql_010_002 = Action.Select();
                        #region 非幼儿园
                        if (orgsql_010_002.Rows.Count > 0)
                        {
                            string phonestr = string.Empty;
                            foreach (var item in orgsql_010_002.Rows)
                            {
                                // Skips counties whose school count is zero.
                                int numcont = item.Get<int>("num", 0);
                                if (numcont > 0)
                                {
                                    string countyname = item.Get<string>("CountyName", "");
                                    phonestr = string.Empty;
                                    // Same role lookup as the first pass, filtered to usercodes
                                    // ending in 'zxx' instead of 'ty'.
                                    string phonesql001 = @"select * from (select a.* from adf_user a inner join adf_userrole b on a.usercode=b.UserCode where b.RoleCode ='qujk' or b.RoleCode='xianqu')v where CountyName='" + countyname.Replace("'", "''") + "' and usercode like'%zxx'";
                                    Action.ResetTable(phonesql001);
                                    var phonesqlr = Action.Select();
                                    foreach (var item1 in phonesqlr.Rows)
                                    {
                                        if (CheckPhoneIsAble(item1.Get<string>("fzcellphone1", "")))
                                        {
                                            phonestr += item1.Get<string>("fzcellphone1", "") + ",";
                                        }
                                        if (CheckPhoneIsAble(item1.Get<string>("fzcellphone2", "")))
                                        {
                                            phonestr += item1.Get<string>("fzcellphone2", "") + ",";
                                        }
                                        if (CheckPhoneIsAble(item1.Get<string>("fzcellphone3", "")))
                                        {
                                            phonestr += item1.Get<string>("fzcellphone3", "") + ",";
                                        }
                                    }
                                    // Each county in this pass gets its own MessageCode, separate
                                    // from any header for the same county in the first pass.
                                    string MessageCode = Guid.NewGuid().ToString();
                                    string ph = phonestr;
                                    Action.ResetTable("Report_PhoneMessage_detail");
                                    Action.Set("MessageDetailCode", Guid.NewGuid().ToString());
                                    Action.Set("MessageCode", MessageCode);
                                    Action.Set("SendCommunityCode", countyname);
                                    Action.Set("SendCityName", "上海市");
                                    Action.Set("SendCountyName", "");
                                    Action.Set("SchoolCode", "");
                                    Action.Set("PhoneNumber", ph);
                                    if (!Action.Insert())
                                    {
                                        Action.RollBack();
                                        throw new Exception("短信记录保存失败");
                                    }
                                    Action.ResetTable("Report_PhoneMessage");
                                    Action.Set("MessageCode", MessageCode);
                                    Action.Set("CreateDate", DateTime.Now);
                                    Action.Set("CreateUserCode", "admin");
                                    Action.Set("title", DateTime.Now.ToString("yyyyMMddHHmmss") + "催报自动群发<打卡>(区领导人)");
                                    Action.Set("message", message001);
                                    Action.Set("SchoolCodeArr", "");
                                    // Sends one request with every collected number; an empty list
                                    // skips the gateway call, but both rows are still written.
                                    if (!string.IsNullOrEmpty(ph))
                                    {
                                        ph = ph.TrimEnd(',');
                                        string content = (HttpUtility.UrlEncode(message001, Encoding.Default));
                                        string phspilder = ph.TrimEnd(',');
                                        string param = "username=" + SmsUsername + "&password=" + SmsPassword + "&destAddr=" + phspilder + "&content=" + content + "&reqReport=true";
                                        Root root = new Root();
                                        string json = string.Empty;
                                        try
                                        {
                                            json = HttpGet(SmsGateway + "/api/http/SendSmsMessage", param);
                                            root = JsonConvert.DeserializeObject<Root>(json);
                                            Action.Set("batchId", root.batchId);
                                            Action.Set("code", root.code);
                                        }
                                        catch (Exception)
                                        {
                                            // Fallback parse of the raw reply; a null result is
                                            // stored as code 400 with an empty batchId.
                                            root = ReadRoot(json);
                                            if (root == null)
                                            {
                                                Action.Set("batchId", "");
                                                Action.Set("code", 400);
                                            }
                                            else
                                            {
                                                Action.Set("batchId", root.batchId);
                                                Action.Set("code", root.code);
                                            }
                                        }
                                    }
                                    // A failed header insert rolls back the whole run, both passes
                                    // included.
                                    if (!Action.Insert())
                                    {
                                        Action.RollBack();
                                        throw new Exception("短信记录保存失败");
                                    }
                                }
                            }
                        }
                        #endregion

                    }
                    catch (Exception ex)
                    {
                        // Logs and swallows the exception, so the caller receives no error.
                        Action.RollBack();
                        exeMsg.RetValue = ex.ToString();
                        exeMsg.RetStatus = 400;
                        LogHelper.WriteLog(DateTime.Now.ToString() + "催报自动群发<打卡>(区领导人)报错：" + ex.ToString());
                    }
                    finally
                    {
                        // Ends the transaction on every path after it opens.
                        Action.EndTransation();
                    }
                }
            }
        }
        /// <summary>
        /// 苗子预警短信群发
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="curphone"></param>
        /// <param name="miaomessage"></param>
        public void DoQLetterAllSent(string conn, string curphone, string miaomessage)
        {
            // Receives the exception text and status 400 in the catch below; nothing else in the
            // method reads it.
            ExeMsgInfo exeMsg = new ExeMsgInfo();
            // Keeps the caller's default recipients, because curphone is rebuilt for each record
            // and must start from this value every time.
            string cuphone = curphone;

            //记录短信消息
            using (MAction Action = new MAction("Report_PhoneMessage", conn))
            {
                cache.Clear();
                try
                {
                    // All detail and header inserts for every selected record share this
                    // transaction, so one failed insert discards the whole run.
                    Action.BeginTransation();
                    // Picks seedling records created in the last 30 days that have no
                    // Report_QPhoneMessage_detail row. Because a record's SeedlingCode is written
                    // to that table when it is sent, each record is selected only until a send for
                    // it commits. gradeclass is returned as an empty string.
                    string jgsqlall = @"  SELECT a.*,
--STUFF(
--(SELECT ',' + convert(varchar(10),Grade)+'('+convert(varchar(10),Class)+')'
--FROM (select SeedlingCode,Grade,Class from  report_seedlingcases group by SeedlingCode,Grade,Class)s001
--WHERE SeedlingCode=a.SeedlingCode
--FOR xml path('')
--),1,1,''
--)gradeclass
''gradeclass
from report_vseedlingdetail a
where CONVERT(datetime,CreateDate)>=dateadd(day, -30, getdate()) and  SeedlingCode not in (select SeedlingCode from Report_QPhoneMessage_detail)";
                    Action.ResetTable(jgsqlall);
                    CYQ.Data.Table.MDataTable jgsqlall001 = Action.Select();
                    if (jgsqlall001.Rows.Count > 0)
                    {
                        foreach (var r in jgsqlall001.Rows)
                        {
                            //校级、区级预警不发送给默认收信人
                            string isseedlingclaim = r.Get<string>("SeedlingClaim", "");
                            // Restores the default recipients before the check below, which may
                            // clear them for this record only.
                            curphone = cuphone;
                            // Claims containing '校级' or '区级' are not sent to the default
                            // recipients.
                            if (isseedlingclaim.Contains("校级") || isseedlingclaim.Contains("区级"))
                            {
                                curphone = "";
                            }
                            string MessageCode = Guid.NewGuid().ToString();
                            Action.ResetTable("report_school");
                            // Looks up the record's school by code, with quotes doubled inside the
                            // literal.
                            string whe002 = $" schoolcode ='{r.Get<string>("SchoolCode", "").Replace("'", "''")}'";
                            var dt002 = Action.Select(whe002) ?? new MDataTable();
                            //学校已不在学校表：跳过此条
                            if (dt002.Rows.Count == 0)
                            {
                                // A record whose school is missing from report_school gets no
                                // detail row, so it is selected again on the next run.
                                continue;
                            }
                            string SchoolTypeName = dt002.Rows[0].Get<string>("SchoolTypeName", "");
                            string CountyName = dt002.Rows[0].Get<string>("CountyName", "");

                            string gfphone = string.Empty;
                            MDataTable dtr = new MDataTable();
                            #region 获取分管经手电话
                            // County users are added only for claims containing '市级', '区级' or
                            // '发热'; other claims reach only the defaults and the school contacts.
                            if (isseedlingclaim.Contains("市级") || isseedlingclaim.Contains("区级") || isseedlingclaim.Contains("发热"))
                            {
                                // Kindergartens and childcare points go to county users whose
                                // usercode ends in 'ty', and all other types go to those ending in
                                // 'zxx'. Both use the same 'qujk' or 'xianqu' role filter.
                                if (SchoolTypeName == "幼儿园" || SchoolTypeName == "托育点")
                                {
                                    string usersql = @"select * from (select a.* from adf_user a inner join adf_userrole b on a.usercode=b.UserCode where b.RoleCode ='qujk' or b.RoleCode='xianqu')v where CountyName='" + CountyName.Replace("'", "''") + "' and usercode like'%ty'";
                                    Action.ResetTable(usersql);
                                    dtr = Action.Select();
                                }
                                else
                                {
                                    string usersql = @"select * from (select a.* from adf_user a inner join adf_userrole b on a.usercode=b.UserCode where b.RoleCode ='qujk' or b.RoleCode='xianqu')v where CountyName='" + CountyName.Replace("'", "''") + "' and usercode like'%zxx'";
                                    Action.ResetTable(usersql);
                                    dtr = Action.Select();
                                }
                                foreach (var dr1 in dtr.Rows)
                                {
                                    // Adds up to three personal phones and the department phone
                                    // per user, each only if CheckPhoneIsAble accepts it.
                                    if (CheckPhoneIsAble(dr1.Get<string>("fzcellphone1", "")))
                                    {
                                        gfphone = gfphone + dr1.Get<string>("fzcellphone1", "") + ",";
                                    }
                                    if (CheckPhoneIsAble(dr1.Get<string>("fzcellphone2", "")))
                                    {
                                        gfphone = gfphone + dr1.Get<string>("fzcellphone2", "") + ",";
                                    }
                                    if (CheckPhoneIsAble(dr1.Get<string>("fzcellphone3", "")))
                                    {
                                        gfphone = gfphone + dr1.Get<string>("fzcellphone3", "") + ",";
                                    }
                                    if (CheckPhoneIsAble(dr1.Get<string>("departmentcellphone", "")))
                                    {
                                        gfphone = gfphone + dr1.Get<string>("departmentcellphone", "") + ",";
                                    }
                                }
                            }

                            #endregion
                            // County phones come first, then the defaults. The result is
                            // normalised to exactly one trailing comma so the school phones below
                            // append cleanly. For example, "139…," plus "137…" becomes
                            // "139…,137…,".
                            curphone = gfphone + curphone;
                            if (!string.IsNullOrEmpty(curphone))
                            {
                                curphone = curphone.TrimEnd(',');
                                curphone = curphone + ",";
                            }

                            Action.ResetTable("Report_QPhoneMessage_detail");
                            Action.Set("MessageDetailCode", Guid.NewGuid().ToString());
                            Action.Set("MessageCode", MessageCode);
                            // The detail row is built from the report_school row, not from the
                            // seedling record, apart from SeedlingCode.
                            Action.Set("SendCommunityCode", dt002.Rows[0].Get<string>("CommunityName", ""));
                            Action.Set("SendCityName", dt002.Rows[0].Get<string>("CityName", ""));
                            Action.Set("SendCountyName", dt002.Rows[0].Get<string>("CountyName", ""));
                            Action.Set("SchoolCode", dt002.Rows[0].Get<string>("SchoolCode", ""));
                            // Storing SeedlingCode here is what excludes this record from the
                            // selection query once the transaction commits.
                            Action.Set("SeedlingCode", r.Get<string>("SeedlingCode", ""));
                            // PhoneNumber holds only the leader phone as stored, even if it fails
                            // validation; the full recipient list goes to QPhoneNumber.
                            Action.Set("PhoneNumber", dt002.Rows[0].Get<string>("LContactsPhone", ""));
                            // The school leader phone and contact phone are appended last, each
                            // only if it validates.
                            if (CheckPhoneIsAble(dt002.Rows[0].Get<string>("LContactsPhone", "")))
                            {
                                curphone = curphone + dt002.Rows[0].Get<string>("LContactsPhone", "") + ",";
                            }
                            if (CheckPhoneIsAble(dt002.Rows[0].Get<string>("ContactsPhone", "")))
                            {
                                curphone = curphone + dt002.Rows[0].Get<string>("ContactsPhone", "") + ",";
                            }

                            if (!string.IsNullOrEmpty(curphone))
                            {
                                curphone = curphone.TrimEnd(',');
                            }
                            Action.Set("QPhoneNumber", curphone);
                            if (!Action.Insert())
                            {
                                Action.RollBack();
                                throw new Exception("短信记录保存失败");
                            }

                            // Fills the template placeholders with the school name, the record's
                            // CreateDate (or now if absent) as yyyy-MM-dd, and the seedling claim
                            // text.
                            string message001 = miaomessage.Replace("{学校名称}", r.Get<string>("SchoolName", "")).Replace("{时间}", r.Get<DateTime>("CreateDate", DateTime.Now).ToString("yyyy-MM-dd")).Replace("{苗子名称}", r.Get<string>("SeedlingClaim", ""));
                            // Switches the target to the header table before the gateway result
                            // and header fields are set on it.
                            Action.ResetTable("Report_PhoneMessage");

                            string content = (HttpUtility.UrlEncode(message001, Encoding.Default));
                            // All recipients of the record go in one request; the message is
                            // URL-encoded in the system default code page, and the numbers are not
                            // encoded.
                            string param = "username=" + SmsUsername + "&password=" + SmsPassword + "&destAddr=" + curphone + "&content=" + content + "&reqReport=true";
                            //发送短信开始
                            Root root = new Root();
                            string json = string.Empty;
                            try
                            {
                                json = HttpGet(SmsGateway + "/api/http/SendSmsMessage", param);
                                root = JsonConvert.DeserializeObject<Root>(json);
                                Action.Set("batchId", root.batchId);
                                Action.Set("code", root.code);
                            }
                            catch (Exception)
                            {
                                // Fallback parse of the raw reply when the request or
                                // deserialisation throws; null is stored as code 400 with an empty
                                // batchId.
                                root = ReadRoot(json);
                                if (root == null)
                                {
                                    Action.Set("batchId", "");
                                    Action.Set("code", 400);
                                }
                                else
                                {
                                    Action.Set("batchId", root.batchId);
                                    Action.Set("code", root.code);
                                }
                            }
                            Action.Set("MessageCode", MessageCode);
                            Action.Set("CreateDate", DateTime.Now);
                            Action.Set("CreateUserCode", "admin");
                            // The title carries a timestamp, the school name and the claim, so
                            // each record produces its own header.
                            Action.Set("title", DateTime.Now.ToString("yyyyMMddHHmmss") + "预警自动群发<" + r.Get<string>("SchoolName", "") + ":" + r.Get<string>("SeedlingClaim", "") + ">");
                            Action.Set("message", message001);
                            Action.Set("SchoolCodeArr", r.Get<string>("SchoolCode", ""));
                            // lettertype 1 marks these headers as alert messages; the reminder
                            // methods leave the column unset.
                            Action.Set("lettertype", 1);
                            //发送短信结束
                            if (!Action.Insert())
                            {
                                Action.RollBack();
                                throw new Exception("短信记录保存失败");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Rolling back removes every detail row written in this run, so their records
                    // are selected again next time. The exception is logged, not rethrown.
                    Action.RollBack();
                    exeMsg.RetValue = ex.ToString();
                    exeMsg.RetStatus = 400;
                    LogHelper.WriteLog(DateTime.Now.ToString() + "预警自动群发报错：" + ex.ToString());
                }
                finally
                {
                    // Ends the transaction on every path, including when the selection found no
                    // records.
                    Action.EndTransation();
                }
            }
        }
    }
}
