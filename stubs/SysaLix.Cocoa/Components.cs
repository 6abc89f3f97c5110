// Stand-in for the maker's SysaLix.Cocoa.Components (absent): the keyboard-wedge barcode processor
// and the component manager that maps the app's component names to configured services.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using SysaLix.Cocoa.SDK;
using SysaLix.Common;
using SysaLix.Service;

namespace SysaLix.Cocoa.Components
{
    public interface IBarcodeProcessor
    {
        /// <summary>The last complete barcode, or null.</summary>
        string Barcode { get; }
        event EventHandler<string> BarcodeChanged;
        void SetBarcode(string barcode);
        /// <summary>Takes one key of a keyboard-wedge scan; Return completes the code. True when the key was taken.</summary>
        bool ProcessKey(Keys keys);
        void Clear();
    }

    public class BarcodeProcessor : IBarcodeProcessor
    {
        readonly StringBuilder _buffer = new StringBuilder();

        public string Barcode { get; private set; }
        public event EventHandler<string> BarcodeChanged;

        public void SetBarcode(string barcode)
        {
            Barcode = barcode;
            BarcodeChanged?.Invoke(this, barcode);
        }

        public bool ProcessKey(Keys keys)
        {
            var key = keys & Keys.KeyCode;
            var shift = (keys & Keys.Shift) == Keys.Shift;
            if (key == Keys.Return)
            {
                if (_buffer.Length == 0) return false;
                var code = _buffer.ToString();
                _buffer.Clear();
                SetBarcode(code);
                return true;
            }
            var c = ToChar(key, shift);
            if (c == null) return false;
            _buffer.Append(c.Value);
            return true;
        }

        static char? ToChar(Keys key, bool shift)
        {
            if (key >= Keys.A && key <= Keys.Z) return (char)((shift ? 'A' : 'a') + (key - Keys.A));
            if (key >= Keys.D0 && key <= Keys.D9 && !shift) return (char)('0' + (key - Keys.D0));
            if (key >= Keys.NumPad0 && key <= Keys.NumPad9) return (char)('0' + (key - Keys.NumPad0));
            switch (key)
            {
                case Keys.OemMinus: return shift ? '_' : '-';
                case Keys.Subtract: return '-';
                case Keys.OemPeriod: case Keys.Decimal: return '.';
                case Keys.Oem2: return '/';
                case Keys.Space: return ' ';
                default: return null;
            }
        }

        public void Clear()
        {
            _buffer.Clear();
            Barcode = null;
        }
    }

    /// <summary>Component name → name of the service in the container; kept in the object storage.</summary>
    public class ComponentManager
    {
        const string StorageKey = "Components";
        readonly ServiceContainer _container;
        readonly IObjectStorage _storage;
        Dictionary<string, string> _bindings = new Dictionary<string, string>();

        public ComponentManager(ServiceContainer container, IObjectStorage storage)
        {
            _container = container;
            _storage = storage;
        }

        /// <summary>Every component name asked for or bound so far.</summary>
        public IEnumerable<string> Components => _bindings.Keys.ToArray();

        public string GetBinding(string component) => _bindings.TryGetValue(component, out var name) ? name : null;

        public void Init()
        {
            var stored = new Dictionary<string, string>();
            if (_storage.Populate(StorageKey, stored))
                foreach (var pair in stored) _bindings[pair.Key] = pair.Value;
        }

        public void Bind(string component, string serviceName) => _bindings[component] = serviceName;

        public void Save() => _storage.Save(StorageKey, _bindings);

        public IActionResult<T> GetComponent<T>(string component) where T : class
        {
            if (!_bindings.TryGetValue(component, out var name)) _bindings[component] = null;
            if (string.IsNullOrEmpty(name)) return new ActionResult<T>(-1, $"组件[{component}]未配置服务");
            var item = _container.Find(name);
            if (item?.ServiceInstance == null) return new ActionResult<T>(-1, $"组件[{component}]的服务[{name}]不存在");
            var role = item.ServiceInstance.GetInterface(typeof(T)) as T ?? item.ServiceInstance as T;
            return role == null ? new ActionResult<T>(-1, $"服务[{name}]不是{typeof(T).Name}") : new ActionResult<T>(role);
        }
    }

    /// <summary>"开发配置": binds each component name to a service of the container.</summary>
    public class FormDepConfig : Form
    {
        readonly ComponentManager _manager;
        readonly ServiceContainer _container;
        readonly TableLayoutPanel _table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };

        public FormDepConfig(ComponentManager manager, ServiceContainer container)
        {
            _manager = manager;
            _container = container;
            Text = "开发配置";
            Size = new Size(480, 400);
            var bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36 };
            var name = new TextBox { Width = 200 };
            var add = new Button { Text = "添加组件" };
            add.Click += (_, __) => { if (!string.IsNullOrWhiteSpace(name.Text)) AddRow(name.Text.Trim(), null); name.Clear(); };
            var save = new Button { Text = "保存", DialogResult = DialogResult.OK };
            save.Click += (_, __) => Save();
            bottom.Controls.AddRange(new Control[] { name, add, save });
            Controls.Add(_table);
            Controls.Add(bottom);
            foreach (var component in manager.Components) AddRow(component, manager.GetBinding(component));
        }

        public IEnumerable<ComboBox> Rows => _table.Controls.OfType<ComboBox>();

        void AddRow(string component, string binding)
        {
            if (Rows.Any(d => (string)d.Tag == component)) return;
            var combo = new ComboBox { Width = 240, DropDownStyle = ComboBoxStyle.DropDownList, Tag = component };
            combo.Items.Add("");
            combo.Items.AddRange(_container.Items.Select(d => (object)d.Name).ToArray());
            combo.SelectedItem = binding != null && combo.Items.Contains(binding) ? binding : "";
            _table.Controls.Add(new Label { Text = component, AutoSize = true });
            _table.Controls.Add(combo);
        }

        void Save()
        {
            foreach (var combo in Rows) _manager.Bind((string)combo.Tag, combo.SelectedItem as string);
            _manager.Save();
        }
    }
}
