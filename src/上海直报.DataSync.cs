/*
 * Lists schools' noon check-in status for chosen dates, and pushes student absence records and
 * their deletions to a remote HTTP API a row at a time. GetCensusList builds one SQL subquery per
 * date, joins them with UNION ALL, and pages over that text with a filter and sort string.
 * DataSync and DeleteData each read rows newer than a stored hex rowversion in ascending order,
 * send them through PostByCode or DeleteByCode, stop at the first reply whose code is 400, and
 * write the last sent version to report_VersionTab. Both HTTP helpers turn any exception into a
 * code-400 body, so a failed request ends the loop and the next run resends from that row. DeAES
 * builds an AES key from a seed string with Java's SHA1PRNG and decrypts Base64 ECB text.
 */
using CYQ.Data.Tool;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CYQ.Data;
using CYQ.Data.Table;
using Newtonsoft.Json;
using System.IO;
using System.Net;
using Adf.Core.Db;
using Adf.Core.Util;
using Newtonsoft.Json.Linq;
using CYQ.Data.Cache;
using System.Threading;
using System.ServiceModel;
using java.security;
using javax.crypto;

namespace CompanyServer
{
    /// <summary>
    /// 直报数据
    /// </summary>
    public partial class 上海直报 : Form
    {
        /// <summary>
        /// Returns one page of the per-date check-in rows and sets recordCount from the paged
        /// select. The filters apply to the columns of the UNION result, so computed aliases such
        /// as daytime and isSiginStr can be filtered and sorted like table columns.
        /// </summary>
        public MDataTable GetCensusList(string conn, string isSiginStr, string schoolcode, string CountyName, string CommunityName, string SchoolTypeName, string[] datearr, string SchoolName,int pageIndex, int pageSize, string orderBy, ref int recordCount, ref int pageCount, string expWhere = "", string isinternational = "")
        {
            //虽然传入查询条件，但实际上条件缩小的范围
            string where = " 1=1 ";
            // Holds the time of day that splits on-time check-ins from late ones in the SQL below.
            string dtime = string.Empty;//数据获取截止时间

            using (MAction info = new MAction("adf_datadic", conn))
            {
                // Reads dicvalue from the adf_datadic row whose diccode is daytimeOne2; the code
                // expects that row to exist, as it reads Rows[0] without checking the count.
                dtime = (info.Select("diccode='daytimeOne2'") ?? new MDataTable()).Rows[0].Get<string>("dicvalue", "");
            }

            //标准的分页
            if (!string.IsNullOrEmpty(SchoolName))
            {
                where += " and SchoolName like '%" + SchoolName.Replace("'", "''") + "%'";
            }
            // isSiginStr is the Chinese status text computed in the subquery, so callers pass one
            // of its three literal values.
            if (!string.IsNullOrEmpty(isSiginStr))
            {
                where += " and isSiginStr = '" + isSiginStr.Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(isinternational))
            {
                where += " and isinternational = '" + isinternational.Replace("'", "''") + "'";
            }
            // expWhere is appended as given, so it must start with its own " and " to keep the
            // clause valid.
            if (!string.IsNullOrEmpty(expWhere))
            {
                where += expWhere;
            }
            if (!string.IsNullOrEmpty(schoolcode))
            {
                where += " and  schoolcode=" + DbService.SetQuotesValue(schoolcode, true);
            }
            if (!string.IsNullOrEmpty(SchoolTypeName))
            {
                // Drops a trailing comma, then quotes each name and strips quotes the caller
                // already added; for example "A, 'B'," becomes in('A','B').
                SchoolTypeName = SchoolTypeName.TrimEnd(',');
                var typeNames = SchoolTypeName.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => "'" + s.Trim().Trim('\'').Replace("'", "''") + "'");
                where += " and schooltypename in(" + string.Join(",", typeNames) + ")";
            }
            if (!string.IsNullOrEmpty(CountyName))
            {
                where += " and countyname like '%" + CountyName.Replace("'", "''") + "%'";
            }
            if (!string.IsNullOrEmpty(CommunityName))
            {
                where += " and communityname like '%" + CommunityName.Replace("'", "''") + "%'";
            }
            // The ORDER BY rides at the end of the where string that MAction's paged Select
            // receives.
            string order = " order by daytime desc,CountyName asc,CommunityName2 asc";
            where += order;

