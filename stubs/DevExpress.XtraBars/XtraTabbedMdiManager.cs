/*
 * Plain stand-in for the DevExpress tabbed MDI manager, which is not served: it only keeps the MDI
 * parent it is given, so Form1 runs as an ordinary MDI window whose child screens open maximized.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace DevExpress.XtraTabbedMdi
{
    public class XtraTabbedMdiManager : Component, ISupportInitialize
    {
        public XtraTabbedMdiManager(IContainer container)
        {
            container.Add(this);
        }

        public Form MdiParent { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}
