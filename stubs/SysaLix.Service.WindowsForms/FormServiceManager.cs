// Stand-in for the maker's service manager window (SysaLix.Service.WindowsForms, absent): lists the
// container's services and creates, deletes, starts, stops, configures them and opens their panels.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SysaLix.Service.WindowsForms
{
    public class FormServiceManager : Form
    {
        readonly IServiceManager _manager;
        readonly ListView _list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
        readonly FlowLayoutPanel _buttons = new FlowLayoutPanel { Dock = DockStyle.Right, Width = 110, FlowDirection = FlowDirection.TopDown };

        public FormServiceManager(IServiceManager manager)
        {
            _manager = manager;
            Text = "服务管理器";
            Size = new Size(640, 400);
            _list.Columns.Add("名称", 180);
            _list.Columns.Add("提供器", 180);
            _list.Columns.Add("状态", 100);
            Controls.Add(_list);
            Controls.Add(_buttons);
            AddButton("新建", Create);
            AddButton("删除", () => Selected(item => _manager.Delete(item)));
            AddButton("启动", () => Selected(item => item.Start()));
            AddButton("停止", () => Selected(item => item.Stop()));
            AddButton("配置", () => Selected(ShowConfig));
            AddButton("控制面板", () => Selected(item => (item.ServiceInstance as IControlPanel)?.ShowControlPanel(null)));
            AddButton("刷新", RefreshList);
            RefreshList();
        }

        void AddButton(string text, Action action)
        {
            var button = new Button { Text = text, Width = 100 };
            button.Click += (_, __) => action();
            _buttons.Controls.Add(button);
        }

        void Selected(Action<ContainerItem> action)
        {
            if (_list.SelectedItems.Count == 0) return;
            action((ContainerItem)_list.SelectedItems[0].Tag);
            RefreshList();
        }

        void RefreshList()
        {
            _list.Items.Clear();
            foreach (var item in _manager.Container.Items)
                _list.Items.Add(new ListViewItem(new[] { item.Name, item.ProviderName, item.State.ToString() }) { Tag = item });
        }

        void Create()
        {
            using (var form = new Form { Text = "新建服务", Size = new Size(320, 160), StartPosition = FormStartPosition.CenterParent })
            {
                var providers = new ComboBox { Left = 10, Top = 10, Width = 280, DropDownStyle = ComboBoxStyle.DropDownList };
                providers.Items.AddRange(_manager.Providers.Cast<object>().ToArray());
                var name = new TextBox { Left = 10, Top = 40, Width = 280 };
                var ok = new Button { Text = "确定", Left = 210, Top = 75, DialogResult = DialogResult.OK };
                form.Controls.AddRange(new Control[] { providers, name, ok });
                form.AcceptButton = ok;
                if (form.ShowDialog(this) != DialogResult.OK || providers.SelectedItem == null) return;
                var result = _manager.Create((string)providers.SelectedItem, name.Text);
                if (!result.Success) MessageBox.Show(result.Message, Text);
            }
            RefreshList();
        }

        /// <summary>Edits the config data, the auto start flag and the role bindings, then saves them.</summary>
        void ShowConfig(ContainerItem item)
        {
            using (var form = new Form { Text = item.Name, Size = new Size(420, 460), StartPosition = FormStartPosition.CenterParent })
            {
                var grid = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = (item.ServiceInstance as IConfigurable)?.GetConfigData() };
                var roles = new TableLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, ColumnCount = 2 };
                var autoStart = new CheckBox { Text = "自动启动", Checked = item.AutoStart };
                roles.Controls.Add(autoStart);
                roles.SetColumnSpan(autoStart, 2);
                var combos = new System.Collections.Generic.Dictionary<string, ComboBox>();
                foreach (var role in item.ServiceInstance?.DependencyInterface ?? new RoleDependent[0])
                {
                    var combo = new ComboBox { Width = 220, DropDownStyle = ComboBoxStyle.DropDownList };
                    combo.Items.Add("");
                    combo.Items.AddRange(_manager.Container.Items.Where(d => d != item && d.ServiceInstance?.RoleInterfaces?.Contains(role.Type) == true)
                        .Select(d => (object)d.Name).ToArray());
                    item.Dependencies.TryGetValue(role.Id, out var bound);
                    combo.SelectedItem = bound ?? "";
                    roles.Controls.Add(new Label { Text = role.Name, AutoSize = true });
                    roles.Controls.Add(combo);
                    combos[role.Id] = combo;
                }
                var ok = new Button { Text = "保存", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
                form.Controls.AddRange(new Control[] { grid, roles, ok });
                if (form.ShowDialog(this) != DialogResult.OK) return;
                item.AutoStart = autoStart.Checked;
                foreach (var pair in combos) item.Dependencies[pair.Key] = pair.Value.SelectedItem as string;
                (item.ServiceInstance as IConfigurable)?.ApplyConfigData();
                _manager.Save(item);
            }
        }
    }
}
