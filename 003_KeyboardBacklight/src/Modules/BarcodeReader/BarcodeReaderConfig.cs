/*
 * Serial-port settings for the barcode reader, with display names for a property editor; Encoding
 * and MaxBufferSize are hidden from it.
 */
using System.ComponentModel;
using SysaLix.Service;

namespace KeyboardBacklight.Modules.BarcodeReader
{
    public class BarcodeReaderConfig : ConfigDataBase
    {
        [DisplayName("端口名称")]
        public string PortName { get; set; } = "COM1";

        [DisplayName("比特率")]
        public int BaudRate { get; set; } = 9600;

        [DisplayName("文本编码")]
        [Browsable(false)]
        public string Encoding { get; set; } = "US-ASCII";

        /// <summary>
        /// Stored in escaped form; the service runs it through Regex.Unescape, so the default
        /// becomes the CR and LF bytes.
        /// </summary>
        [DisplayName("换行符")]
        public string NewLine { get; set; } = @"\r\n";

        [DisplayName("缓冲区限制(bytes)")]
        [Browsable(false)]
        public int MaxBufferSize { get; set; } = 65536; // 缓冲区限制 
    }
}
