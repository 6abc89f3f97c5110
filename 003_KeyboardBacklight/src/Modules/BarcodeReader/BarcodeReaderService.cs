/*
 * Reads newline-terminated barcode text from a serial port and raises BarcodeReceived once per
 * line. DoWork applies the config, checks that the port exists, opens it and then loops until
 * cancelled. The serial DataReceived handler only signals an AutoResetEvent, so all reading
 * happens on the DoWork thread. Bytes are buffered in a MemoryStream and scanned against the
 * encoded delimiter. When a full delimiter is seen, the bytes before it are decoded and handed to
 * OnLineReceived. The port is closed and the buffer is released when DoWork ends, whether it is
 * cancelled or throws.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using SysaLix.Common;
using SysaLix.Service;
using System.Text.RegularExpressions;
using System.Threading;

namespace KeyboardBacklight.Modules.BarcodeReader
{
    [ServiceVersion("1.0.0.0")]
    public class BarcodeReaderService : ServiceComponentBase, IConfigurable, IControlPanel, IBarcodeReaderService
    {
        /// <summary>
        /// Set by the DataReceived handler and consumed by DoWork, which then drains the port
        /// itself.
        /// </summary>
        private readonly AutoResetEvent _autoResetEvent = new AutoResetEvent(false);

        private readonly SerialPort _serialPort = new SerialPort();

        /// <summary>
        /// Holds the bytes of the current line, including the delimiter. It exists only while
        /// DoWork runs.
        /// </summary>
        private MemoryStream _memoryStream;
        private string _line;

        public BarcodeReaderConfig ConfigData { get; }

        public ContainerItem ContainerItem { get; }

        public BarcodeReaderService(ContainerItem containerItem)
        {
            ContainerItem = containerItem;
            _serialPort.DataReceived += OnSerialPortDataReceived;
            ConfigData = new BarcodeReaderConfig();
            // Only IBarcodeReaderService is declared as a role interface.
            RoleInterfaces = new[] { typeof(IBarcodeReaderService) };
        }

        public override IActionResult DoWork(ServiceContext context, CancellationToken cancellationToken)
        {
            try
            {
                // Copies the port name and baud rate onto the port before it is opened, since
                // ApplyConfigData changes nothing once the port is open.
                var result = ApplyConfigData();
                if (!result.Success)
                {
                    return result;
                }

                var ports = SerialPort.GetPortNames();
                if (ports.All(d => _serialPort.PortName != d))
                {
                    return new ActionResult(-2, "本地未找到端口" + _serialPort.PortName);
                }
                _serialPort.Open();


                // MaxBufferSize is used only as the initial capacity. The stream can still grow
                // past it.
                _memoryStream = ConfigData.MaxBufferSize > 0 ? new MemoryStream(ConfigData.MaxBufferSize) : new MemoryStream();
                var encoding = Encoding.GetEncoding(ConfigData.Encoding);
                // The delimiter is matched as raw bytes in the configured encoding. With the
                // defaults, "\r\n" becomes the two bytes 13 and 10.
                var newLine = encoding.GetBytes(Regex.Unescape(ConfigData.NewLine));

                context.ReportStatus(ServiceState.Running);
                var matchedCount = 0;
                while (!cancellationToken.IsCancellationRequested)
                {
                    // The 100 ms timeout bounds how long a cancellation waits to be noticed when
                    // no data arrives.
                    if (!_autoResetEvent.WaitOne(100))
                    {
                        continue;
                    }

                    // Drains every byte available at the moment, because one signal can cover
                    // several bytes or lines.
                    while (_serialPort.BytesToRead > 0)
                    {
                        var value = _serialPort.ReadByte();

                        if (value >= 0)
                        {
                            _memoryStream.WriteByte((byte)value);
                            // Counts how many consecutive bytes so far equal the start of the
                            // delimiter. Any byte that breaks the sequence resets the count to
                            // zero.
                            matchedCount = value == newLine[matchedCount] ? matchedCount + 1 : 0;
                            if (matchedCount == newLine.Length)
                            {
                                matchedCount = 0;
                                // Position counts the delimiter bytes too, so they are subtracted.
                                // For "AB\r\n", Position is 4 and lineLength is 4 − 2 = 2.
                                var lineLength = (int)(_memoryStream.Position - newLine.Length);
                                if (lineLength < 1)
                                {
                                    // A bare delimiter rewinds the buffer and reports an empty
                                    // string.
                                    _memoryStream.Seek(0, SeekOrigin.Begin);
                                    OnLineReceived(string.Empty);
                                    continue;
                                }

                                var dataArray = new byte[lineLength];
                                _memoryStream.Seek(0, SeekOrigin.Begin);
                                _memoryStream.Read(dataArray, 0, lineLength);
                                // Rewinding lets the next line overwrite the buffer from the
                                // start. Older bytes past the new Position are never read, because
                                // only lineLength bytes are copied.
                                _memoryStream.Seek(0, SeekOrigin.Begin);
                                var line = encoding.GetString(dataArray);
                                OnLineReceived(line);
                            }
                        }
                    }
                }

                // Reached only when cancelled; an exception returns -1. Either way the port is closed.
                return ActionResult.OK;
            }
            catch (Exception ex)
            {
                return new ActionResult(-1, ex);
            }
            finally
            {
                _serialPort.Close();
                _memoryStream?.Dispose();
                _memoryStream = null;
            }
        }

        /// <summary>
        /// Returns this component whatever interface type is requested.
        /// </summary>
        public override IRoleInterface GetInterface(Type interfaceType)
        {
            return this;
        }

        public IConfigData GetConfigData()
        {
            return ConfigData;
        }

        public IActionResult ApplyConfigData()
        {
            // Only takes effect while the port is closed and a name is configured. A baud rate of
            // zero or less keeps the port's current rate.
            if (!_serialPort.IsOpen && !string.IsNullOrEmpty(ConfigData.PortName))
            {
                _serialPort.PortName = ConfigData.PortName;
                if (ConfigData.BaudRate > 0)
                {
                    _serialPort.BaudRate = ConfigData.BaudRate;
                }
            }

            return ActionResult.OK;
        }

        public event EventHandler<string> BarcodeReceived;

        public event EventHandler<string> PreviewUpdated;

        /// <summary>
        /// Opens the configuration form modally and blocks until it is closed.
        /// </summary>
        public IActionResult ShowControlPanel(ServiceContext context)
        {
            new FormConfig(this).ShowDialog();
            return ActionResult.OK;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                _memoryStream?.Dispose();
                _autoResetEvent.Dispose();
            }
        }

        private void OnSerialPortDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            _autoResetEvent.Set();
        }

        /// <summary>
        /// Keeps the last line in _line and raises BarcodeReceived on the DoWork thread, not the UI
        /// thread.
        /// </summary>
        protected virtual void OnLineReceived(string line)
        {
            _line = line;
            BarcodeReceived?.Invoke(this, line);
        }
    }
}
