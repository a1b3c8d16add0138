using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CompanyServer;
using Xunit;

namespace Tests
{
    public class ProgramTests
    {
        [Fact]
        public void MainWindowOpensScreensOnceEachAndClosesThemAll()
        {
            Db.Reset();
            Form main = App.Start();
            try
            {
                MenuStrip menu = App.Ui(main, () => main.MainMenuStrip);
                Assert.Equal("公司服务", App.Ui(main, () => main.Text));
                ToolStripMenuItem window = (ToolStripMenuItem)menu.Items[0];
                ToolStripMenuItem settings = (ToolStripMenuItem)menu.Items[1];
                ToolStripMenuItem shanghai = (ToolStripMenuItem)((ToolStripMenuItem)menu.Items[2]).DropDownItems[0];
                Assert.Equal(new[] { "窗口", "基础配置", "2020" }, App.Ui(main, () => menu.Items.Cast<ToolStripItem>().Select(i => i.Text.Trim()).ToArray()));
                Assert.Equal("上海直报", shanghai.Text);

                App.Ui(main, () => settings.PerformClick());
                App.Ui(main, () => shanghai.PerformClick());
                App.Ui(main, () => settings.PerformClick());
                string[] items = App.Ui(main, () => window.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text).ToArray());
                Assert.Equal(new[] { "", "关闭所有窗口", "1. 基础配置", "2. 安装服务" }, items);
                Assert.Equal(2, App.Ui(main, () => main.MdiChildren.Length));
                App.Ui(main, () => window.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "2. 安装服务").PerformClick());
                Assert.Equal("安装服务", App.Ui(main, () => main.ActiveMdiChild.Name));

