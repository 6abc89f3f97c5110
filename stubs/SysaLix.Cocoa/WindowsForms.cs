// Stand-in for the maker's SysaLix.Cocoa.WindowsForms (absent): message and folder dialogs, and the
// camera form base with its canvas (plain: the canvas is the renderer stand-in, no live preview).
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using SysaLix.EasyCanvas;
using SysaLix.Imaging;

namespace SysaLix.Cocoa.WindowsForms
{
    public static class DialogHelper
    {
        public static bool SelectFolderDialog(IWin32Window owner, out string folderPath, Action<FolderBrowserDialog> config = null)
        {
            using (var dialog = new FolderBrowserDialog())
            {
                config?.Invoke(dialog);
                var ok = dialog.ShowDialog(owner) == DialogResult.OK;
                folderPath = ok ? dialog.SelectedPath : null;
                return ok;
            }
        }

        public static void Information(string text, string caption) => MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);

        public static void Alert(string text, string caption) => MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
    }

    /// <summary>A window with the canvas on the left (splitContainer1.Panel1) and room for controls on the right.</summary>
    public class FormBase : Form
    {
        protected SplitContainer splitContainer1;
        readonly Canvas _canvas = new Canvas { Dock = DockStyle.Fill };

        public FormBase(ICamera camera)
        {
            Camera = camera;
            splitContainer1 = new SplitContainer { Dock = DockStyle.Fill, Name = "splitContainer1" };
            splitContainer1.Panel1.Controls.Add(_canvas);
            Controls.Add(splitContainer1);
        }

        public ICamera Camera { get; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            InitCanvas(_canvas);
        }

        protected virtual void InitCanvas(Canvas canvas) { }

        /// <summary>Ends the live preview; the stand-in has none running.</summary>
        public Task StopPreview() => Task.CompletedTask;
    }
}
