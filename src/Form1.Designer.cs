using System.Collections.Generic;
using System.Windows.Forms;

namespace CompanyServer
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        private System.Windows.Forms.ToolStripMenuItem 窗口;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripSeparator 窗口菜单分割条;
        private System.Windows.Forms.ToolStripMenuItem 关闭所有窗口ToolStripMenuItem;
        private DevExpress.XtraTabbedMdi.XtraTabbedMdiManager xtraTabbedMdiManager1;
        private System.Windows.Forms.ToolStripMenuItem 基础设置ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem 上海直报ToolStripMenuItem;
        //声明列表变量
        List<Form> OpenForms = new List<Form>();
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            this.窗口 = new System.Windows.Forms.ToolStripMenuItem();
            this.窗口菜单分割条 = new System.Windows.Forms.ToolStripSeparator();
            this.关闭所有窗口ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.xtraTabbedMdiManager1 = new DevExpress.XtraTabbedMdi.XtraTabbedMdiManager(this.components);
            this.基础设置ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.上海直报ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.xtraTabbedMdiManager1)).BeginInit();
            this.SuspendLayout();
            // 
            // 窗口
            // 
            this.窗口.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.窗口菜单分割条,
            this.关闭所有窗口ToolStripMenuItem});
            this.窗口.Name = "窗口";
            this.窗口.Size = new System.Drawing.Size(62, 28);
            this.窗口.Text = "窗口";
            // 
            // 窗口菜单分割条
            // 
            this.窗口菜单分割条.Name = "窗口菜单分割条";
            this.窗口菜单分割条.Size = new System.Drawing.Size(215, 6);
            // 
            // 关闭所有窗口ToolStripMenuItem
            // 
            this.关闭所有窗口ToolStripMenuItem.Name = "关闭所有窗口ToolStripMenuItem";
            this.关闭所有窗口ToolStripMenuItem.Size = new System.Drawing.Size(218, 34);
            this.关闭所有窗口ToolStripMenuItem.Text = "关闭所有窗口";
            this.关闭所有窗口ToolStripMenuItem.Click += new System.EventHandler(this.关闭所有窗口ToolStripMenuItem_Click);
            // 
            // menuStrip1
            // 
            this.menuStrip1.GripMargin = new System.Windows.Forms.Padding(2, 2, 0, 2);
            this.menuStrip1.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.窗口,
            this.基础设置ToolStripMenuItem,
            this.toolStripMenuItem2});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Padding = new System.Windows.Forms.Padding(4, 2, 0, 2);
            this.menuStrip1.Size = new System.Drawing.Size(642, 32);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // xtraTabbedMdiManager1
            // 
            this.xtraTabbedMdiManager1.MdiParent = this;
            // 
            // 基础设置ToolStripMenuItem
            // 
            this.基础设置ToolStripMenuItem.Name = "基础设置ToolStripMenuItem";
            this.基础设置ToolStripMenuItem.Size = new System.Drawing.Size(103, 28);
            this.基础设置ToolStripMenuItem.Text = " 基础配置";
            this.基础设置ToolStripMenuItem.Click += new System.EventHandler(this.基础设置ToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.上海直报ToolStripMenuItem});
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(70, 28);
            this.toolStripMenuItem2.Text = "2020";
            // 
            // 上海直报ToolStripMenuItem
            // 
            this.上海直报ToolStripMenuItem.Name = "上海直报ToolStripMenuItem";
            this.上海直报ToolStripMenuItem.Size = new System.Drawing.Size(270, 34);
            this.上海直报ToolStripMenuItem.Text = "上海直报";
            this.上海直报ToolStripMenuItem.Click += new System.EventHandler(this.上海直报ToolStripMenuItem_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(642, 366);
            this.Controls.Add(this.menuStrip1);
            this.IsMdiContainer = true;
            this.MainMenuStrip = this.menuStrip1;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "Form1";
            this.Text = "公司服务";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.xtraTabbedMdiManager1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }

}
