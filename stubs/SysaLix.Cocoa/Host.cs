// Plain stand-in for the maker's host program SysaLix.Cocoa (absent): Start runs the licence check
// first and, when it refuses (as the stand-in licence check always does), shows the refusal and
// ends; past it comes a plain main window: the app's display, its menus, material list, run buttons, log.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SysaLix.Cocoa.SDK;
using SysaLix.Common;

namespace SysaLix.Cocoa
{
    public class Host
    {
        public static Host Instance { get; } = new Host();

        public bool DebugMode { get; set; }
        public bool IsOffline { get; set; }
        public IObjectStorage ObjectStorage { get; } = new JsonObjectStorage(Path.Combine(Environment.CurrentDirectory, "Data", "Objects"));
        /// <summary>The UI thread's context once the main window exists.</summary>
        public SynchronizationContext SynchronizationContext { get; private set; } = new SynchronizationContext();

        public event EventHandler<LogMessage> MessageOutput;

        public void OutputMessage(LogMessage message) => MessageOutput?.Invoke(this, message);

        public void OutputMessage(string content, MessageLevel level = default) => OutputMessage(new LogMessage(null, content, level));

        public static void Start(AppBase app)
        {
            var licence = app.ValidateLicense();
            if (!licence.Success)
            {
                Instance.OutputMessage(new LogMessage(app.Name, licence.Message, MessageLevel.Error));
                MessageBox.Show(licence.Message, app.Name, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            using (var form = new FormHost(app))
            {
                Instance.SynchronizationContext = SynchronizationContext.Current ?? Instance.SynchronizationContext;
                var init = app.Init();
                if (!init.Success)
                {
                    MessageBox.Show(init.Message, app.Name, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                form.Build();
                Application.Run(form);
            }
        }
    }

    /// <summary>The main window around the app's display.</summary>
    class FormHost : Form
    {
        readonly AppBase _app;
        readonly MenuStrip _menu = new MenuStrip();
        readonly ToolStrip _toolbar = new ToolStrip();
        readonly ListBox _log = new ListBox { Dock = DockStyle.Bottom, Height = 140, IntegralHeight = false };
        readonly ToolStripStatusLabel _status = new ToolStripStatusLabel();
        readonly ToolStripStatusLabel _material = new ToolStripStatusLabel();

        public FormHost(AppBase app)
        {
            _app = app;
            Text = app.Name;
            Size = new Size(1280, 800);
            KeyPreview = true;
            Host.Instance.MessageOutput += OnMessage;
        }

        public void Build()
        {
            var display = _app.GetMainDisplay();
            display.Dock = DockStyle.Fill;
            Controls.Add(display);
            Controls.Add(_log);
            if (_app.EnableToolbar) Controls.Add(_toolbar);
            Controls.Add(_menu);
            var status = new StatusStrip();
            status.Items.AddRange(new ToolStripItem[] { _status, _material });
            Controls.Add(status);
            MainMenuStrip = _menu;

            var materials = new ToolStripMenuItem("物料");
            materials.DropDownOpening += (_, __) => FillMaterials(materials);
            FillMaterials(materials);
            _menu.Items.Add(materials);
            var settings = new ToolStripMenuItem("设置");
            settings.DropDownItems.Add("硬件配置", null, (_, __) => _app.ShowHardwareConfigDialog());
            _menu.Items.Add(settings);
            var commands = _app.GetMenuCommands();
            if (commands.Success && commands.Data?.Length > 0)
            {
                var tools = new ToolStripMenuItem("工具");
                foreach (var command in commands.Data)
                    tools.DropDownItems.Add(command.Command, null, (_, __) => Report(_app.ProcessCommand(command)));
                _menu.Items.Add(tools);
            }

            var runs = new ToolStripMenuItem("运行");
            runs.DropDownItems.Add("自动运行", null, (_, __) => Report(_app.ProcedureController.StartAutoRun()));
            runs.DropDownItems.Add("停止", null, (_, __) => Report(_app.ProcedureController.StopAutoRun()));
            runs.DropDownItems.Add("单次运行", null, (_, __) => Report(_app.ProcedureController.SingleRun(false)));
            runs.DropDownItems.Add("单次运行(本地图像)", null, (_, __) => Report(_app.ProcedureController.SingleRun(true)));
            _menu.Items.Add(runs);
            foreach (ToolStripItem item in runs.DropDownItems)
                _toolbar.Items.Add(item.Text, null, (_, __) => item.PerformClick());

            _app.ProcedureController.StatusChanged += (_, __) => Ui(() => _status.Text = _app.ProcedureController.Status.ToString());
            _status.Text = _app.ProcedureController.Status.ToString();
            _app.MaterialChanged += (_, __) => Ui(() => _material.Text = _app.CurrentMaterial?.Name);
            _app.ItemInspectionFinished += (_, item) => Host.Instance.OutputMessage(new LogMessage(_app.Name, $"检测完成：{item?.ResultType}",
                item?.ResultType == ResultType.OK ? MessageLevel.Success : MessageLevel.Warning));
        }

        void FillMaterials(ToolStripMenuItem menu)
        {
            menu.DropDownItems.Clear();
            menu.DropDownItems.Add("新建...", null, (_, __) =>
            {
                var name = AskName();
                if (name != null) Report(_app.CreateMaterial(name));
            });
            menu.DropDownItems.Add("编辑当前", null, (_, __) => Report(_app.EditCurrentMaterial()));
            menu.DropDownItems.Add("复制当前...", null, (_, __) =>
            {
                var name = AskName();
                if (name != null) Report(_app.CopyCurrentMaterial(name));
            });
            menu.DropDownItems.Add(new ToolStripSeparator());
            foreach (var name in _app.GetMaterialNames())
                menu.DropDownItems.Add(name, null, (_, __) => Report(_app.LoadMaterial(name)));
        }

        string AskName()
        {
            using (var form = new Form { Text = "物料名称", Size = new Size(300, 120), StartPosition = FormStartPosition.CenterParent })
            {
                var box = new TextBox { Left = 10, Top = 10, Width = 260 };
                var ok = new Button { Text = "确定", Left = 190, Top = 40, DialogResult = DialogResult.OK };
                form.Controls.AddRange(new Control[] { box, ok });
                form.AcceptButton = ok;
                return form.ShowDialog(this) == DialogResult.OK ? box.Text : null;
            }
        }

        void Report(IActionResult result)
        {
            if (result != null && !result.Success && !string.IsNullOrEmpty(result.Message))
                MessageBox.Show(result.Message, _app.Name, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        void OnMessage(object sender, LogMessage message) => Ui(() =>
        {
            _log.Items.Add(message.ToString());
            _log.TopIndex = Math.Max(0, _log.Items.Count - 1);
        });

        void Ui(Action action)
        {
            if (IsDisposed) return;
            if (InvokeRequired) BeginInvoke(action); else action();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (_app.OnKeyPreview(e.KeyData, true)) e.SuppressKeyPress = true;
            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (_app.OnKeyPreview(e.KeyData, false)) e.Handled = true;
            base.OnKeyUp(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Host.Instance.MessageOutput -= OnMessage;
            base.OnFormClosed(e);
        }
    }
}
