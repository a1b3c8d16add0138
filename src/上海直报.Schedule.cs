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
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            string a = HttpGet2(FeverInfo + "/edu_health/api/GetfeverInfo.jsp", "");
            GXResult GXfeverInfo = JsonConvert.DeserializeObject<GXResult>(a);
            string GXfeverInfo2 = DeAES(GXfeverInfo.items.ToString(), "AES_KEY_16_CHARS");
            DoAtuoLoopTSent(con);
            ServerClass.SendMessage(con);
            if ((System.DateTime.Now.Minute == 0 || System.DateTime.Now.Minute == 5 || System.DateTime.Now.Minute == 15 || System.DateTime.Now.Minute == 30 || System.DateTime.Now.Minute == 45))
            {
                string time1 = string.Empty;
                string time2 = string.Empty;
                string time3 = string.Empty;
                string time4 = string.Empty;
                string phone = string.Empty;
                string message = string.Empty;
                string time5 = string.Empty;
                string message1 = string.Empty;
                string message2 = string.Empty;
                string phone_cc = string.Empty;
                string time6 = string.Empty;
                string time5m = string.Empty;
                string time6m = string.Empty;
                string message5 = string.Empty;
                string message6 = string.Empty;
                string message5m = string.Empty;
                string message6m = string.Empty;
                int isspressm = 0;
                using (MAction ma1 = new MAction("report_configure", con))
                {
                    MDataTable dt2 = ma1.Select() ?? new MDataTable();
                    if (dt2.Rows.Count > 0)
                    {
                        isspressm = dt2.Rows[0].Get<int>("ispressreport");
                    }
                }
                using (MAction ma = new MAction("adf_datadic", con))
                {
                    MDataTable dt = ma.Select("diccode = 'mrsprphone' ") ?? new MDataTable();
                    phone = dt.Rows[0].Get<string>("dicvalue", "");
                    MDataTable dt8 = ma.Select("diccode = 'cbtime' ") ?? new MDataTable();
                    time1 = dt8.Rows[0].Get<string>("dicvalue", "");
                    MDataTable dt9 = ma.Select("diccode = 'cbtimex' ") ?? new MDataTable();
                    time2 = dt9.Rows[0].Get<string>("dicvalue", "");
                    MDataTable dt10 = ma.Select("diccode = 'cbmb' ") ?? new MDataTable();
                    time3 = dt10.Rows[0].Get<string>("dicvalue", "");
                    MDataTable dt11 = ma.Select("diccode = 'cbmbx' ") ?? new MDataTable();
                    time4 = dt11.Rows[0].Get<string>("dicvalue", "");
                    MDataTable dt16 = ma.Select("diccode = 'cbtime10' ") ?? new MDataTable();
                    time5m = dt16.Rows[0].Get<string>("dicvalue", "");
                    MDataTable dt17 = ma.Select("diccode = 'cbtimex10' ") ?? new MDataTable();
                    time6m = dt17.Rows[0].Get<string>("dicvalue", "");
                    MDataTable dt18 = ma.Select("diccode = 'cbmb10' ") ?? new MDataTable();
                    message5m = dt18.Rows[0].Get<string>("dicvalue", "");
                    MDataTable dt19 = ma.Select("diccode = 'cbmbx10' ") ?? new MDataTable();
                    message6m = dt19.Rows[0].Get<string>("dicvalue", "");
                    string date2 = System.DateTime.Now.ToString("MM 月 dd 日");
                    message5m = message5m.Replace("{date}", date2);
                    message6m = message6m.Replace("{date}", date2);
                    time5m = System.DateTime.Now.ToString("yyyy-MM-dd") + " " + time5m;
                    time6m = System.DateTime.Now.ToString("yyyy-MM-dd") + " " + time6m;
                    time3 = time3.Replace("{date}", date2);
                    time4 = time4.Replace("{date}", date2);
                    MDataTable dt4 = ma.Select("diccode = 'curphone' ") ?? new MDataTable();
                    phone_cc = dt4.Rows[0].Get<string>("dicvalue", "");
                    MDataTable dt17qqq = ma.Select("diccode = 'schooltypenamex' ") ?? new MDataTable();
                    phone = dt17qqq.Rows[0].Get<string>("dicvalue", "");
                    MDataTable dt17w = ma.Select("diccode = 'miaomessage' ") ?? new MDataTable();
                    message1 = dt17w.Rows[0].Get<string>("dicvalue", "");
                    MDataTable dt17x = ma.Select("diccode = 'jiumessage' ") ?? new MDataTable();
                    message2 = dt17x.Rows[0].Get<string>("dicvalue", "");
                    MDataTable dt17xc = ma.Select("diccode = 'checkmessage' ") ?? new MDataTable();
                    message = dt17xc.Rows[0].Get<string>("dicvalue", "");
                    time1 = System.DateTime.Now.ToString("yyyy-MM-dd") + " " + time1;
                    time2 = System.DateTime.Now.ToString("yyyy-MM-dd") + " " + time2;
                    MDataTable dt12 = ma.Select("diccode = 'kbtime' ") ?? new MDataTable();
                    time5 = dt12.Rows[0].Get<string>("dicvalue", "");
                    MDataTable dt13 = ma.Select("diccode = 'kbtimex' ") ?? new MDataTable();
                    time6 = dt13.Rows[0].Get<string>("dicvalue", "");
                    MDataTable dt14 = ma.Select("diccode = 'kbmb' ") ?? new MDataTable();
                    message5 = dt14.Rows[0].Get<string>("dicvalue", "");
                    MDataTable dt15 = ma.Select("diccode = 'kbmbx' ") ?? new MDataTable();
                    message6 = dt15.Rows[0].Get<string>("dicvalue", "");
                    message5 = message5.Replace("{date}", date2);
                    message6 = message6.Replace("{date}", date2);
                    time5 = System.DateTime.Now.ToString("yyyy-MM-dd") + " " + time5;
                    time6 = System.DateTime.Now.ToString("yyyy-MM-dd") + " " + time6;

                }
                using (MAction ma1 = new MAction("report_teaching_calendar", con))
                {
                    MDataTable dtccc = ma1.Select("IsClasses = '开课' and teachingdate='" + System.DateTime.Now.ToString("yyyy-MM-dd") + "' ") ?? new MDataTable();
                    if (dtccc.Rows.Count > 0)
                    {
                        if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 09:59:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 10:01:00"))
                        {
                            try
                            {
                                MDataTable dt = GetDayList(con, 0) ?? new MDataTable();
                                int ii = 1;
                                string MSG = string.Empty;
                                int qq = dt.Rows.Count;
                                foreach (MDataRow dr in dt.Rows)
                                {
                                    if (qq == ii)
                                    {
                                        break;
                                    }
                                    MSG += (dr.Get<string>("message", "")) + "";
                                    ii += 1;
                                }
                                string MSG2 = string.Empty;
                                MSG2 += dt.Rows[qq - 1].Get<string>("message", "");
                                MSG += "\n" + MSG2;
                                DoSentAllDayReport(con, "13900000000", MSG, "因病数据报送群");
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteLog(System.DateTime.Now.ToString() + "10" + '：' + "00短信报错：" + ex.ToString());
                            }
                        }
                        if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 14:59:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 15:01:00"))
                        {
                            try
                            {
                                MDataTable dt = GetDayList(con, 0) ?? new MDataTable();
                                int ii = 1;
                                string MSG = string.Empty;
                                int qq = dt.Rows.Count;
                                foreach (MDataRow dr in dt.Rows)
                                {
                                    if (qq == ii)
                                    {
                                        break;
                                    }
                                    MSG += (dr.Get<string>("message", "")) + "";
                                    ii += 1;
                                }
                                string MSG2 = string.Empty;
                                MSG2 = dt.Rows[qq - 1].Get<string>("message", "");
                                MSG += "\n" + MSG2;
                                DoSentAllDayReport(con, "13900000000", MSG, "因病数据报送群");
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteLog(System.DateTime.Now.ToString() + "15" + '：' + "00短信报错：" + ex.ToString());
                            }
                        }
                        if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:29:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:31:00"))
                        {
                            try
                            {
                                MDataTable dt = GetDayList(con, 5) ?? new MDataTable();
                                int ii = 1;
                                string MSG = string.Empty;
                                int qq = dt.Rows.Count;
                                foreach (MDataRow dr in dt.Rows)
                                {
                                    if ((qq - 1) == ii)
                                    {
                                        break;
                                    }
                                    MSG += (dr.Get<string>("message", "")) + "";
                                    ii += 1;
                                }
                                string MSG2 = string.Empty;
                                MSG2 = dt.Rows[qq - 2].Get<string>("message", "") + dt.Rows[qq - 1].Get<string>("message", "");
                                MSG += "\n" + MSG2;
                                DoSentAllDayReport(con, "13900000000", MSG, "因病数据报送群");
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteLog(System.DateTime.Now.ToString() + "16" + '：' + "30短信报错：" + ex.ToString());
                            }
                        }
                        if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 09:14:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 09:16:00"))
                        {
                            try
                            {
                                GetListData(9, "因病直报教育技术群,数据报送侦探队");
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteLog(System.DateTime.Now.ToString() + "09" + '：' + "15上报统计报错：" + ex.ToString());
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
                                LogHelper.WriteLog(System.DateTime.Now.ToString() + "09" + '：' + "30未上报统计+明细报错：" + ex.ToString());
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
                                LogHelper.WriteLog(System.DateTime.Now.ToString() + "10" + '：' + "00上报统计+明细报错：" + ex.ToString());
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
                                LogHelper.WriteLog(System.DateTime.Now.ToString() + "14" + '：' + "15打卡统计报错：" + ex.ToString());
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
                                LogHelper.WriteLog(System.DateTime.Now.ToString() + "14" + '：' + "30打卡统计+明细报错：" + ex.ToString());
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
                                LogHelper.WriteLog(System.DateTime.Now.ToString() + "15" + '：' + "00打卡统计+明细+上报明细报错：" + ex.ToString());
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
                                LogHelper.WriteLog(System.DateTime.Now.ToString() + "16" + '：' + "30打卡明细+上报明细报错：" + ex.ToString());
                            }
                        }
                        if (System.DateTime.Now > System.Convert.ToDateTime(time1))
                        {
                            DoCLetterAllSent(con, time3, phone);
                        }
                        if (System.DateTime.Now > System.Convert.ToDateTime(time2))
                        {
                            DoCLetterAllLeaderSent(con, time4, phone);
                        }
                        if (System.DateTime.Now > System.Convert.ToDateTime(time5m))
                        {
                            DoCLetterAllSent2(con, message5m, phone);
                        }
                        if (System.DateTime.Now > System.Convert.ToDateTime(time6m))
                        {
                            DoCLetterAllLeaderSent2(con, message6m, phone);
                        }
                        if (System.DateTime.Now > System.Convert.ToDateTime(time5))
                        {
                            DoCLetterAllSentK(con, message5, phone);
                        }
                        if (System.DateTime.Now > System.Convert.ToDateTime(time6))
                        {
                            DoCLetterAllLeaderSentK(con, message6, phone);
                        }
                        if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 09:59:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 10:01:00"))
                        {
                            DoClosedLoopTSent(con, message2);
                        }
                        if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 15:59:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:01:00"))
                        {
                            DoClosedLoopLSent(con, message);
                        }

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

                    MDataTable dtccc2 = ma1.Select("IsClasses = '休假' and teachingdate='" + System.DateTime.Now.ToString("yyyy-MM-dd") + "' ") ?? new MDataTable();
                    if (dtccc2.Rows.Count > 0)
                    {
                        if (isspressm == 1)
                        {
                            if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 09:59:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 10:01:00"))
                            {
                                try
                                {
                                    MDataTable dt = GetDayList(con, 0) ?? new MDataTable();
                                    int ii = 1;
                                    string MSG = string.Empty;
                                    int qq = dt.Rows.Count;
                                    foreach (MDataRow dr in dt.Rows)
                                    {
                                        if (qq == ii)
                                        {
                                            break;
                                        }
                                        MSG += (dr.Get<string>("message", "")) + "";
                                        ii += 1;
                                    }
                                    string MSG2 = string.Empty;
                                    MSG2 += dt.Rows[qq - 1].Get<string>("message", "");
                                    MSG += "\n" + MSG2;
                                    DoSentAllDayReport(con, "13900000000", MSG, "因病数据报送群");
                                }
                                catch (Exception ex)
                                {

                                    LogHelper.WriteLog(System.DateTime.Now.ToString() + "10" + '：' + "00短信报错：" + ex.ToString());
                                }
                            }
                            if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 14:59:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 15:01:00"))
                            {
                                try
                                {
                                    MDataTable dt = GetDayList(con, 0) ?? new MDataTable();
                                    int ii = 1;
                                    string MSG = string.Empty;
                                    int qq = dt.Rows.Count;
                                    foreach (MDataRow dr in dt.Rows)
                                    {
                                        if (qq == ii)
                                        {
                                            break;
                                        }
                                        MSG += (dr.Get<string>("message", "")) + "";
                                        ii += 1;
                                    }
                                    string MSG2 = string.Empty;
                                    MSG2 = dt.Rows[qq - 1].Get<string>("message", "");
                                    MSG += "\n" + MSG2;
                                    DoSentAllDayReport(con, "13900000000", MSG, "因病数据报送群");
                                }
                                catch (Exception ex)
                                {

                                    LogHelper.WriteLog(System.DateTime.Now.ToString() + "15" + '：' + "00短信报错：" + ex.ToString());
                                }
                            }
                            if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:29:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:31:00"))
                            {
                                try
                                {
                                    MDataTable dt = GetDayList(con, 5) ?? new MDataTable();
                                    int ii = 1;
                                    string MSG = string.Empty;
                                    int qq = dt.Rows.Count;
                                    foreach (MDataRow dr in dt.Rows)
                                    {
                                        if ((qq - 1) == ii)
                                        {
                                            break;
                                        }
                                        MSG += (dr.Get<string>("message", "")) + "";
                                        ii += 1;
                                    }
                                    string MSG2 = string.Empty;
                                    MSG2 = dt.Rows[qq - 2].Get<string>("message", "") + dt.Rows[qq - 1].Get<string>("message", "");
                                    MSG += "\n" + MSG2;
                                    DoSentAllDayReport(con, "13900000000", MSG, "因病数据报送群");
                                }
                                catch (Exception ex)
                                {

                                    LogHelper.WriteLog(System.DateTime.Now.ToString() + "16" + '：' + "30短信报错：" + ex.ToString());
                                }
                            }
                            if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 09:14:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 09:16:00"))
                            {
                                try
                                {
                                    GetListData(9, "因病直报教育技术群,数据报送侦探队");
                                }
                                catch (Exception ex)
                                {

                                    LogHelper.WriteLog(System.DateTime.Now.ToString() + "09" + '：' + "15上报统计报错：" + ex.ToString());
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

                                    LogHelper.WriteLog(System.DateTime.Now.ToString() + "09" + '：' + "30未上报统计+明细报错：" + ex.ToString());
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

                                    LogHelper.WriteLog(System.DateTime.Now.ToString() + "10" + '：' + "00上报统计+明细报错：" + ex.ToString());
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

                                    LogHelper.WriteLog(System.DateTime.Now.ToString() + "14" + '：' + "15打卡统计报错：" + ex.ToString());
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

                                    LogHelper.WriteLog(System.DateTime.Now.ToString() + "14" + '：' + "30打卡统计+明细报错：" + ex.ToString());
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

                                    LogHelper.WriteLog(System.DateTime.Now.ToString() + "15" + '：' + "00打卡统计+明细+上报明细报错：" + ex.ToString());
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

                                    LogHelper.WriteLog(System.DateTime.Now.ToString() + "16" + '：' + "30打卡明细+上报明细报错：" + ex.ToString());
                                }
                            }
                            if (System.DateTime.Now > System.Convert.ToDateTime(time1))
                            {
                                DoCLetterAllSent(con, time3, phone);
                            }
                            if (System.DateTime.Now > System.Convert.ToDateTime(time2))
                            {
                                DoCLetterAllLeaderSent(con, time4, phone);
                            }
                            if (System.DateTime.Now > System.Convert.ToDateTime(time5m))
                            {
                                DoCLetterAllSent2(con, message5m, phone);
                            }
                            if (System.DateTime.Now > System.Convert.ToDateTime(time6m))
                            {
                                DoCLetterAllLeaderSent2(con, message6m, phone);
                            }
                            if (System.DateTime.Now > System.Convert.ToDateTime(time5))
                            {
                                DoCLetterAllSentK(con, message5, phone);
                            }
                            if (System.DateTime.Now > System.Convert.ToDateTime(time6))
                            {
                                DoCLetterAllLeaderSentK(con, message6, phone);
                            }
                            if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 09:59:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 10:01:00"))
                            {
                                DoClosedLoopTSent(con, message2);
                            }
                            if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 15:59:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:01:00"))
                            {
                                DoClosedLoopLSent(con, message);
                            }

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
                        else if (isspressm == 2)
                        {
                            if (System.DateTime.Now.DayOfWeek >= DayOfWeek.Monday && System.DateTime.Now.DayOfWeek <= DayOfWeek.Friday)
                            {
                                if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:29:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:31:00"))
                                {
                                    try
                                    {
                                        MDataTable dt = GetDayList(con, 7) ?? new MDataTable();
                                        int ii = 1;
                                        string MSG = string.Empty;
                                        int qq = dt.Rows.Count;
                                        foreach (MDataRow dr in dt.Rows)
                                        {
                                            if ((qq - 1) == ii)
                                            {
                                                break;
                                            }
                                            MSG += (dr.Get<string>("message", "")) + "";
                                            ii += 1;
                                        }
                                        string MSG2 = string.Empty;
                                        MSG2 = dt.Rows[qq - 2].Get<string>("message", "") + dt.Rows[qq - 1].Get<string>("message", "");
                                        MSG += "\n" + MSG2;
                                        DoSentAllDayReport(con, "13900000000", MSG, "因病数据报送群");
                                    }
                                    catch (Exception ex)
                                    {
                                        LogHelper.WriteLog(System.DateTime.Now.ToString() + "16" + '：' + "30短信报错：" + ex.ToString());
                                    }
                                }
                                if (System.DateTime.Now > System.Convert.ToDateTime(time1))
                                {
                                    DoCLetterAllSent(con, time3, phone);
                                }
                                if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 09:59:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 10:01:00"))
                                {
                                    DoClosedLoopTSent(con, message2);
                                }
                                if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 15:59:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:01:00"))
                                {
                                    DoClosedLoopLSent(con, message);
                                }

                                if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 12:29:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 12:31:00"))
                                {
                                    try
                                    {
                                        GetListData(9, "因病直报教育技术群,数据报送侦探队");
                                        GetListData(10, "因病直报教育技术群,数据报送侦探队");
                                    }
                                    catch (Exception ex)
                                    {
                                        LogHelper.WriteLog(System.DateTime.Now.ToString() + "12" + '：' + "30上报统计报错：" + ex.ToString());
                                    }
                                }
                                if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:29:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:31:00"))
                                {
                                    try
                                    {
                                        GetListData(10, "因病直报教育技术群,数据报送侦探队");
                                        GetListData(1, "因病直报教育技术群,数据报送侦探队");
                                    }
                                    catch (Exception ex)
                                    {

                                        LogHelper.WriteLog(System.DateTime.Now.ToString() + "16" + '：' + "30打卡明细+上报明细报错：" + ex.ToString());
                                    }
                                }
                            }

                            else
                            {
                                if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:29:29") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:31:00"))
                                {
                                    try
                                    {
                                        MDataTable dt = GetDayList(con, 7) ?? new MDataTable();
                                        int ii = 1;
                                        string MSG = string.Empty;
                                        int qq = dt.Rows.Count;
                                        foreach (MDataRow dr in dt.Rows)
                                        {
                                            if ((qq - 1) == ii)
                                            {
                                                break;
                                            }
                                            MSG += (dr.Get<string>("message", "")) + "";
                                            ii += 1;
                                        }
                                        string MSG2 = string.Empty;
                                        MSG2 = dt.Rows[qq - 2].Get<string>("message", "") + dt.Rows[qq - 1].Get<string>("message", "");
                                        MSG += "\n" + MSG2;
                                        DoSentAllDayReport(con, "13900000000", MSG, "因病数据报送群");
                                    }
                                    catch (Exception ex)
                                    {
                                        LogHelper.WriteLog(System.DateTime.Now.ToString() + "16" + '：' + "30短信报错：" + ex.ToString());
                                    }
                                }
                                if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 09:59:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 10:01:00"))
                                {
                                    DoClosedLoopTSent(con, message2);
                                }
                                if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 15:59:59") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:01:00"))
                                {
                                    DoClosedLoopLSent(con, message);
                                }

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
                        else if (isspressm == 3)
                        {
                            if (System.DateTime.Now > System.Convert.ToDateTime(time1))
                            {
                                DoCLetterAllSent(con, time3, phone);
                            }
                            if (System.DateTime.Now > System.Convert.ToDateTime(time5m))
                            {
                                DoCLetterAllSent2(con, message5m, phone);
                            }
                        }
                        else
                        {
                            if (System.DateTime.Now > System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:29:29") && System.DateTime.Now < System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + " 16:31:00"))
                            {
                                try
                                {
                                    MDataTable dt = GetDayList(con, 7) ?? new MDataTable();
                                    int ii = 1;
                                    string MSG = string.Empty;
                                    int qq = dt.Rows.Count;
                                    foreach (MDataRow dr in dt.Rows)
                                    {
                                        if ((qq - 1) == ii)
                                        {
                                            break;
                                        }
                                        MSG += (dr.Get<string>("message", "")) + "";
                                        ii += 1;
                                    }
                                    string MSG2 = string.Empty;
                                    MSG2 = dt.Rows[qq - 2].Get<string>("message", "") + dt.Rows[qq - 1].Get<string>("message", "");
                                    MSG += "\n" + MSG2;
                                    DoSentAllDayReport(con, "13900000000", MSG, "因病数据报送群");
                                }
                                catch (Exception ex)
                                {

                                    LogHelper.WriteLog(System.DateTime.Now.ToString() + "16" + '：' + "30短信报错：" + ex.ToString());
                                }
                            }
                        }
                    }
                }
                seleseedling();
                DoQLetterAllSent(con, phone_cc, message1);
            }
        }
    }
}
