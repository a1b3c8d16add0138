using System;
using System.ComponentModel;
using System.Configuration;
using System.Windows.Forms;
using CYQ.Data;
using Newtonsoft.Json;
using CYQ.Data.Cache;
using Adf;

namespace CompanyServer
{
    public partial class 上海直报 : Form
    {
        private System.Windows.Forms.Timer timer1;
        private BackgroundWorker backgroundWorker1;
        private TextBox textBox2;
        private Label label1;
        private Button 开启;
        private Label label2;
        private Label label3;
        private Button 测试连接;
        private TextBox 执行时间;
        private IContainer components = null;

        public CacheManage cache = CacheManage.Instance;
        //外部服务地址及短信网关账号，见 App.config
        static readonly string SmsGateway = ConfigurationManager.AppSettings["SmsGateway"];
        static readonly string SmsUsername = ConfigurationManager.AppSettings["SmsUsername"];
        static readonly string SmsPassword = ConfigurationManager.AppSettings["SmsPassword"];
        static readonly string ChatRobot = ConfigurationManager.AppSettings["ChatRobot"];
        static readonly string FeverInfo = ConfigurationManager.AppSettings["FeverInfo"];
        static readonly string DataSyncApi = ConfigurationManager.AppSettings["DataSyncApi"];
        int 执行间隔 = 0;
        DateTime nextDatetime = new DateTime();
        string con = "";
        public 上海直报()
        {
            InitializeComponent();
            this.timer1.Enabled = false;
            var sjk = ServerClass.ReadDataTable("上海直报");
            if (sjk != null)
            {
                this.con = sjk["connectstring"].ToString();
                this.textBox2.Text = con;
            }
        }

        private void 测试连接_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(this.con))
            {
                MessageBox.Show("请填写连接池信息", "友情提醒", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.textBox2.Focus();
            }
            else
            {
                var msg = ServerClass.ConnectTest(this.con);
                if (msg != "")
                    MessageBox.Show(msg, "友情提醒", MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                    MessageBox.Show("连接成功!", "友情提醒", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void 开启_Click(object sender, EventArgs e)
        {
            if (this.开启.Text == "停止")
            {
                this.开启.Text = "开启";
                this.timer1.Enabled = false;
            }
            else if (string.IsNullOrWhiteSpace(this.执行时间.Text))
            {
                MessageBox.Show("请填写执行时间!", "友情提醒", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.执行时间.Focus();
            }
            else if (!int.TryParse(this.执行时间.Text, out 执行间隔))
            {
                MessageBox.Show("执行时间请填写正整数!", "友情提醒", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.执行时间.Focus();
            }
            else
            {
                con = this.textBox2.Text;
                if (string.IsNullOrWhiteSpace(this.con))
                {
                    MessageBox.Show("请填写连接池信息", "友情提醒", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    this.textBox2.Focus();
                }
                else
                {
                    this.开启.Text = "停止";
                    this.nextDatetime = DateTime.Now;
                    this.timer1.Enabled = true;
                }
            }
        }
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (backgroundWorker1.IsBusy || nextDatetime >= DateTime.Now)
            {

            }
            else
            {
                this.timer1.Enabled = false;
                this.backgroundWorker1.RunWorkerAsync();
            }
        }
    }
}
