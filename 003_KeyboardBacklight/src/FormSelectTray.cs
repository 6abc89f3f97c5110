/*
 * Dialog with one button per tray. A click records the zero-based tray index and closes the dialog
 * with OK, so the button 转盘1 gives 0.
 */
using System.Drawing;
using System.Windows.Forms;

namespace KeyboardBacklight
{
    /// <summary>
    /// Picks the tray for a single run; TrayIndex stays -1 when closed without a choice.
    /// </summary>
    class FormSelectTray : Form
    {
        public FormSelectTray()
        {
            Text = "选择转盘";
            ClientSize = new Size(260, 60);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            for (int i = 0; i < 2; i++)
            {
                // The copy gives each closure its own index. The for variable is shared, so
                // without the copy every button would see 2 after the loop.
                var index = i;
                var button = new Button { Text = $"转盘{i + 1}", Left = 15 + i * 120, Top = 15, Width = 110 };
                button.Click += (_, __) => Select(index);
                Controls.Add(button);
            }
        }

        public int TrayIndex { get; private set; } = -1;

        public void Select(int trayIndex)
        {
            TrayIndex = trayIndex;
            DialogResult = DialogResult.OK;
        }
    }
}
