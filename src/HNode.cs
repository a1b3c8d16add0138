/*
 * Describes one openable screen by type name and assembly, builds its form through reflection and
 * keeps the instance until the form starts closing. CreatForm resolves the assembly with
 * GetAssembly, finds the type by its full name and calls CreateForm, which uses only a public
 * parameterless constructor. FormObject caches the result; the FormClosing handler clears it so a
 * later CreatForm call builds a fresh form.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
namespace CompanyServer
{
    public class HNode
    {
        private string formcaption;//界面名称
        private string dllname;//如果不是来自主程序而是来自一个DLL则包含该DLL的名称
        private string classname;
        private Form formobject;

        public string FormCation
        {
            get { return formcaption; }
            set { formcaption = value; }
        }
        public string DllName
        {
            get { return dllname; }
            set { dllname = value; }
        }

        /// <summary>
        /// Only stored and returned; nothing here reads it.
        /// </summary>
        public int IcoIndex
        {
            get { return icoindex; }
            set { icoindex = value; }
        }
        public string ClassName
        {
            get { return classname; }
            set { classname = value; }
        }
        public Form FormObject
        {
            get { return formobject; }
            set { formobject = value; }
        }


        public System.Windows.Forms.Form CreatForm()
        {
            if (formobject == null)
            {
                // GetAssembly runs outside the try, so a null DllName makes its Trim call throw
                // straight to the caller.
                Assembly assembly = GetAssembly(DllName);
                if (assembly == null)
                {
                    return null;
                }
                //创建窗体实例
                try
                {
                    // Assembly.GetType returns null for an unknown name, so a mistyped ClassName
                    // ends here without a message of its own.
                    Type type = assembly.GetType(ClassName);
                    if (type == null)
                    {
                        return null;
                    }

                    //获取窗体==========
                    Form f = CreateForm(type);
                    if (f == null)
                    {
                        MessageBox.Show("未找到窗体[" + FormCation + "]的定义!");
                        return null;
                    }
                    formobject = f;
                    f.FormClosing += _f_FormClosing;
                    return formobject;
                }
                catch (Exception e)
                {
                    // A constructor that throws arrives wrapped in TargetInvocationException, so
                    // the box shows the wrapper's message rather than the inner one.
                    MessageBox.Show(e.Message);
                    return null;
                }
            }
            else return formobject;

        }

        void _f_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Dropping the reference makes CreatForm build a new form next time instead of
            // returning the one being closed.
            formobject = null;
        }

        /// <summary>
        /// 获取DLL
        /// </summary>
        /// <param name="dll"></param>
        /// <returns></returns>
        static Assembly GetAssembly(string dll)
        {
            // Blank or Application keeps the entry assembly; otherwise .dll is appended when
            // missing, so Reports becomes Reports.dll in the startup folder, and a missing file
            // falls back to the entry assembly without notice.
            Assembly assembly = Assembly.GetEntryAssembly();
            //获取DLL文件名称
            if (dll.Trim() != "" && dll.Trim() != "Application")
            {
                string sDllFilename = dll;
                if (!sDllFilename.EndsWith(".dll", StringComparison.CurrentCultureIgnoreCase))
                {
                    sDllFilename += ".dll";
                }
                string fullPath = Application.StartupPath + @"\" + sDllFilename;
                if (File.Exists(fullPath))
                {
                    // LoadFile needs an absolute path, which is why the startup folder is prefixed
                    // above.
                    return Assembly.LoadFile(fullPath);
                }

            }
            return assembly;
        }

        static Form CreateForm(Type type)
        {
            if (type == null)
                return null;

            // Only a public parameterless constructor is found; a type without one returns null,
            // and a type not deriving from Form yields null through the as cast.
            ConstructorInfo cons = type.GetConstructor(Type.EmptyTypes);
            if (cons == null)
            {
                cons = type.GetConstructor(Type.EmptyTypes);
                if (cons == null)
                    return null;

                return cons.Invoke(new object[] { }) as Form;
            }

            return cons.Invoke(new object[] { }) as Form;
        }

        int icoindex = 0;
    }
}
