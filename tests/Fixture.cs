/*
 * Test helpers: the stand-in database (reset and filled per test), what the stand-in services
 * received, data.txt beside the program, and the program started in this process as CompanyServer.exe
 * runs it, its forms driven on their own thread.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using MySqlConnector;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace Tests
{
    internal static class TestDomain
    {
        /// <summary>
        /// Under Mono, the first HttpUtility.UrlEncode that has work to do in an AppDomain other than
        /// the first lets System.Web take over ConfigurationManager, which then no longer reads
        /// Tests.dll.config (the program, in its own first domain, keeps its config). An encoder set
        /// beforehand keeps System.Web from looking.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            System.Web.Util.HttpEncoder.Current = new System.Web.Util.HttpEncoder();
        }
    }

    public static class Db
    {
        public static readonly string Conn = ConfigurationManager.ConnectionStrings["Conn"].ConnectionString;

        private static readonly string[] tables =
        {
            "adf_datadic", "adf_user", "adf_userrole", "adf_messagecenter", "adf_wxcfg", "adf_wxaccesstoken", "adf_emailcfg",
            "report_county", "report_community", "report_school", "report_student", "report_student_absence", "report_absencedetail",
            "Report_Student_Absence_Management", "report_teacher_absence", "report_noabsence", "report_suspension", "report_emergency",
            "Report_NoonSignIn", "report_teaching_calendar", "report_configure", "report_timingsend", "Report_PhoneMessage",
            "Report_PhoneMessage_detail", "Report_QPhoneMessage_detail", "report_standard", "Report_Seedling", "report_seedlingcases",
            "report_delstuTab"
        };

        public static void Exec(string sql, params object[] values)
        {
            using (MySqlConnection connection = new MySqlConnection(Conn))
            using (MySqlCommand command = new MySqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        public static List<Dictionary<string, object>> Rows(string sql, params object[] values)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            using (MySqlConnection connection = new MySqlConnection(Conn))
            using (MySqlCommand command = new MySqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }
                connection.Open();
                using (MySqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        rows.Add(Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName, i => reader.IsDBNull(i) ? null : reader.GetValue(i), StringComparer.OrdinalIgnoreCase));
                    }
                }
            }
            return rows;
        }

        public static long Count(string sql, params object[] values)
        {
            return Convert.ToInt64(Rows(sql, values)[0].Values.First());
        }

        /// <summary>
        /// Empties every table and puts in the settings every tick reads: the data dictionary
        /// (reminder times late in the day unless given), report_configure, two counties with a
        /// community each.
        /// </summary>
        public static void Reset(Dictionary<string, string> dic = null)
        {
            foreach (string table in tables)
            {
                Exec("delete from " + table);
            }
            Dictionary<string, string> values = new Dictionary<string, string>
            {
                { "mrsprphone", "13900000009" }, { "curphone", "13900000007" }, { "rbldcellphone", "13900000008" },
                { "schooltypenamex", "" }, { "curgrade", "" }, { "daytimeOne1", "09:00:00" }, { "daytimeOne2", "12:00:00" },
                { "cbtime", "23:59" }, { "cbtimex", "23:59" }, { "cbtime10", "23:59" }, { "cbtimex10", "23:59" }, { "kbtime", "23:59" }, { "kbtimex", "23:59" },
                { "cbmb", "{date}请填报因病缺课" }, { "cbmbx", "{date}请督促填报" }, { "cbmb10", "{date}第二次提醒填报" }, { "cbmbx10", "{date}第二次督促填报" },
                { "kbmb", "{date}请午检打卡" }, { "kbmbx", "{date}请督促午检打卡" },
                { "miaomessage", "{学校名称}{时间}发现{苗子名称}" }, { "jiumessage", "{学校}有{数量}名学生未闭环：{名单}" }, { "checkmessage", "{学校}有{数量}名学生超14天未闭环：{名单}" }
            };
            foreach (KeyValuePair<string, string> pair in dic ?? new Dictionary<string, string>())
            {
                values[pair.Key] = pair.Value;
            }
            foreach (KeyValuePair<string, string> pair in values)
            {
                Exec("insert into adf_datadic (diccode, dicvalue) values (@p0, @p1)", pair.Key, pair.Value);
            }
            Exec("insert into report_configure (ispressreport) values (1)");
            Exec("insert into report_county (countycode, countyname) values ('310101', '黄浦区'), ('310104', '徐汇区')");
            Exec("insert into report_community (CommunityCode, CommunityName) values ('c1', '外滩街道'), ('c2', '天平路街道')");
        }

        public static void School(string code, string county, string type, string phone, string leaderPhone = "")
        {
            Exec("insert into report_school (SchoolCode, SchoolName, SchoolNumber, SchoolTypeName, CityName, CountyName, CommunityName, Contacts, ContactsPhone, SchoolLeaders, LContactsPhone) "
                + "values (@p0, @p1, @p0, @p2, '上海市', @p3, @p4, '联系人', @p5, '校领导', @p6)",
                code, code + "学校", type, county, county == "黄浦区" ? "c1" : "c2", phone, leaderPhone);
        }

        public static void Absence(string code, string school, string date, string student, string symptom = "咳嗽", string casenature = "新发", DateTime? created = null)
        {
            Exec("insert into report_student_absence (AbsenceCode, SchoolCode, AbsenceDate, Grade, Class, StudentName, Casenature, Symptom, CreateDate) values (@p0, @p1, @p2, '一年级', '1班', @p3, @p4, @p5, @p6)",
                code, school, date, student, casenature, symptom, created ?? DateTime.Now);
        }
    }

    public static class Services
    {
        public static readonly string Folder = Path.Combine(Environment.GetEnvironmentVariable("COMPANYSERVER_RUN") ?? "/tmp/companyserver", "services");

        /// <summary>
        /// The entries of a stand-in's record file.
        /// </summary>
        public static List<JObject> Records(string file)
        {
            string path = Path.Combine(Folder, file);
            return File.Exists(path) ? File.ReadAllLines(path).Where(l => l.Trim() != "").Select(JObject.Parse).ToList() : new List<JObject>();
        }

        /// <summary>
        /// Entries recorded after mark, a count taken before.
        /// </summary>
        public static List<JObject> Since(string file, int mark)
        {
            return Records(file).Skip(mark).ToList();
        }
    }

    public static class App
    {
        public static readonly string Folder = Application.StartupPath;

        /// <summary>
        /// Waits out the last seconds of a minute, for steps that must fall in the same minute.
        /// </summary>
        public static void AwayFromMinuteEnd()
        {
            while (DateTime.Now.Second >= 55)
            {
                Thread.Sleep(500);
            }
        }

        public static string Setting(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }

        /// <summary>
        /// The 上海直报 screen, made as the menu makes it, on this thread (not shown).
        /// </summary>
        public static CompanyServer.上海直报 Screen()
        {
            DataTxt();
            return new CompanyServer.上海直报();
        }

        /// <summary>
        /// data.txt beside the program with the 上海直报 connection (and what else is given).
        /// </summary>
        public static void DataTxt(string extra = "")
        {
            File.WriteAllText(Path.Combine(Folder, "data.txt"), "上海直报##" + Db.Conn + "%%" + extra);
        }

        /// <summary>
        /// Runs CompanyServer.exe's Main on a thread of its own, as the program starts, and gives its
        /// main window once shown.
        /// </summary>
        public static Form Start()
        {
            DataTxt();
            Thread thread = new Thread(() => AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(Folder, "CompanyServer.exe")));
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            return Wait(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name == "Form1" && f.Visible), 30);
        }

        public static T Wait<T>(Func<T> probe, int seconds) where T : class
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                T value = probe();
                if (value != null)
                {
                    return value;
                }
                Thread.Sleep(200);
            }
            throw new TimeoutException("nothing came within " + seconds + " s");
        }

        /// <summary>
        /// Runs action on the control's thread; a thread that does not answer (a box left open)
        /// fails the test instead of hanging it.
        /// </summary>
        public static T Ui<T>(Control control, Func<T> action)
        {
            IAsyncResult result = control.BeginInvoke(action);
            if (!result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(60)))
            {
                throw new TimeoutException("the window's thread did not answer");
            }
            return (T)control.EndInvoke(result);
        }

        public static void Ui(Control control, Action action)
        {
            Ui<object>(control, () =>
            {
                action();
                return null;
            });
        }

        /// <summary>
        /// Runs action on the control's thread without waiting for it (it may open a box).
        /// </summary>
        public static void Post(Control control, Action action)
        {
            control.BeginInvoke(action);
        }

        /// <summary>
        /// The text of the message box the program shows next; the box is then closed.
        /// </summary>
        public static string MessageBoxText()
        {
            Form box = Wait(() =>
            {
                try
                {
                    return Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible);
                }
                catch (InvalidOperationException)
                {
                    return null;
                }
            }, 30);
            string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
            Ui(box, () => box.Close());
            return text;
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).First();
        }

        /// <summary>
        /// Runs action with the program's SMS gateway answering every request with an error page
        /// (status 200, not JSON), as a gateway behind a failing proxy does.
        /// </summary>
        public static void WithGatewayErrorPage(Action action)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:18081/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        HttpListenerContext context = listener.GetContext();
                        byte[] page = Encoding.UTF8.GetBytes("<html><body>502 Bad Gateway</body></html>");
                        context.Response.ContentType = "text/html";
                        context.Response.OutputStream.Write(page, 0, page.Length);
                        context.Response.Close();
                    }
                    catch (HttpListenerException)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
            FieldInfo field = typeof(CompanyServer.上海直报).GetField("SmsGateway", BindingFlags.NonPublic | BindingFlags.Static);
            object gateway = field.GetValue(null);
            field.SetValue(null, "http://127.0.0.1:18081");
            try
            {
                action();
            }
            finally
            {
                field.SetValue(null, gateway);
                listener.Stop();
            }
        }
    }
}
