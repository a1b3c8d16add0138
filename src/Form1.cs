/*
 * Opens child forms inside the tabbed MDI parent and keeps the 窗口 drop-down in step with them. A
 * menu click builds an HNode, Item_click asks it for a form, and AddChildForm registers the form
 * in OpenForms, hangs a numbered menu item on its Tag and activates it. Closing a child runs
 * DelteChildForm, which removes the item, renumbers the rest and activates the first remaining
 * form. OpenForms and the drop-down items must stay in the same order, because the menu numbers
 * are rebuilt from list positions.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CompanyServer
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        public Form1()
        {
            InitializeComponent();

        }
        /// <summary>
        /// Matches by Form.Name, shows a hidden match or brings a visible one forward, checks the
        /// match's menu item and unchecks every other one. Returns false when no open form has that
        /// name, which Item_click uses to decide whether to add a new form. Every form in OpenForms
        /// must carry a ToolStripMenuItem in Tag, as AddChildForm ensures.
        /// </summary>
        private bool ActiveChildForm(string formname)
        {
            bool flg = false;
            foreach (Form item in OpenForms)
            {
                if (item.Name == formname)
                {
                    if (!item.Visible)
                    {
                        item.Show();
                    }
                    else
                    {
                        item.BringToFront();
                        item.Activate();
                    }
                    (item.Tag as ToolStripMenuItem).Checked = true;
                    flg = true;
                }
                else
                {
                    (item.Tag as ToolStripMenuItem).Checked = false;
                }
            }
            return flg;
        }
        private void AddChildForm(Form childform)
        {
            //关联关闭事件
            childform.FormClosed += childform_FormClosed;
            //新增菜单
            ToolStripMenuItem tsmi = new ToolStripMenuItem();
            tsmi.Click += tsmi_Click;
            // The Tag is the only link from a form to its menu item; ActiveChildForm, tsmi_Click
            // and the renumbering loops all depend on it.
            childform.Tag = tsmi;
            //加入列表，加入菜单
            OpenForms.Add(childform);
            // Added before renumbering so the new item gets its number too: with A and B open,
            // adding C gives 1. A, 2. B, 3. C.
            this.窗口.DropDownItems.Add(tsmi);
            //重整菜单文本
            for (int i = 0; i < OpenForms.Count; i++)
            {
                (OpenForms[i].Tag as ToolStripMenuItem).Text = (i + 1).ToString() + ". " + OpenForms[i].Name;
            }
            //激活
            ActiveChildForm(childform.Name);
            //可见
            窗口菜单分割条.Visible = true;
        }
        private void tsmi_Click(object sender, EventArgs e)
        {

            for (int i = 0; i < OpenForms.Count; i++)
            {
                // Finds the form by comparing each Tag with the clicked item, since the item text
                // only carries a number and the form name.
                if ((OpenForms[i].Tag as ToolStripMenuItem).Equals(sender as ToolStripMenuItem))
                {
                    ActiveChildForm(OpenForms[i].Name);
                    break;
                }
            }

        }
        private void childform_FormClosed(object sender, FormClosedEventArgs e)
        {
            DelteChildForm(sender as Form);
        }
        private void DelteChildForm(Form childform)
        {
            //移除菜单
            窗口.DropDownItems.Remove(childform.Tag as ToolStripMenuItem);
            //从列表移除
            OpenForms.Remove(childform);
            //重整菜单文本
            for (int i = 0; i < OpenForms.Count; i++)
            {
                (OpenForms[i].Tag as ToolStripMenuItem).Text = (i + 1).ToString() + ". " + OpenForms[i].Name;
            }
            //激活
            if (OpenForms.Count > 0)
            {
                // Example: closing B from A, B, C renumbers to 1. A, 2. C and activates A, not the
                // form that was active before B.
                ActiveChildForm(OpenForms[0].Name);
            }
            else
            {
                窗口菜单分割条.Visible = false;
            }
        }

        /// <summary>
        /// 点击菜单实际调用函数
        /// </summary>
        /// <param name="hn"></param>
        private void Item_click(HNode hn)
        {
            // Both menu handlers create a new HNode on every click, so FormObject is null here and
            // a new instance is built each time.
            if (hn.FormObject == null)
            {
                hn.CreatForm();
            }
            Form f = hn.FormObject;
            if (f == null)
            {
                // CreatForm may already have shown its own box for the same failure, so the user
                // can see two messages.
                MessageBox.Show("未找到窗体[" + hn.FormCation + "]的定义!");
            }
            else if (!ActiveChildForm(f.Name))
            {
                // Reached only when no open form shares the new form's Name; otherwise the
                // existing form is activated and this instance is disposed.
                f.MdiParent = this;
                f.WindowState = FormWindowState.Maximized;
                AddChildForm(f);
            }
            else
            {
                f.Dispose();
            }
        }


        /// <summary>
        /// Closes every open screen; childform_FormClosed then takes each out of OpenForms and the
        /// 窗口 menu.
        /// </summary>
        private void 关闭所有窗口ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            foreach (Form item in OpenForms.ToArray())
            {
                item.Close();
            }
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
        }
        /// <summary>
        /// 基础配置点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void 基础设置ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            HNode hn = new HNode();
            hn.ClassName = "CompanyServer.基础配置";
            // Application makes HNode take the type from the entry assembly; ClassName must be the
            // full namespace-qualified type name.
            hn.DllName = "Application";
            hn.FormCation = "基础配置";
            Item_click(hn);
        }

        private void 上海直报ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            HNode hn = new HNode();
            hn.ClassName = "CompanyServer.上海直报";
            hn.DllName = "Application";
            hn.FormCation = "上海直报";
            Item_click(hn);
        }
    }
}