                App.Ui(main, () => window.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "关闭所有窗口").PerformClick());
                Assert.Empty(App.Ui(main, () => main.MdiChildren));
                Assert.Equal(2, App.Ui(main, () => window.DropDownItems.Count));
            }
            finally
            {
                App.Ui(main, () => main.Close());
            }
        }
    
        private static ToolStripMenuItem Menu(Form main, string text)
        {
            return main.MainMenuStrip.Items.Cast<ToolStripMenuItem>()
                .SelectMany(i => new[] { i }.Concat(i.DropDownItems.OfType<ToolStripMenuItem>())).First(i => i.Text.Trim() == text);
        }

        [Fact]
        public void SettingsScreenSavesItsConnectionAndKeepsOtherCompanyTypes()
        {
            Db.Reset();
            Form main = App.Start();
            try
            {
                App.DataTxt("其他##Server=other;%%");
                App.Ui(main, () => Menu(main, "基础配置").PerformClick());
                Form screen = App.Ui(main, () => main.MdiChildren.Single());
                TextBox connection = App.Find<TextBox>(screen, "连接池");
                Assert.Equal(Db.Conn, App.Ui(main, () => connection.Text));

                string changed = Db.Conn + "Pooling=false;";
                App.Ui(main, () => connection.Text = changed);
                App.Post(main, () => App.Find<Button>(screen, "保存").PerformClick());
                Assert.Equal("保存成功!", App.MessageBoxText());
                Assert.Equal(changed, ServerClass.ReadDataTable("上海直报")["connectstring"]);
                Assert.Equal("Server=other;", ServerClass.ReadDataTable("其他")["connectstring"]);

                App.Ui(main, () => connection.Text = "");
                App.Post(main, () => App.Find<Button>(screen, "保存").PerformClick());
                Assert.Equal("请填写连接池信息", App.MessageBoxText());
            }
            finally
            {
                App.Ui(main, () => main.Close());
            }
        }

        [Fact]
        public void SettingsScreenWithoutDataTxtTellsItOnceAndSavesTheFile()
        {
            Db.Reset();
            Form main = App.Start();
            try
            {
                File.Delete(Path.Combine(App.Folder, "data.txt"));
                App.Post(main, () => Menu(main, "基础配置").PerformClick());
                Assert.Contains("data.txt", App.MessageBoxText());
                Form screen = App.Wait(() => App.Ui(main, () => main.MdiChildren.SingleOrDefault()), 30);
                TextBox connection = App.Find<TextBox>(screen, "连接池");
                App.Ui(main, () => App.Find<TextBox>(screen, "公司类型").Focus());
                App.Ui(main, () => connection.Focus());
                App.Ui(main, () => connection.Text = Db.Conn);
                App.Post(main, () => App.Find<Button>(screen, "保存").PerformClick());
                Assert.Equal("保存成功!", App.MessageBoxText());
                Assert.Equal(Db.Conn, ServerClass.ReadDataTable("上海直报")["connectstring"]);
            }
            finally
            {
                App.Ui(main, () => main.Close());
            }
        }

        [Fact]
        public void ConnectTestGivesEmptyOnTheDatabaseAndTheErrorOnAWrongPassword()
        {
            Assert.Equal("", ServerClass.ConnectTest(Db.Conn));
            Assert.Contains("Access denied", ServerClass.ConnectTest(Db.Conn.Replace("Password=report", "Password=wrong")));
        }

        [Fact]
        public void StartChecksTheIntervalAndConnectionThenEachTickSendsWhatIsDue()
        {
            Db.Reset();
            Db.Exec("insert into adf_emailcfg (smtpservice, sendemail, sendpwd, isenabled) values ('localhost', 'robot@example.com', 'secret', 1)");
            Db.Exec("insert into adf_messagecenter (sendcode, sendtype, email, sendtitle, msgcontent, issend, createdatetime) values ('m1', 3, 'user@example.com', '提醒', '正文', 0, now())");
            Form main = App.Start();
            try
            {
                App.Ui(main, () => Menu(main, "上海直报").PerformClick());
                Form screen = App.Ui(main, () => main.MdiChildren.Single());
                TextBox interval = App.Find<TextBox>(screen, "执行时间");
                TextBox connection = App.Find<TextBox>(screen, "textBox2");
                Button start = App.Find<Button>(screen, "开启");
                Assert.Equal(Db.Conn, App.Ui(main, () => connection.Text));

                App.Post(main, () => start.PerformClick());
                Assert.Equal("请填写执行时间!", App.MessageBoxText());
                App.Ui(main, () => interval.Text = "1.5");
                App.Post(main, () => start.PerformClick());
                Assert.Equal("执行时间请填写正整数!", App.MessageBoxText());
                App.Ui(main, () => { interval.Text = "1"; connection.Text = ""; });
                App.Post(main, () => start.PerformClick());
                Assert.Equal("请填写连接池信息", App.MessageBoxText());

                // Due in the minute of the first tick: in this process, under Mono, a worker's completion
                // goes to the thread that made the first control, which an earlier test may have ended,
                // so no tick may follow the first one.
                App.AwayFromMinuteEnd();
                Db.Exec("insert into report_timingsend (timingsendcode, sendmessage, sendphone, sendappointmenttime, remindertime, sendstatus) values ('t1', '今日日报', '13900000001', @p0, @p1, 0)",
                    DateTime.Now, DateTime.Now.AddMinutes(-10));
                App.Ui(main, () => connection.Text = Db.Conn);
                App.Ui(main, () => start.PerformClick());
                Assert.Equal("停止", App.Ui(main, () => start.Text));
                App.Wait(() => Db.Count("select count(*) from adf_messagecenter where issend=1") == 1 ? "" : null, 60);
                App.Wait(() => Db.Count("select count(*) from report_timingsend where sendstatus=1") == 1 ? "" : null, 60);
                App.Ui(main, () => start.PerformClick());
                Assert.Equal("开启", App.Ui(main, () => start.Text));
            }
            finally
            {
                App.Ui(main, () => main.Close());
            }
        }
    }
}