            string strsql = string.Empty;
            int num = 0;
            // Each date adds one subquery, and every subquery after the first is preceded by union
            // all; an empty datearr leaves strsql empty.
            foreach (var rawDate in datearr)
            {
                string date = (rawDate ?? "").Replace("'", "''");
                num++;
                if (num > 1)
                {
                    strsql += " union all ";
                }
                // Join c counts check-ins on that date at or before the dtime cutoff, and join h
                // counts later ones. isSigin is the c count plus, when any late row exists, the h
                // count plus one. One on-time row and no late row gives 1, shown as checked in; no
                // on-time row and one late row gives 0+1+1=2, shown as late. A whole-school class
                // suspension on that date (sclnum>0) also counts as checked in. CONVERT style 23
                // turns CreateDate into yyyy-mm-dd so it can be matched against the date string.
                strsql += @"select '"+date+@"' as 'daytime',Contacts,ContactsPhone,SchoolLeaders,LContactsPhone,CityName,SchoolTypeName,CommunityName,CountyName,CommunityName2,SchoolCode,SchoolName,(case when (isSigin=1 or sclnum>0) then '已午检打卡' when isSigin=2 then '未及时午检打卡' else '未午检打卡' end)isSiginStr,isInternational from (
select a.Contacts,a.ContactsPhone,a.SchoolLeaders,a.LContactsPhone,a.CityName,a.SchoolTypeName,a.CommunityName,a.CountyName,b.CommunityName as CommunityName2,a.SchoolCode,a.SchoolName,(COUNT(c.SignInCode)+ (case when COUNT(h.SignInCode)=0 then 0 else COUNT(h.SignInCode)+1 end))as'isSigin',+COUNT(d.SchoolCode) sclnum,isnull(a.isInternational,'0')isInternational 
from report_school a 
inner join report_community b on a.CommunityName=b.CommunityCode
left join (select * from Report_NoonSignIn where CreateDate <='" + date + @" " + dtime + @"' and CONVERT(varchar(100),CreateDate,23)='" + date + @"') c on a.SchoolCode=c.SchoolCode
left join (select * from Report_NoonSignIn where CreateDate >'" + date + @" " + dtime + @"' and CONVERT(varchar(100),CreateDate,23)='" + date + @"') h on a.SchoolCode=h.SchoolCode
left join (select SchoolCode  from Report_Suspension where SuspnDate='" + date + @"' and IsClasses='停课' and SuspensionType='全校')d on a.SchoolCode=d.SchoolCode
group by a.Contacts,a.ContactsPhone,a.SchoolLeaders,a.LContactsPhone,a.CityName,a.SchoolTypeName,a.CommunityName,a.CountyName,b.CommunityName,a.SchoolCode,a.SchoolName,a.isInternational
)s001
";
            }
           
