/*
 * A settings window for the serial scanner: a property grid edits the service's ConfigData, and
 * Apply asks the service to apply it. The form subscribes to BarcodeReceived when it is built and
 * unsubscribes when it closes, so codes are listed only while it is open. Codes raised on another
 * thread are marshalled to the UI thread before being added.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace KeyboardBacklight.Modules.BarcodeReader
{
    /// <summary>
    /// Panel of the serial scanner: its settings and the codes received while it is open.
    /// </summary>
    public class FormConfig : Form
    {
        private readonly BarcodeReaderService _service;
        private readonly ListBox _received = new ListBox { Dock = DockStyle.Bottom, Height = 120 };

        public FormConfig(BarcodeReaderService service)
        {
            _service = service;
            Text = "串口扫码器";
            Size = new Size(400, 460);
            var grid = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = service.ConfigData };
            var apply = new Button { Text = "应用", Dock = DockStyle.Bottom };
            apply.Click += (_, __) => _service.ApplyConfigData();
            Controls.Add(grid);
            Controls.Add(apply);
            Controls.Add(_received);
            _service.BarcodeReceived += OnBarcodeReceived;
        }

        public ListBox Received => _received;

        private void OnBarcodeReceived(object sender, string barcode)
        {
            // Ignores codes that arrive after the form has been disposed.
            if (IsDisposed) return;
            // BeginInvoke adds the code on the UI thread without blocking the thread that raised
            // the event.
            if (InvokeRequired) BeginInvoke(new Action(() => _received.Items.Add(barcode)));
            else _received.Items.Add(barcode);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Unsubscribes so that the service no longer calls into, or keeps a reference to, the
            // closed form.
            _service.BarcodeReceived -= OnBarcodeReceived;
            base.OnFormClosed(e);
        }
    }
}
