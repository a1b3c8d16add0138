/*
 * 基础配置: keeps the connection strings of data.txt beside the exe, which 上海直报 reads. It shows
 * the string saved for a company type (上海直报 unless another is typed), 测试连接 runs
 * ServerClass.ConnectTest on it, and 保存 writes it in the companytype##connectstring%% format,
 * replacing that type's entry and keeping the others.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace CompanyServer
{
    public partial class 基础配置 : Form
    {
        private TextBox 公司类型;
        private TextBox 连接池;
        private Label label1;
        private Label label2;
        private Button 测试连接;
        private Button 保存;
        private IContainer components = null;
        private string 已读类型;

        public 基础配置()
        {
            InitializeComponent();
            读取连接();
        }

        private void 读取连接()
        {
            已读类型 = this.公司类型.Text.Trim();
            var sjk = ServerClass.ReadDataTable(已读类型);
            this.连接池.Text = sjk != null ? sjk["connectstring"].ToString() : "";
        }

        private void 公司类型_Leave(object sender, EventArgs e)
        {
            // Reads again only for another type, so a missing data.txt is told once per open.
            if (this.公司类型.Text.Trim() != 已读类型)
                读取连接();
        }

        private void 测试连接_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(this.连接池.Text))
            {
                MessageBox.Show("请填写连接池信息", "友情提醒", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.连接池.Focus();
            }
            else
            {
                var msg = ServerClass.ConnectTest(this.连接池.Text.Trim());
                if (msg != "")
                    MessageBox.Show(msg, "友情提醒", MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                    MessageBox.Show("连接成功!", "友情提醒", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void 保存_Click(object sender, EventArgs e)
        {
            string companytype = this.公司类型.Text.Trim();
            if (string.IsNullOrWhiteSpace(companytype))
            {
                MessageBox.Show("请填写公司类型", "友情提醒", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.公司类型.Focus();
                return;
            }
            if (string.IsNullOrWhiteSpace(this.连接池.Text))
            {
                MessageBox.Show("请填写连接池信息", "友情提醒", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.连接池.Focus();
                return;
            }
            //其他公司类型的连接保留
            string others = string.Empty;
            string strRead = File.Exists(Application.StartupPath + "\\data.txt") ? ServerClass.Read() : "";
            foreach (string m in strRead.Split(new string[] { "%%" }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] strSplits1 = m.Split(new string[] { "##" }, StringSplitOptions.RemoveEmptyEntries);
                if (strSplits1.Length > 1 && strSplits1[0] != companytype)
                {
                    others += m + "%%";
                }
            }
            if (ServerClass.WriteTxt(companytype + "##" + this.连接池.Text.Trim() + "%%") && ServerClass.WriteTxtFull(others))
                MessageBox.Show("保存成功!", "友情提醒", MessageBoxButtons.OK, MessageBoxIcon.Information);
            else
                MessageBox.Show("保存失败!", "友情提醒", MessageBoxButtons.OK, MessageBoxIcon.Error);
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

        private void InitializeComponent()
        {
            this.公司类型 = new System.Windows.Forms.TextBox();
            this.连接池 = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.测试连接 = new System.Windows.Forms.Button();
            this.保存 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // 公司类型
            // 
            this.公司类型.Location = new System.Drawing.Point(164, 88);
            this.公司类型.Name = "公司类型";
            this.公司类型.Size = new System.Drawing.Size(200, 28);
            this.公司类型.TabIndex = 0;
            this.公司类型.Text = "上海直报";
            this.公司类型.Leave += new System.EventHandler(this.公司类型_Leave);
            // 
            // 连接池
            // 
            this.连接池.Location = new System.Drawing.Point(164, 174);
            this.连接池.Name = "连接池";
            this.连接池.Size = new System.Drawing.Size(659, 28);
            this.连接池.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(78, 91);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(80, 18);
            this.label1.TabIndex = 2;
            this.label1.Text = "公司类型";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(78, 177);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(62, 18);
            this.label2.TabIndex = 3;
            this.label2.Text = "连接池";
            // 
            // 测试连接
            // 
            this.测试连接.Location = new System.Drawing.Point(81, 287);
            this.测试连接.Name = "测试连接";
            this.测试连接.Size = new System.Drawing.Size(108, 30);
            this.测试连接.TabIndex = 4;
            this.测试连接.Text = "测试连接";
            this.测试连接.UseVisualStyleBackColor = true;
            this.测试连接.Click += new System.EventHandler(this.测试连接_Click);
            // 
            // 保存
            // 
            this.保存.Location = new System.Drawing.Point(207, 287);
            this.保存.Name = "保存";
            this.保存.Size = new System.Drawing.Size(75, 30);
            this.保存.TabIndex = 5;
            this.保存.Text = "保存";
            this.保存.UseVisualStyleBackColor = true;
            this.保存.Click += new System.EventHandler(this.保存_Click);
            // 
            // 基础配置
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(873, 587);
            this.Controls.Add(this.保存);
            this.Controls.Add(this.测试连接);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.连接池);
            this.Controls.Add(this.公司类型);
            this.Name = "基础配置";
            this.Text = "基础配置";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