            MDataTable dtSource = new MDataTable();
            using (MAction action = new MAction(strsql, conn))
            {
                cache.Clear();
                // The UNION text is the data source, and the where string carries both the filters
                // and the sort.
                dtSource = action.Select(pageIndex, pageSize, where, out recordCount);
                // With a pageSize of zero or less, pageCount keeps whatever value the caller
                // passed in.
                if (pageSize > 0)
                {
                    pageCount = MathHelper.DivisionForMinInt(recordCount, pageSize);
                }
            }
            return dtSource;
        }

        /// <summary>
        /// Sends absence rows with a rowversion greater than stucodeversion, oldest first, so the
        /// stored version only moves past rows that have been delivered.
        /// </summary>
        public void DataSync(string access_token, string stucodeversion)
        {
            //get single version数据
            string sql = @"select  ROW_NUMBER()over( order by a.rv asc)num,a.AbsenceCode,b.OrganizationCode,b.RegisterDate,a.AbsenceDate,b.CountyName,b.schoolTypeName,b.SchoolName,a.StudentName,a.ParentName,
a.ParentPhoneNumber,a.Gender,a.Age,a.Class,a.grade,a.Casenature,a.isIntoSchool,a.AbsenceNumber,a.Symptom,a.OtherSymptom,
a.Disease,a.OtherDisease,a.Hurt,a.OtherHurt,a.Degree,a.Remark,b.Contacts,b.ContactsPhone,(case when isnull(c.DealStatus,'')='其他' then c.OtherDealStatus else isnull(c.DealStatus,'') end)dealStatusName,substring(a.rv, 1, 8)rv,a.CreateDate
 from report_student_absence a 
inner join report_school b on a.SchoolCode=b.SchoolCode
left join Report_Student_Absence_Management c on a.AbsenceCode=c.AbsenceCode";
            // The trailing space lets the version condition below be joined without a leading
            // space.
            sql += " where 1=1 ";
            if (!string.IsNullOrEmpty(stucodeversion))
            {
                // The version is put into the SQL unquoted as a binary literal, so only hex digits
                // with an optional 0x are accepted; any other value returns without sending or
                // updating anything.
                if (!Regex.IsMatch(stucodeversion, "^(0x)?[0-9A-Fa-f]+$"))
                {
                    return;
                }
                sql += @"and rv>"+ stucodeversion;
            }

            using (MAction ma = new MAction(sql, con))
            {
                // A null select result becomes an empty table, so no rows are sent and the version
                // is left alone.
                MDataTable dt = ma.Select() ?? new MDataTable();
                string vnumber = string.Empty;
                if (dt.Rows.Count > 0)
                {
                    foreach (CYQ.Data.Table.MDataRow item in dt.Rows)
                    {
                        Dictionary<string, object> dic = new Dictionary<string, object>();
                        dic.Add("absenceCode", item.Get<string>("AbsenceCode", ""));
                        dic.Add("organizationCode", item.Get<string>("organizationCode", ""));
                        // A missing registerDate or absenceDate is sent as the current time.
                        dic.Add("registerDate", item.Get<DateTime>("registerDate", DateTime.Now));
                        dic.Add("absenceDate", item.Get<DateTime>("AbsenceDate", DateTime.Now));
                        dic.Add("countyName", item.Get<string>("CountyName", ""));
                        dic.Add("schoolTypeName", item.Get<string>("schoolTypeName", ""));
                        dic.Add("schoolName", item.Get<string>("SchoolName", ""));
                        dic.Add("studentName", item.Get<string>("StudentName", ""));
                        dic.Add("parentName", item.Get<string>("ParentName", ""));
                        dic.Add("parentPhoneNumber", item.Get<string>("ParentPhoneNumber", ""));
                        dic.Add("gender", item.Get<string>("Gender", ""));
                        dic.Add("age", item.Get<int>("Age", 0));
                        dic.Add("grade", item.Get<string>("grade", ""));
                        dic.Add("class", item.Get<string>("Class", ""));
                        dic.Add("casenature", item.Get<string>("Casenature", ""));
                        dic.Add("isIntoSchool", item.Get<string>("isIntoSchool", ""));
                        dic.Add("absenceNumber", item.Get<string>("AbsenceNumber", ""));
                        dic.Add("symptom", item.Get<string>("Symptom", ""));
                        dic.Add("otherSymptom", item.Get<string>("OtherSymptom", ""));
                        dic.Add("disease", item.Get<string>("Disease", ""));
                        dic.Add("otherDisease", item.Get<string>("OtherDisease", ""));
                        dic.Add("hurt", item.Get<string>("Hurt", ""));
                        dic.Add("degree", item.Get<string>("Degree", ""));
                        dic.Add("remark", item.Get<string>("Remark", ""));
                        dic.Add("contacts", item.Get<string>("Contacts", ""));
                        dic.Add("contactsPhone", item.Get<string>("ContactsPhone", ""));
                        dic.Add("dealStatusName", item.Get<string>("dealStatusName", ""));
                        // Every pushed record carries status 0 and the send time as updateTime.
                        dic.Add("status", 0);
                        dic.Add("updateTime", DateTime.Now);
                        // PostByCode returns a code-400 body on any exception, so a network or
                        // HTTP error reaches the break below.
                        string response = PostByCode(DataSyncApi + "/api/YbqqDetails", access_token, dic);
                        RootSuccess rs = JsonConvert.DeserializeObject<RootSuccess>(response);
                        //未送达：版本停在上一条，下次从此条重发
                        if (rs.code == 400)
                        {
                            break;
                        }
                        // rv was cut to its first 8 bytes in the SQL; the bytes 00 00 00 00 00 00
                        // 07 D1 become "0x00000000000007D1", which passes the regex when it is
                        // read back next run.
                        vnumber = ByteToHexString(item.Get<byte[]>("rv"), (item.Get<byte[]>("rv")).Length);
                    }
                }
                // vnumber stays empty when no row was sent or the first send failed, so the stored
                // version is not changed.
                if (!string.IsNullOrEmpty(vnumber))
                {
                    // Switches the same MAction to report_VersionTab and updates the row whose
                    // code is 123456789.
                    ma.ResetTable("report_VersionTab");
                    ma.Set("stucodeversion", vnumber);
                    ma.Update("code='123456789'");
                }
            }
        }

        /// <summary>
        /// Works like DataSync over report_delstuTab, keyed by delversion: it calls the Deleted
        /// endpoint once per AbsenceCode and saves the last delivered delversion.
        /// </summary>
        public void DeleteData(string access_token,string delversion)
        {
            string sql = "select ROW_NUMBER() over(order by delversion asc)num,*,substring(delversion, 1, 8)delversions from report_delstuTab";
            sql += " where 1=1 ";
            if (!string.IsNullOrEmpty(delversion))
            {
                // delversion is put into the SQL as an unquoted binary literal, so only a hex
                // string is accepted.
                if (!Regex.IsMatch(delversion, "^(0x)?[0-9A-Fa-f]+$"))
                {
                    return;
                }
                sql += @"and delversion >" + delversion;
            }
            using (MAction ma = new MAction(sql, con))
            {
                MDataTable dt = ma.Select() ?? new MDataTable();
                string vnumber = string.Empty;
                if (dt.Rows.Count > 0)
                {
                    foreach (CYQ.Data.Table.MDataRow item in dt.Rows)
                    {
                        // An empty postDataStr leaves the URL unchanged, so the AbsenceCode in the
                        // path is the only argument sent.
                        string response = DeleteByCode(DataSyncApi + "/api/YbqqDetails/Deleted/" + item.Get<string>("AbsenceCode", ""), access_token, "");
                        RootSuccess rs = JsonConvert.DeserializeObject<RootSuccess>(response);
                        if (rs.code == 400)
                        {
                            break;
                        }
                        // Uses delversions, the 8-byte cut of delversion from the SELECT, in the
                        // same "0x" hex form that the next call reads back.
                        vnumber = ByteToHexString(item.Get<byte[]>("delversions"), (item.Get<byte[]>("delversions")).Length);
                    }
                }
                if (!string.IsNullOrEmpty(vnumber))
                {
                    ma.ResetTable("report_VersionTab");
                    ma.Set("delversion", vnumber);
                    ma.Update("code='123456789'");
                }
            }
        }

        /// <summary>
        /// Posts dic as a JSON body with a bearer token and returns the response text, or a
        /// code-400 JSON string on any exception.
        /// </summary>
        public string PostByCode (string url, string access_token, Dictionary<string, object> dic)
        {
            string result = "";
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                //参数类型
                request.ContentType = "application/json";
                //授权
                request.Headers.Add("Authorization", "Bearer " + access_token);
                //防止缓存
                request.Headers.Add("Cache-Control", "no-cache");
                string postDataStr = JsonConvert.SerializeObject(dic);
                byte[] postdatabyte = Encoding.UTF8.GetBytes(postDataStr);
                // ContentLength is the UTF-8 byte count, not the string length; each Chinese
                // character such as a name character takes 3 bytes.
                request.ContentLength = postdatabyte.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(postdatabyte, 0, postdatabyte.Length);
                    stream.Close();
                }
                // HttpWebRequest.GetResponse throws a WebException for error status codes, so
                // those replies end in the catch below instead of being read.
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream myResponseStream = response.GetResponseStream();
                using (StreamReader myStreamReader = new StreamReader(myResponseStream, Encoding.UTF8))
                {
                    result = myStreamReader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                // Has the same fields as RootSuccess, so callers read a failure the same way as a
                // server reply with code 400.
                result = "{\"code\":400,\"id\":\"\"}";
            }
            return result;
        }

        /// <summary>
        /// Sends a GET with a bearer token and returns the body; a non-empty postDataStr is added
        /// as a query string, so "x=1" turns ".../A1" into ".../A1?x=1".
        /// </summary>
        public string DeleteByCode(string url, string access_token, string postDataStr = "")
        {
            var result = "";
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url + (postDataStr == "" ? "" : "?") + postDataStr);
                request.Method = "GET";
                //参数类型
                request.ContentType = "application/json";
                //授权
                request.Headers.Add("Authorization", "Bearer " + access_token);
                //防止缓存
                request.Headers.Add("Cache-Control", "no-cache");
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream myResponseStream = response.GetResponseStream();
                var streamReader = new StreamReader(myResponseStream, Encoding.GetEncoding("utf-8"));
                var retString = streamReader.ReadToEnd();
                streamReader.Close();
                myResponseStream.Close();
                result = retString;
            }
            catch (Exception ex)
            {
                // Any failure, including an error status, yields the code-400 body that makes
                // DeleteData stop.
                result = "{\"code\":400,\"id\":\"\"}";
            }
            return result;
        }

        public class Root
        {
            public string batchId { get; set; }
            public int code { get; set; }
        }

        /// <summary>
        /// 短信网关回复；不是 JSON（如出错页面）时为 null
        /// </summary>
        static Root ReadRoot(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<Root>(json);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// 字节数组转16进制字符串
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public string ByteToHexString(byte[] bytes, int length)
        {
            string returnStr = string.Empty;
            // A null array gives an empty string with no "0x"; otherwise length must not be larger
            // than the array. For example, {0x0A, 0xFF} gives "0x0AFF".
            if (bytes != null)
            {
                for (int i = 0; i < length; i++)
                {
                    returnStr += bytes[i].ToString("X2");
                }
                returnStr = "0x" + returnStr;
            }
            return returnStr;
        }

        /// <summary>
        /// AES解密
        /// </summary>
        /// <param name="content"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string DeAES(string content, string key)
        {
            //1. 构建密码器
            KeyGenerator kgen = KeyGenerator.getInstance("AES");
            //防止linux下 随机生成key
            SecureRandom secureRandom = SecureRandom.getInstance("SHA1PRNG");
            // Seeding SHA1PRNG before any output is drawn makes the generated key depend only on
            // the key string, so the same string always yields the same AES key.
            secureRandom.setSeed(Encoding.ASCII.GetBytes(key));
            // 128 bits gives a 16-byte key, which is the size AesCryptoServiceProvider receives
            // below.
            kgen.init(128, secureRandom);
            //2. 生成原始对称密钥
            SecretKey secretKey = kgen.generateKey();
            //3. 获得原始对称密钥的字节数组
            byte[] enCodeFormat = secretKey.getEncoded();

            //4. 根据字节数组生成AES密钥
            using (AesCryptoServiceProvider aesProvider = new AesCryptoServiceProvider())
            {
                aesProvider.Key = enCodeFormat;
                // ECB uses no IV, so the key alone decides the result; content must be Base64 of
                // whole 16-byte blocks with PKCS7 padding, or TransformFinalBlock throws.
                aesProvider.Mode = CipherMode.ECB;
                aesProvider.Padding = PaddingMode.PKCS7;
                using (ICryptoTransform aesDecrypt = aesProvider.CreateDecryptor())
                {
                    byte[] buffer = Convert.FromBase64String(content);
                    byte[] resultBytes = aesDecrypt.TransformFinalBlock(buffer, 0, buffer.Length);
                    aesProvider.Clear();
                    return Encoding.UTF8.GetString(resultBytes);
                }
            }
        }

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.执行时间 = new System.Windows.Forms.TextBox();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.开启 = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.测试连接 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // 执行时间
            // 
            this.执行时间.Location = new System.Drawing.Point(164, 88);
            this.执行时间.Name = "执行时间";
            this.执行时间.Size = new System.Drawing.Size(100, 28);
            this.执行时间.TabIndex = 0;
            // 
            // textBox2
            // 
            this.textBox2.Location = new System.Drawing.Point(164, 174);
            this.textBox2.Name = "textBox2";
            this.textBox2.Size = new System.Drawing.Size(659, 28);
            this.textBox2.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(78, 91);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(80, 18);
            this.label1.TabIndex = 2;
            this.label1.Text = "间隔时间";
            // 
            // 开启
            // 
            this.开启.Location = new System.Drawing.Point(81, 287);
            this.开启.Name = "开启";
            this.开启.Size = new System.Drawing.Size(75, 30);
            this.开启.TabIndex = 3;
            this.开启.Text = "开启";
            this.开启.UseVisualStyleBackColor = true;
            this.开启.Click += new System.EventHandler(this.开启_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(270, 91);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(26, 18);
            this.label2.TabIndex = 4;
            this.label2.Text = "秒";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(78, 177);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(62, 18);
            this.label3.TabIndex = 5;
            this.label3.Text = "连接池";
            // 
            // 测试连接
            // 
            this.测试连接.Location = new System.Drawing.Point(207, 287);
            this.测试连接.Name = "测试连接";
            this.测试连接.Size = new System.Drawing.Size(108, 30);
            this.测试连接.TabIndex = 6;
            this.测试连接.Text = "测试连接";
            this.测试连接.UseVisualStyleBackColor = true;
            this.测试连接.Click += new System.EventHandler(this.测试连接_Click);
            // 
            // 安装服务
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(873, 587);
            this.Controls.Add(this.测试连接);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.开启);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.执行时间);
            this.Name = "安装服务";
            this.Text = "安装服务";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }

    public class GXResult
    {
        public string code { get; set; }
        public string msg { get; set; }
        public object items { get; set; }
    }

    public class RootModel
    {
        public string access_token { get; set; }
        public int expires_in { get; set; }
        public string token_type { get; set; }
        public string scope { get; set; }
    }

    /// <summary>
    /// DataSync and DeleteData read each reply into this class and stop when code is 400; the
    /// helpers' failure body has the same two fields.
    /// </summary>
    public class RootSuccess
    {
        public int code { get; set; }
        public string id { get; set; }
    }
}
