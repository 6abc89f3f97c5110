/*
 * A dialog for taking and keeping one spectrometer reading. The constructor seeds exposure, black
 * level and wave data from the given SpectrumData, or 1000, 0 and none when it is null. Read asks
 * the SpectrumService for a reading and keeps it on success. GetData packs the current control
 * values with the last kept reading.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace KeyboardBacklight.Modules.Spectrum
{
    /// <summary>
    /// Panel of the spectrometer: takes a reading with the chosen exposure and black level.
    /// </summary>
    public class FormControlPanel : Form
    {
        private readonly SpectrumService _service;
        private readonly NumericUpDown _exposure = new NumericUpDown { Left = 100, Top = 12, Width = 120, Maximum = 60000, Minimum = 1 };
        private readonly NumericUpDown _blackLevel = new NumericUpDown { Left = 100, Top = 44, Width = 120, Maximum = 65535 };
        private readonly Label _info = new Label { Left = 12, Top = 80, Width = 360, Height = 40 };
        private WaveData[] _waveData;

        public FormControlPanel(SpectrumService service, SpectrumData spectrumData)
        {
            _service = service;
            Text = "光谱仪";
            ClientSize = new Size(380, 170);
            // Clamped because setting NumericUpDown.Value outside Minimum..Maximum throws; a
            // stored exposure of 0 shows as 1, and 70000 shows as 60000.
            _exposure.Value = Math.Max(1, Math.Min(60000, spectrumData?.Exposure ?? 1000));
            _blackLevel.Value = Math.Max(0, Math.Min(65535, spectrumData?.BlackLevel ?? 0));
            // Kept so that GetData still returns the earlier reading if Read is never pressed or
            // fails.
            _waveData = spectrumData?.WaveData;
            var read = new Button { Text = "采集", Left = 240, Top = 12 };
            read.Click += (_, __) => Read();
            var ok = new Button { Text = "确定", Left = 200, Top = 130, DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "取消", Left = 285, Top = 130, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[]
            {
                new Label { Text = "积分时间", Left = 12, Top = 15, AutoSize = true }, _exposure,
                new Label { Text = "暗电平", Left = 12, Top = 47, AutoSize = true }, _blackLevel,
                read, _info, ok, cancel
            });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public void Read()
        {
            var result = _service.GetValue((int)_exposure.Value, (int)_blackLevel.Value);
            if (!result.Success)
            {
                _info.Text = result.Message;
                // On failure the previous _waveData stays in place, and only the message is shown.
                return;
            }
            _waveData = result.Data;
            // OrderByDescending is stable, so of equal peaks the first in array order wins; an
            // empty array gives the default WaveData and shows 0 @ 0.0 nm.
            var peak = _waveData.OrderByDescending(d => d.Intensity).FirstOrDefault();
            _info.Text = $"{_waveData.Length} 点，峰值 {peak.Intensity} @ {peak.WaveLen:f1} nm";
        }

        /// <summary>
        /// Exposure and black level are read from the controls at call time, not the values used by
        /// the last Read.
        /// </summary>
        public SpectrumData GetData()
        {
            return new SpectrumData
            {
                Exposure = (int)_exposure.Value,
                BlackLevel = (int)_blackLevel.Value,
                WaveData = _waveData
            };
        }
    }
}
