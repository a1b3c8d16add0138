/*
 * Sends SMS reminders about student absences and scheduled messages through an HTTP gateway, and
 * records each attempt in Report_PhoneMessage_detail and Report_PhoneMessage. The two closed-loop
 * senders run one grouped absence query and fill a message template per school. For each school
 * whose phone passes CheckPhoneIsAble, they insert a detail row, call HttpGet, then insert the
 * message row carrying the gateway's batchId and code, all inside one transaction on a single
 * MAction. The timed sender instead walks pending report_timingsend rows and acts only when the
 * current minute equals a row's reminder or send time, then marks that row done. All three build
 * the same query string from SmsUsername, SmsPassword and SmsGateway, and fall back to ReadRoot
 * when the reply cannot be parsed.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;
using System.ServiceModel.Channels;
using System.Net;
using System.Windows.Forms;
  
  
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using CYQ.Data;
using Adf.Core.Entity;
using Adf.Core.Util;
using CYQ.Data.Table;
using System.Security.Cryptography.X509Certificates;

namespace CompanyServer
{
    public partial class 上海直报 : Form  
    {
        //终止
        public void DoClosedLoopTSent(string conn, string message)
        {
            ExeMsgInfo m = new ExeMsgInfo();
            // One MAction serves every table in this method: ResetTable switches it between the
            // query, the detail table and the message table, so each group of Set calls must
            // follow the matching ResetTable, and all inserts share the transaction opened below.
            using (MAction action = new MAction("Report_PhoneMessage", conn))
            {
                cache.Clear();
                // Everything up to EndTransation in finally runs in one transaction, so a failed
                // insert for one school also rolls back the rows already written for earlier
                // schools, because the throw ends the whole loop.
                action.BeginTransation();
                try
                {
                    // Groups absence records dated three or more days back by school, skipping
                    // rows whose isBlackSchool is set, and keeps only schools that have a matching
                    // report_county row. DateDiff counts midnight boundaries, so an absence dated
                    // three calendar days ago counts at any hour. allcount is the number of joined
                    // absence rows per school. studentname joins names with ';' through FOR XML
                    // PATH, and STUFF drops the leading separator: names A and B give ';A;B', then
                    // 'A;B'.
                    string sql = @" select c.CountyName,c.CityName,c.CommunityName,c.SchoolCode,SchoolName,Contacts,ContactsPhone,SchoolLeaders,LContactsPhone,count(1)as'allcount'
,(stuff((
select ';'+s02.StudentName from Report_Student_Absence_Management s01 
inner join report_student_absence s02 on s01.AbsenceCode=s02.AbsenceCode 
inner join report_school s03 on s01.SchoolCode=s03.SchoolCode 
 where s02.SchoolCode=c.SchoolCode and isnull(s01.isBlackSchool,0)=0 and  DateDiff(dd,CONVERT(datetime,s02.AbsenceDate),getdate())>=3  FOR xml PATH('')), 1, 1, '')
)studentname 
from Report_Student_Absence_Management a 
inner join report_student_absence b on a.AbsenceCode=b.AbsenceCode
inner join report_school c on a.SchoolCode=c.SchoolCode 
inner join report_county d on c.CountyName=d.countyname
where isnull(isBlackSchool,0)=0 and  DateDiff(dd,CONVERT(datetime,b.AbsenceDate),getdate())>=3
group by c.CountyName,c.CityName,c.CommunityName,c.SchoolCode,SchoolName,Contacts,ContactsPhone,SchoolLeaders,LContactsPhone
 ";
                    string template = message;
                    action.ResetTable(sql);
                    MDataTable dt = action.Select();
                    // tempstr keeps the unfilled template, and template is reset from it at the
                    // top of each row, so the placeholders replaced for one school are present
                    // again for the next.
                    string tempstr = template;
                    foreach (MDataRow row in dt.Rows)
                    {
                        template = tempstr;
                        // messageCode links this school's detail row to its message row.
                        string messageCode = Guid.NewGuid().ToString();
                        string count = row.Get<string>("allcount", "");
                        string studentnames = row.Get<string>("studentname", "");
                        string phone = row.Get<string>("ContactsPhone", "");

                        // Example: the template '{学校}缺勤{数量}人：{名单}' with SchoolName X, allcount 2
                        // and studentname 'A;B' becomes 'X缺勤2人：A;B'. A missing column becomes an
                        // empty string.
                        template = template.Replace("{学校}", row.Get<string>("SchoolName", "")).Replace("{数量}", count).Replace("{名单}", studentnames);

                        // A school whose filler contact phone fails the check gets no rows and no
                        // SMS, and the loop moves on without logging it.
                        if (CheckPhoneIsAble(phone))
                        {
                            // The detail row is written before the SMS goes out. If its insert
                            // fails, the rollback and throw end the loop before any message for
                            // this school is sent.
                            action.ResetTable("Report_PhoneMessage_detail");
                            action.Set("MessageDetailCode", Guid.NewGuid().ToString());
                            action.Set("MessageCode", messageCode);
                            action.Set("SendCommunityCode", row.Get<string>("CommunityName", ""));
                            action.Set("SendCityName", row.Get<string>("CityName", ""));
                            action.Set("SendCountyName", row.Get<string>("CountyName", ""));
                            action.Set("SchoolCode", row.Get<string>("SchoolCode", ""));
                            action.Set("PhoneNumber", phone);
                            if (!action.Insert())
                            {
                                action.RollBack();
                                throw new Exception("短信记录保存失败");
                            }

                            //发送记录存储
                            action.ResetTable("Report_PhoneMessage");
                            // The message row's fields are staged here but inserted only after the
                            // send attempt, so the batchId and code returned by the gateway land
                            // in the same row.
                            action.Set("MessageCode", messageCode);
                            action.Set("CreateDate", DateTime.Now);
                            action.Set("CreateUserCode", "admin");
                            action.Set("title", DateTime.Now.ToString("yyyyMMddHHmmss") + "提醒闭环(填报人员)");
                            action.Set("message", template);
                            action.Set("SchoolCodeArr", row.Get<string>("SchoolCode", ""));
                            action.Set("lettertype", 0);

                            //发送短信
                            if (!string.IsNullOrEmpty(phone))
                            {
                                // The text is URL-encoded with Encoding.Default rather than UTF-8,
                                // so the bytes the gateway receives for the Chinese text depend on
                                // that setting.
                                string str = System.Web.HttpUtility.UrlEncode(template, Encoding.Default);
                                string param1 = string.Format("username={0}&password={1}&destAddr={2}&content={3}&reqReport=true", SmsUsername, SmsPassword, phone, str);
                                Root rt = new Root();
                                string result = string.Empty;
                                try
                                {
                                    // HttpGet throws on transport errors and non-success HTTP
                                    // statuses. In that case result stays empty and the catch
                                    // below records the outcome.
                                    result = HttpGet(SmsGateway + "/api/http/SendSmsMessage", param1);

                                    rt = JsonConvert.DeserializeObject<Root>(result);                                  
                                    action.Set("batchId", rt.batchId);
                                    action.Set("code", rt.code);
                                }
                                catch (Exception ex)
                                {                                    
                                    // ReadRoot receives whatever text arrived: the raw reply when
                                    // JSON parsing failed, or an empty string when the request
                                    // itself threw. A null result is recorded as code 400 with an
                                    // empty batchId.
                                    rt = ReadRoot(result);
                                    if (rt == null)
                                    {
                                        action.Set("batchId", "");
                                        action.Set("code", 400);
                                    }
                                    else
                                    {
                                        action.Set("batchId", rt.batchId);
                                        action.Set("code", rt.code);
                                    }
                                }

                            }
                            // The message row is inserted whether or not the send succeeded, so
                            // failures stay visible through its code column.
                            if (!action.Insert())
                            {
                                action.RollBack();
                                throw new Exception("短信记录保存失败");
                            }



                        }
                    }


                }
                catch (Exception ex)
                {
                    // Rolls back the rows written so far, but SMS already sent for earlier schools
                    // cannot be recalled. The error is logged and swallowed, so the caller sees no
                    // exception.
                    action.RollBack();
                    m.RetValue = ex.ToString();
                    m.RetStatus = 400;
                    LogHelper.WriteLog(DateTime.Now.ToString() + "提醒闭环(填报人员)报错：" + ex.ToString());
                }
                finally
                {
                    // Closes the transaction on both the success path and the failure path.
                    action.EndTransation();
                }
            }
        }
        //理由
        public void DoClosedLoopLSent(string conn, string message)
        {
            ExeMsgInfo m = new ExeMsgInfo();
            using (MAction action = new MAction("Report_PhoneMessage", conn))
            {
                cache.Clear();
                action.BeginTransation();
                try
                {
                    // Same grouping as the filler reminder but with a fourteen-day threshold: an
                    // absence dated 20 days ago counts, and one dated 10 days ago does not.
                    string sql = @" select c.CountyName,c.CityName,c.CommunityName,c.SchoolCode,SchoolName,Contacts,ContactsPhone,SchoolLeaders,LContactsPhone,count(1)as'allcount'
,(stuff((
select ';'+s02.StudentName from Report_Student_Absence_Management s01 
inner join report_student_absence s02 on s01.AbsenceCode=s02.AbsenceCode 
inner join report_school s03 on s01.SchoolCode=s03.SchoolCode 
 where s02.SchoolCode=c.SchoolCode and isnull(s01.isBlackSchool,0)=0 and  DateDiff(dd,CONVERT(datetime,s02.AbsenceDate),getdate())>=14  FOR xml PATH('')), 1, 1, '')
)studentname 
from Report_Student_Absence_Management a 
inner join report_student_absence b on a.AbsenceCode=b.AbsenceCode
inner join report_school c on a.SchoolCode=c.SchoolCode 
inner join report_county d on c.CountyName=d.countyname
where isnull(isBlackSchool,0)=0 and  DateDiff(dd,CONVERT(datetime,b.AbsenceDate),getdate())>=14
group by c.CountyName,c.CityName,c.CommunityName,c.SchoolCode,SchoolName,Contacts,ContactsPhone,SchoolLeaders,LContactsPhone
 ";
                    string template = message;
                    action.ResetTable(sql);
                    MDataTable dt = action.Select();
                    string tempstr = template;
                    foreach (MDataRow row in dt.Rows)
                    {
                        template = tempstr;
                        string messageCode = Guid.NewGuid().ToString();
                        string count = row.Get<string>("allcount", "");
                        string studentnames = row.Get<string>("studentname", "");
                        // This variant texts the school leader's number, LContactsPhone. A school
                        // with a valid filler phone but an invalid leader phone is therefore
                        // skipped here.
                        string phone = row.Get<string>("LContactsPhone", "");

                        template = template.Replace("{学校}", row.Get<string>("SchoolName", "")).Replace("{数量}", count).Replace("{名单}", studentnames);

                        if (CheckPhoneIsAble(phone))
                        {
                            action.ResetTable("Report_PhoneMessage_detail");
                            action.Set("MessageDetailCode", Guid.NewGuid().ToString());
                            action.Set("MessageCode", messageCode);
                            action.Set("SendCommunityCode", row.Get<string>("CommunityName", ""));
                            action.Set("SendCityName", row.Get<string>("CityName", ""));
                            action.Set("SendCountyName", row.Get<string>("CountyName", ""));
                            action.Set("SchoolCode", row.Get<string>("SchoolCode", ""));
                            action.Set("PhoneNumber", phone);
                            if (!action.Insert())
                            {
                                action.RollBack();
                                throw new Exception("短信记录保存失败");
                            }

                            //发送记录存储
                            action.ResetTable("Report_PhoneMessage");
                            action.Set("MessageCode", messageCode);
                            action.Set("CreateDate", DateTime.Now);
                            action.Set("CreateUserCode", "admin");
                            // The title suffix separates these rows from the filler reminders that
                            // DoClosedLoopTSent writes.
                            action.Set("title", DateTime.Now.ToString("yyyyMMddHHmmss") + "提醒闭环(校领导)");
                            action.Set("message", template);
                            action.Set("SchoolCodeArr", row.Get<string>("SchoolCode", ""));
                            action.Set("lettertype", 0);

                            //发送短信
                            if (!string.IsNullOrEmpty(phone))
                            {
                                string str = System.Web.HttpUtility.UrlEncode(template, Encoding.Default);
                                string param1 = string.Format("username={0}&password={1}&destAddr={2}&content={3}&reqReport=true", SmsUsername, SmsPassword, phone, str);
                                Root rt = new Root();
                                string result = string.Empty;
                                try
                                {
                                    result = HttpGet(SmsGateway + "/api/http/SendSmsMessage", param1);

                                    rt = JsonConvert.DeserializeObject<Root>(result);                                   
                                    action.Set("batchId", rt.batchId);
                                    action.Set("code", rt.code);
                                }
                                catch (Exception ex)
                                {
                                    rt = ReadRoot(result);
                                    if (rt == null)
                                    {
                                        action.Set("batchId", "");
                                        action.Set("code", 400);
                                    }
                                    else
                                    {
                                        action.Set("batchId", rt.batchId);
                                        action.Set("code", rt.code);
                                    }
                                }

                            }
                            if (!action.Insert())
                            {
                                action.RollBack();
                                throw new Exception("短信记录保存失败");
                            }



                        }
                    }


                }
                catch (Exception ex)
                {
                    // Handled as in the filler variant: the transaction is rolled back, the error
                    // is logged under the leader title, and nothing is rethrown.
                    action.RollBack();
                    m.RetValue = ex.ToString();
                    m.RetStatus = 400;
                    LogHelper.WriteLog(DateTime.Now.ToString() + "提醒闭环(校领导)报错：" + ex.ToString());
                }
                finally
                {
                    action.EndTransation();
                }
            }
        }
        /// <summary>
        /// Meant to be called repeatedly, at least once a minute. Reminder and send times match
        /// only when the current time, formatted to the minute, equals them, so a minute with no
        /// call is never caught up.
        /// </summary>
        public void DoAtuoLoopTSent(string conn)
        {

            using (MAction action = new MAction("report_timingsend", conn))
            {
                cache.Clear();
                // A null select result becomes an empty table, so the loop then does nothing.
                MDataTable tb = action.Select(" sendstatus=0 ") ?? new MDataTable();
                string phone = string.Empty;
                string SendMessageCode =string.Empty;
                using (MAction action1 = new MAction("adf_datadic", conn))
                {
                    // phone is the notification number stored under the dictionary entry
                    // mrsprphone. With no entry it is empty, and the reminder and confirmation
                    // requests still go out with an empty destination.
                    MDataTable tb1 = action1.Select(" diccode='mrsprphone' ");
                    phone = (tb1.Rows.Count > 0 ? tb1.Rows[0] : new MDataRow()).Get<string>("dicvalue", "");
                   
                }
               
                foreach (MDataRow row in tb.Rows)
                {
                    // A null column falls back to DateTime.Now, which matches the current minute,
                    // so a row with no time set fires on the first call.
                    string sendtime = row.Get<DateTime>("sendappointmenttime", DateTime.Now).ToString("yyyy-MM-dd HH:mm");
                    string reminder = row.Get<DateTime>("remindertime", DateTime.Now).ToString("yyyy-MM-dd HH:mm");
                    string sendmessage = row.Get<string>("sendmessage", "");
                    string sendphone = row.Get<string>("sendphone", "");
                    string wxteamname = row.Get<string>("wxteamname", "");
                    string timingsendcode = row.Get<string>("timingsendcode", "");

                    //提醒
                    if (DateTime.Now.ToString("yyyy-MM-dd HH:mm")==reminder)
                    {
                        string str = System.Web.HttpUtility.UrlEncode("短信即将在2分钟后发送", Encoding.Default);
                        string param1 = string.Format("username={0}&password={1}&destAddr={2}&content={3}&reqReport=true", SmsUsername, SmsPassword, phone, str);
                        string result = HttpGet(SmsGateway + "/api/http/SendSmsMessage", param1);
                    }

                    //发送时间
                    if (DateTime.Now.ToString("yyyy-MM-dd HH:mm") == sendtime)
                    {                       
                            // sent becomes true only when both the gateway request and the JSON
                            // parse succeed, and it gates the confirmation message below.
                            bool sent = false;
                            //保存发送消息
                            action.ResetTable("Report_PhoneMessage");
                            // With no sendphone, nothing is stored or sent, but the row is still
                            // marked done below.
                            if (!string.IsNullOrEmpty(sendphone))
                            {
                                string theMessageCode = Guid.NewGuid().ToString();
                                action.ResetTable("Report_PhoneMessage_detail");
                                action.Set("MessageDetailCode", Guid.NewGuid().ToString());
                                action.Set("MessageCode", theMessageCode);
                                // Fixed values take the place of a school's location, so these
                                // leader texts share the detail table with the closed-loop rows.
                                action.Set("SendCommunityCode", "2df768c3-0620-4cfa-b854-7c722858df5f");
                                action.Set("SendCityName", "上海市");
                                action.Set("SendCountyName", "市级日报领导短信");
                                action.Set("SchoolCode", "");
                                action.Set("PhoneNumber", sendphone);
                                // No transaction is begun in this method, and a failed insert does
                                // not stop the flow: the message row and the sendstatus update
                                // still follow.
                                if (!action.Insert())
                                {
                                    action.RollBack();
                                }

                                //发送记录存储
                                action.ResetTable("Report_PhoneMessage");
                                action.Set("MessageCode", theMessageCode);
                                action.Set("CreateDate", DateTime.Now);
                                action.Set("CreateUserCode", "admin");
                                action.Set("title", DateTime.Now.ToString("yyyyMMddHHmmss") + "市级日报领导短信");
                                action.Set("message", sendmessage);
                                action.Set("SchoolCodeArr","");
                                action.Set("lettertype", 0);
                              
                                //发送短信
                                if (!string.IsNullOrEmpty(sendphone))
                                {
                                    // The leading newline goes only into the sent text; the stored
                                    // message column holds sendmessage unchanged.
                                    string str = System.Web.HttpUtility.UrlEncode("\n"+ sendmessage, Encoding.Default);
                                    string param1 = string.Format("username={0}&password={1}&destAddr={2}&content={3}&reqReport=true", SmsUsername, SmsPassword, sendphone, str);
                                    Root rt = new Root();
                                    string result = string.Empty;
                                    try
                                    {
                                        result = HttpGet(SmsGateway + "/api/http/SendSmsMessage", param1);
                                        rt = JsonConvert.DeserializeObject<Root>(result);                                        
                                        action.Set("batchId", rt.batchId);
                                        action.Set("code", rt.code);
                                        sent = true;
                                    }
                                    catch (Exception ex)
                                    {
                                        rt = ReadRoot(result);
                                        if (rt == null)
                                        {
                                            action.Set("batchId", "");
                                            action.Set("code", 400);
                                        }
                                        else
                                        {
                                            action.Set("batchId", rt.batchId);
                                            action.Set("code", rt.code);
                                        }
                                    }

                                }
                                if (!action.Insert())
                                {
                                    action.RollBack();
                                }

                            }



                        // Builds the confirmation sent to the dictionary phone. It goes out only
                        // when the gateway reply parsed.
                        string param = string.Format("username={0}&password={1}&destAddr={2}&content={3}&reqReport=true", SmsUsername, SmsPassword, phone, System.Web.HttpUtility.UrlEncode("短信发送成功", Encoding.Default));

                            if (sent)
                            {
                                HttpGet(SmsGateway + "/api/http/SendSmsMessage", param);
                            }

                            // sendstatus becomes 1 whatever the outcome, so a failed send is not
                            // retried on later calls. Quotes in timingsendcode are doubled to keep
                            // the SQL literal intact, so a'b becomes a''b.
                            action.ResetTable("report_timingsend");
                            action.Set("sendstatus", 1);
                            action.Update("timingsendcode='"+ (timingsendcode ?? "").Replace("'", "''") + "'");
                        

                    }
                }

            }

        }
        /// <summary>
        /// A null input throws at Length. Taken together, the patterns accept any string of exactly
        /// eleven digits starting with 1 through the last one. For example, '13912345678' passes,
        /// '1391234567' fails the length check, and '2391234567x' matches none of them.
        /// </summary>
        public static bool CheckPhoneIsAble(string input)
        {
            if (input.Length < 11)
                return false;

            string CM = "^1[35789][01379]\\d{8}$";
            Regex regexCM = new Regex(CM);
            string CU = "^1[34578][01256]\\d{8}";
            Regex regexCU = new Regex(CU);
            string CT = "^(1[0123456789]\\d{8}|1[345678][012356789]\\d{8})$";
            Regex regexCT = new Regex(CT);
            string changKuai = "^1[0123456789][0123456789]\\d{8}$";
            Regex regexchangKuai = new Regex(changKuai);
            if (regexCM.IsMatch(input) || regexCU.IsMatch(input) || regexCT.IsMatch(input) || regexchangKuai.IsMatch(input))
                return true;
            else
                return false;
        }
        /// <summary>
        /// Get请求   
        /// </summary>   
        /// <param name="Url">URL</param>
        /// <param name="postDataStr">URL参数</param>
        /// <returns></returns>
        public static string HttpGet(string Url, string postDataStr)
        {
            // The '?' is added only for a non-empty query. postDataStr must already be
            // URL-encoded, because it is appended as it is.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url + (postDataStr == "" ? "" : "?") + postDataStr);
            request.Method = "GET";
            // This GET carries no body. The reply is decoded as UTF-8 below, whatever charset the
            // response declares.
            request.ContentType = "text/html;charset=UTF-8";

            // GetResponse throws WebException for transport failures and non-success statuses,
            // which the callers catch. The using blocks close the response and reader on every
            // path.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (Stream myResponseStream = response.GetResponseStream())
            using (StreamReader myStreamReader = new StreamReader(myResponseStream, Encoding.GetEncoding("utf-8")))
            {
                return myStreamReader.ReadToEnd();
            }
        }
    }
}
