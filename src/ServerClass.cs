/*
 * Sends the queued rows of adf_messagecenter and stores connection settings beside the executable.
 * SendMessage reads unsent rows, hands each to SendWx or SendMail by sendtype, and marks a row
 * sent only when the sender returns RetStatus 100; every failure uses 400. SendWx takes the first
 * enabled adf_wxcfg row and gets a token through GetAccessToken, which keeps one token row in
 * adf_wxaccesstoken and fetches a new token with GetJsonStr when needed. SendMail uses the first
 * enabled adf_emailcfg row. WriteTxt, WriteTxtFull, Read and ReadDataTable keep and look up
 * connection strings in data.txt.
 */
using Adf.Core.Db;
using Adf.Core.Entity;
using Adf.Core.Util;
using Adf.Core.WebChat;
using Adf.Core.WebChat.Entity;
using CYQ.Data;
using CYQ.Data.Table;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace CompanyServer
{
    static class ServerClass
    {
        /// <summary>
        /// Returns an empty string when the query on adf_messagecenter succeeds and the exception
        /// message otherwise, so callers treat empty as a working connection.
        /// </summary>
        public static string ConnectTest(string con)
        {
            string strErr = "";
            try
            {
                using (MAction mAction = new MAction("adf_messagecenter", con))
                {
                    var vars = mAction.Select(0, " 1=1 ");
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
            return strErr;
        }
        /// <summary>
        /// Names the table holding the single cached token row; GetAccessToken replaces that row
        /// and SendWx empties the table.
        /// </summary>
        private static string CurrentTableName = "adf_wxaccesstoken";
        /// <summary>
        /// Base address of the WeChat API, from App.config.
        /// </summary>
        static readonly string WeChatApi = ConfigurationManager.AppSettings["WeChatApi"];
        public static void SendMessage(string con)
        {
            // Turns off CYQ.Data's automatic caching before any query in this run.
            AppConfig.Cache.IsAutoCache = false;
            MDataTable allMsg = new MDataTable();
            try
            {
                using (MAction mAction = new MAction("adf_messagecenter", con))
                {
                    // Rows come newest first by createdatetime; a null result becomes an empty
                    // table so the count check holds.
                    allMsg = mAction.Select("issend=0  order by createdatetime desc ") ?? new MDataTable();
                }
                if (allMsg.Rows.Count > 0)
                {
                    foreach (MDataRow mdr in allMsg.Rows)
                    {
                        ExeMsgInfo exeMsgInfo = new ExeMsgInfo();
                        // Starts as failure, so a sendtype other than 2 or 3 falls through to the
                        // failure log and the row stays unsent.
                        exeMsgInfo.RetStatus = 400;
                        int sendtype = mdr.Get<int>("sendtype", 0);
                        if (sendtype == 2)
                        {
                            // A missing openid or template code skips the row with a log entry;
                            // the row keeps issend=0 and is picked up again on every run.
                            if (string.IsNullOrWhiteSpace(mdr.Get<string>("wxopenid", "")) || string.IsNullOrWhiteSpace(mdr.Get<string>("wxtemplatecode", "")))
                            {
                                LogHelper.WriteLog("【" + mdr.Get<string>("sendcode", "") + "】请填写wxopenid或者模板wxtemplatecode!\r\n" + exeMsgInfo.RetValue, logpath);
                                continue;
                            }
                            exeMsgInfo = SendWx(mdr, con);
                        }
                        if (sendtype == 3)
                        {
                            string email = mdr.Get<string>("email", "").Trim();
                            if (string.IsNullOrEmpty(email))
                            {
                                // An empty e-mail address skips the row without any log entry.
                                continue;
                            }
                            exeMsgInfo = SendMail(mdr, con);
                            // SendMail failures bypass the failure log below, so a bad address or
                            // SMTP error leaves no entry from this loop.
                            if (exeMsgInfo.RetStatus == 400)
                            {
                                continue;
                            }
                        }
                        // Only status 100 updates the row. The sendcode is quoted with single
                        // quotes doubled, so A'1 becomes sendcode = 'A''1', and every row sharing
                        // that sendcode is marked sent.
                        if (exeMsgInfo.RetStatus == 100)
                        {
                            //update
                            string strwhere = " sendcode = '" + mdr.Get<string>("sendcode", "").Replace("'", "''") + "' ";
                            using (MAction mAction = new MAction("adf_messagecenter", con))
                            {
                                mAction.Data.Set("issend", 1);
                                // With issend=1 the row no longer matches the query above;
                                // sendtime records when it went out.
                                mAction.Data.Set("sendtime", DateTime.Now);
                                mAction.Update(strwhere, false);
                            }

                        }
                        else
                        {
                            LogHelper.WriteLog("【" + mdr.Get<string>("sendcode", "") + "】发送失败!\r\n" + exeMsgInfo.RetValue, logpath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the whole batch after logging and is rethrown to the caller;
                // rows updated before it stay marked as sent.
                Console.WriteLine(ex);
                LogHelper.WriteLog(ex.Message, logpath);
                throw;
            }
        }

        /// <summary>
        /// 微信
        /// </summary>
        /// <param name="mdr"></param>
        /// <param name="con"></param>
        /// <returns></returns>
        static ExeMsgInfo SendWx(MDataRow mdr, string con)
        {
            ExeMsgInfo msg = new ExeMsgInfo();
            msg.RetStatus = 100;
            string content = mdr.Get<string>("msgcontent", "");
            string openid = mdr.Get<string>("wxopenid", "");
            string templatecode = mdr.Get<string>("wxtemplatecode", "");
            MDataRow mdr2 = new MDataRow();
            using (MAction macfg = new MAction("adf_wxcfg", con))
            {
                // Only the first enabled configuration row is used; with none, mdr2 stays empty
                // and the appid check below fails.
                MDataTable cfgtb = macfg.Select(" isenabled = 1  ") ?? new MDataTable();
                if (cfgtb.Rows.Count > 0)
                {
                    mdr2 = cfgtb.Rows[0];
                }
            }

            string appid = mdr2.Get<string>("appid", "");
            string appsecret = mdr2.Get<string>("appsecret", "");
            mdr.Set("wxtemplatecode", templatecode);
            if (string.IsNullOrEmpty(openid))
            {
                msg.RetStatus = 400;
                msg.RetValue = "openid为空，无法发送,无法发送!";
                return msg;
            }
            if (string.IsNullOrEmpty(appid) || string.IsNullOrEmpty(appsecret) || string.IsNullOrEmpty(templatecode))
            {
                msg.RetStatus = 400;
                msg.RetValue = "微信配置错误,无法发送!";
                return msg;
            }
            string strErr = "";

            try
            {

                AccessToken tk = GetAccessToken(appid, appsecret, con);
                if (tk == null)
                {
                    msg.RetStatus = 400;
                    msg.RetValue = "请配置微信";
                    return msg;
                }

                var access_token = tk.access_token;
                String url = String.Format(WeChatApi + "/cgi-bin/message/template/send?access_token={0}", access_token);

                // msgcontent is inserted as raw JSON members after url, so it must hold something
                // like "data":{...} without outer braces; with content "data":{} the body becomes
                // { "touser":"X","template_id":"T","url":"","data":{}}.
                string sData = "{ \"touser\":\"" + openid + "\",\"template_id\":\"" + templatecode + "\",\"url\":\"\"," + content + "}";
                bool flg = true;
                int i = 0;
                do
                {
                    strErr = HttpPostData(url, sData);
                    // When the reply contains 40001 every cached token row is deleted; the
                    // remaining tries here keep the same url, and the next GetAccessToken call
                    // fetches a new token.
                    if (strErr.Contains("40001"))
                    {
                        using (MAction macfg = new MAction(CurrentTableName, con))
                        {
                            macfg.Delete(" 1=1 ");
                        }
                    }
                    // Success means the lower-cased reply contains "errmsg":"ok". At most three
                    // posts are made, each followed by a 100 ms pause; a reply that succeeds on
                    // the second try stops the loop with i = 2 and status 100.
                    flg = strErr.ToLower().Contains("\"errmsg\":\"ok\"");
                    i++;
                    Thread.Sleep(100);
                } while (!flg && i < 3);
                if (!flg)
                    msg.RetStatus = 400;
                // The last reply, or an exception message from HttpPostData, is kept in RetValue
                // for the failure log.
                msg.RetValue = strErr;
            }
            catch (Exception ex)
            {
                msg.RetStatus = 400;
                msg.RetValue = ex.ToString();
            }
            return msg;
        }
        private static string HttpPostData(string posturl, string postData)
        {
            // Posts the UTF-8 bytes and returns the reply body; on any exception it returns the
            // exception message instead, so callers can only tell a transport error from a reply
            // by its content.
            Stream outstream = null;
            Stream instream = null;
            StreamReader srRead = null;
            HttpWebResponse response = null;
            HttpWebRequest request = null;
            Encoding encoding = Encoding.UTF8;
            byte[] data = encoding.GetBytes(postData);

            // 准备请求...
            try
            {

                // 设置参数
                request = WebRequest.Create(posturl) as HttpWebRequest;
                CookieContainer cookieContainer = new CookieContainer();
                request.CookieContainer = cookieContainer;
                request.AllowAutoRedirect = true;
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                // Taken from the encoded array, not the string, because multi-byte characters make
                // them differ: a中 is 2 characters but 4 bytes.
                request.ContentLength = data.Length;
                outstream = request.GetRequestStream();
                outstream.Write(data, 0, data.Length);
                outstream.Close();
                //发送请求并获取相应回应数据
                response = request.GetResponse() as HttpWebResponse;
                //直到request.GetResponse()程序才开始向目标网页发送Post请求
                instream = response.GetResponseStream();
                srRead = new StreamReader(instream, encoding);
                string content = srRead.ReadToEnd();
                // Closing the reader gives the connection back; left open, the third post to the
                // same host waits for a free connection until it times out.
                srRead.Close();
                return content;

            }
            catch (Exception e)
            {
                return e.Message;
            }

        }

        public static AccessToken GetAccessToken(string appId, string appSecret, string con)
        {
            // Returns a cached token while it is from today and has more than 30 minutes left,
            // otherwise fetches and stores a new one. Returns null when a setting is empty, the
            // cache query fails, or the fetch gives no usable token.
            AccessToken accessToken = null;
            try
            {
                bool flag = false;
                if (string.IsNullOrEmpty(appId))
                {
                    throw new Exception("AppId未配置");
                }
                if (string.IsNullOrEmpty(appSecret))
                {
                    throw new Exception("AppSecret未配置");
                }
                // The cache is keyed by calendar day, so a token stored at 23:00 is not found
                // after midnight even while still valid.
                string strWhere = "tokengetdate=" + DbService.SetQuotesValue(DateTime.Now.ToString("yyyy-MM-dd"), true);

                MDataRow mdr = new MDataRow();
                MDataTable mdtPersonApp = new MDataTable();
                try
                {
                    using (MAction mAction = new MAction(CurrentTableName, con))
                    {
                        mdtPersonApp = mAction.Select(strWhere) ?? new MDataTable();
                        if (mdtPersonApp.Rows.Count > 0)
                        {
                            mdr = mdtPersonApp.Rows[0];
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog(ex.Message, logpath);
                    return null;
                }
                if (mdr != null && mdr.Get<string>("tokengetdate", "") != "")
                {
                    string accesstoken = mdr.Get<string>("accesstoken", "");
                    int usetime = mdr.Get<int>("usetime", 0);
                    // A missing expiretime defaults to now, which fails the 30-minute test and
                    // forces a fetch.
                    DateTime expiretime = mdr.Get<DateTime>("expiretime", DateTime.Now);
                    // Example: fetched at 09:00 with expires_in 7200, expiretime is 11:00, so the
                    // cached token is returned until 10:30 and a new one is fetched after that.
                    if (expiretime > DateTime.Now.AddMinutes(30))
                    {
                        flag = true;
                        accessToken = new AccessToken();
                        accessToken.access_token = accesstoken;
                        accessToken.expires_in = usetime;
                        accessToken.ExipreDateTime = expiretime;
                        return accessToken;
                    }
                }
                if (flag == false)
                {
                    string strUrl = String.Format(WeChatApi + "/cgi-bin/token?grant_type=client_credential&appid={0}&secret={1}", appId, appSecret);//获取access_token
                    // The secret is replaced with asterisks before the URL is logged.
                    LogHelper.WriteLog(strUrl.Replace(appSecret, "******"), logpath);
                    string jsonToken = GetJsonStr(strUrl);
                    LogHelper.WriteLog(jsonToken, logpath);
                    LogHelper.WriteLog("--->" + jsonToken);
                    JObject jo2 = (JObject)JsonConvert.DeserializeObject(jsonToken);
                    // Both fields must be present; a reply without them leaves accessToken null,
                    // and SendWx then fails the row.
                    if (jo2 != null && jo2["access_token"] != null && jo2["expires_in"] != null)
                    {
                        LogHelper.WriteLog("---->11111", logpath);
                        accessToken = new AccessToken();
                        accessToken.access_token = jo2["access_token"].ToString();
                        accessToken.expires_in = jo2["expires_in"].ToObject<int>();
                        DateTime dtexpire = DateTime.Now.AddSeconds(accessToken.expires_in);
                        accessToken.ExipreDateTime = dtexpire;
                        //新增或者更新
                        using (MAction mAction = new MAction(CurrentTableName, con))
                        {
                            // Deleting all rows first keeps at most one cached token, which is
                            // what the lookup above reads.
                            mAction.Delete(" 1=1 ");
                            mAction.Set("accesstoken", accessToken.access_token);
                            mAction.Set("usetime", accessToken.expires_in);
                            mAction.Set("expiretime", accessToken.ExipreDateTime);
                            mAction.Set("tokengetdate", DateTime.Now.ToString("yyyy-MM-dd"));
                            mAction.Set("gettimes", 1);
                            mAction.Insert(InsertOp.None);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors here, including the missing AppId or AppSecret thrown above, are logged
                // and not rethrown; a token built before a failed insert is still returned.
                LogHelper.WriteLog("source:" + ex.Source + "\r\nmsg:" + ex.Message, logpath);
            }
            return accessToken;

        }
        /// <summary>
        /// Appends a CRLF after each line, so the result always ends with a line break; request and
        /// read errors propagate to the caller.
        /// </summary>
        public static string GetJsonStr(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            using (WebResponse wr = request.GetResponse())
            {
                Stream strem = wr.GetResponseStream();
                string line = "";
                string ret = "";
                StreamReader sr = new StreamReader(strem, Encoding.UTF8);
                while ((line = sr.ReadLine()) != null)
                {
                    ret = ret + line + "\r\n";
                }
                return ret;
            }
        }
        /// <summary>
        /// 发送邮箱
        /// </summary>
        /// <param name="mDr"></param>
        /// <param name="con"></param>
        /// <returns></returns>
        static ExeMsgInfo SendMail(MDataRow mDr, string con)
        {
            ExeMsgInfo msg = new ExeMsgInfo();
            msg.RetStatus = 100;
            string strWhere = " isenabled = 1 ";
            MDataRow mdr = new MDataRow();
            try
            {
                using (MAction emailAction = new MAction("adf_emailcfg", con))
                {
                    // Only the first enabled row is used; with none, the empty row leaves
                    // serviceaddress blank and the check below fails.
                    MDataTable emailcfg = emailAction.Select(strWhere) ?? new MDataTable();
                    if (emailcfg.Rows.Count > 0)
                    {
                        mdr = emailcfg.Rows[0];
                    }
                }
            }
            catch (Exception ex)
            {
                msg.RetStatus = 400;
                msg.RetValue = ex.Message;
                return msg;
            }
            string serviceaddress = mdr.Get<string>("smtpservice", "");
            string sendSMTP = mdr.Get<string>("sendemail", "");
            string sendPwd = mdr.Get<string>("sendpwd", "");
            string email = mDr.Get<string>("email", "");
            string content = mDr.Get<string>("msgcontent", "");
            string title = mDr.Get<string>("sendtitle", "");
            Regex reEmail = new Regex("^\\s*([A-Za-z0-9_-]+(\\.\\w+)*@(\\w+\\.)+\\w{2,5})\\s*$");
            if (!reEmail.IsMatch(email))
            {
                msg.RetStatus = 400;
                msg.RetValue = "发送邮箱格式错误!";
                return msg;
            }
            // A missing server or sender returns the same text as a bad recipient, so RetValue
            // does not tell the two apart.
            if (string.IsNullOrEmpty(serviceaddress) || string.IsNullOrEmpty(sendSMTP))
            {
                msg.RetStatus = 400;
                msg.RetValue = "发送邮箱格式错误!";
                return msg;
            }
            SmtpClient client = new SmtpClient();
            client.Host = serviceaddress;
            // Port 587 with EnableSsl true; the sender address also serves as the login name
            // below.
            client.Port = 587;
            // MailAddress throws FormatException on a malformed sender; it is not an
            // SmtpException, so it reaches SendMessage and ends the batch.
            MailAddress address = new MailAddress(sendSMTP);//发送地址
            MailAddress address1 = new MailAddress(email);//收件地址
            MailMessage msgs = new MailMessage(address, address1);
            msgs.Subject = title;//标题
            msgs.SubjectEncoding = Encoding.UTF8;
            msgs.Body = content;
            msgs.BodyEncoding = Encoding.UTF8;
            client.DeliveryMethod = SmtpDeliveryMethod.Network;
            client.EnableSsl = true;
            try
            {
                client.UseDefaultCredentials = false;
                NetworkCredential credential = new NetworkCredential(sendSMTP, sendPwd);
                client.Credentials = credential;
                LogHelper.WriteLog("---->开始发送邮件 | " + title, logpath);
                client.Send(msgs);
                msg.RetValue = "发送邮件成功";
                LogHelper.WriteLog("---->邮件发送成功", logpath);
            }

            catch (SmtpException smtpException)
            {
                // Only SmtpException is turned into status 400 here.
                msg.RetStatus = 400;
                msg.RetValue = smtpException.Message;
            }
            finally
            {
                msgs.Dispose();
                client.Dispose();
            }

            return msg;
        }
        /// <summary>
        /// 写串口配置参数
        /// </summary>
        /// <param name="sTxt"></param>
        /// <returns></returns>
        public static bool WriteTxt(string sTxt)
        {
            // Replaces data.txt in the startup folder with the text in the system default code
            // page; returns false on any failure.
            bool success = true;
            try
            {
                string strFile = System.Windows.Forms.Application.StartupPath + "\\data.txt";

                FileStream fs = new FileStream(strFile, FileMode.Create);
                byte[] data = System.Text.Encoding.Default.GetBytes(sTxt);
                fs.Write(data, 0, data.Length);
                fs.Flush();
                fs.Close();
            }
            catch (Exception)
            {
                success = false;
            }
            return success;
        }
        public static bool WriteTxtFull(string sTxt)
        {
            // Same as WriteTxt but appends to data.txt, creating it when absent.
            bool success = true;
            try
            {
                string strFile = System.Windows.Forms.Application.StartupPath + "\\data.txt";

                FileStream fs = new FileStream(strFile, FileMode.Append);
                byte[] data = System.Text.Encoding.Default.GetBytes(sTxt);
                fs.Write(data, 0, data.Length);
                fs.Flush();
                fs.Close();
            }
            catch (Exception)
            {
                success = false;
            }
            return success;
        }
        public static string Read()
        {
            // Reads data.txt with the same default code page used for writing; a missing or
            // unreadable file shows an error box and returns an empty string.
            try
            {
                string strFile = System.Windows.Forms.Application.StartupPath + "\\data.txt";
                FileStream fs = new FileStream(strFile, FileMode.Open, FileAccess.Read);
                StreamReader streamReader = new StreamReader(fs, System.Text.Encoding.Default);
                streamReader.BaseStream.Seek(0, SeekOrigin.Begin);
                // 读取文件中的内容并显示出来
                string strLine = streamReader.ReadToEnd();
                streamReader.Close();
                fs.Close();
                return strLine;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "友情提醒", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return "";
            }
        }
        public static DataRow ReadDataTable(string companytype)
        {
            // data.txt holds entries split by %% with companytype and connection string split by
            // ##: with A##cs1%%B##cs2, asking for B returns the row whose connectstring is cs2.
            // Entries with fewer than two parts are skipped, parts after the second are ignored,
            // and null is returned when nothing matches.
            DataTable thisTable = new DataTable();
            thisTable.Columns.Add("companytype", typeof(string));
            thisTable.Columns.Add("connectstring", typeof(string));
            string strRead = Read();
            if (!string.IsNullOrEmpty(strRead))
            {
                string[] strSplits = strRead.Split(new string[] { "%%" }, StringSplitOptions.RemoveEmptyEntries);
                if (strSplits.Length > 0)
                {
                    foreach (string m in strSplits)
                    {
                        string[] strSplits1 = m.Split(new string[] { "##" }, StringSplitOptions.RemoveEmptyEntries);
                        if (strSplits1.Length > 1)
                        {
                            DataRow dr = thisTable.Rows.Add();
                            dr["companytype"] = strSplits1[0];
                            dr["connectstring"] = strSplits1[1];
                        }
                    }
                }
            }
            DataRow[] dataRows = thisTable.Select(" companytype = '" + companytype + "'");
            if (dataRows.Length > 0)
            {
                // The first matching row wins when a companytype appears more than once.
                return dataRows[0];
            }
            return null;
        }
        /// <summary>
        /// Folder under the startup directory passed to LogHelper.WriteLog by the log calls above.
        /// </summary>
        private static string logpath = Application.StartupPath + "\\log\\";
        public static string HttpPostByFile(string url, string filepath, string contentM)
        {
            // Sends the whole file and then the UTF-8 text as the parts file and content of a
            // multipart/form-data body, each only when its argument is non-empty, and returns the
            // reply read as UTF-8; this 1024-byte default buffer is never written.
            byte[] fileBytes = new byte[1024];
            if (!string.IsNullOrEmpty(filepath))
            {
                FileStream fs = new FileStream(filepath, FileMode.Open, FileAccess.Read);
                fileBytes = new byte[fs.Length];
                // The whole file is read into a buffer sized from its length with a single Read
                // call.
                fs.Read(fileBytes, 0, Convert.ToInt32(fs.Length));
                fs.Close();
            }
            byte[] contentBytes = Encoding.UTF8.GetBytes(contentM);
            string Boundary = DateTime.Now.Ticks.ToString("X");

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

            request.Method = "POST";
            request.ContentType = "multipart/form-data;charset=utf-8;boundary=" + Boundary;
            using (Stream smWrite = request.GetRequestStream())
            {
                if (!string.IsNullOrEmpty(filepath))
                {
                    WritePart(smWrite, Boundary, "Content-Disposition: form-data; name=\"file\"; filename=\"" + Path.GetFileName(filepath) + "\"\r\nContent-Type: application/octet-stream", fileBytes);
                }
                if (!string.IsNullOrEmpty(contentM))
                {
                    WritePart(smWrite, Boundary, "Content-Disposition: form-data; name=\"content\"", contentBytes);
                }
                byte[] end = Encoding.UTF8.GetBytes("--" + Boundary + "--\r\n");
                smWrite.Write(end, 0, end.Length);
            }

            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (Stream responseStream = response.GetResponseStream())
            using (StreamReader reader = new StreamReader(responseStream, System.Text.Encoding.GetEncoding("utf-8")))
            {
                return reader.ReadToEnd();
            }
        }
        /// <summary>
        /// One part of a multipart/form-data body: boundary, headers, content.
        /// </summary>
        private static void WritePart(Stream stream, string boundary, string headers, byte[] content)
        {
            byte[] head = Encoding.UTF8.GetBytes("--" + boundary + "\r\n" + headers + "\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(content, 0, content.Length);
            stream.Write(new byte[] { 13, 10 }, 0, 2);
        }


    }
}
