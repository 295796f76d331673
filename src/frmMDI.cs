using System;
using System.IO;
using System.Windows.Forms;

namespace Microsoft.Tools.WICGrinder
{
    /// <summary>
    /// The MDI window of the -gui start: File > Run Script... runs a script and shows its log in
    /// a child window.
    /// </summary>
    public class frmMDI : Form
    {
        private static frmMDI _Inst;

        /// <summary>
        /// Created on first use, since a form needs a display that a console start may not have.
        /// </summary>
        public static frmMDI Inst
        {
            get
            {
                if (null == _Inst)
                    _Inst = new frmMDI();
                return _Inst;
            }
        }

        private frmMDI()
        {
            Text = "WICGrinder";
            IsMdiContainer = true;
            Width = 800;
            Height = 600;

            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem file = new ToolStripMenuItem("&File");
            file.DropDownItems.Add("&Run Script...", null, delegate { OpenScript(); });
            file.DropDownItems.Add("E&xit", null, delegate { Close(); });
            menu.Items.Add(file);
            MainMenuStrip = menu;
            Controls.Add(menu);
        }

        private void OpenScript()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.InitialDirectory = Environment.CurrentDirectory;
            dialog.Filter = "Scripts (*.xml)|*.xml";
            if (dialog.ShowDialog(this) == DialogResult.OK)
                RunScript(dialog.FileName);
        }

        /// <summary>
        /// Runs the script through the console's runner and opens a child window with its log.
        /// </summary>
        public Form RunScript(string filename)
        {
            StringWriter log = new StringWriter();
            ConsoleMain.Run(new string[] { filename }, new TestLogger(log));

            TextBox text = new TextBox();
            text.Multiline = true;
            text.ReadOnly = true;
            text.ScrollBars = ScrollBars.Both;
            text.WordWrap = false;
            text.Dock = DockStyle.Fill;
            text.Text = log.ToString();

            Form child = new Form();
            child.MdiParent = this;
            child.Text = Path.GetFileName(filename);
            child.Controls.Add(text);
            child.Show();
            return child;
        }
    }
}
