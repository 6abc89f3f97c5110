// Stand-in for the keyboard lighting fixture (a device, absent): the serial peer of 003's
// KeyboardLightService, answering its GOODiX command frames on a stream.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;

namespace KeyboardLightFixture
{
    /// <summary>
    /// Keeps the light switched on per station (devId) and reads Current mA while a light is on,
    /// 0 while it is off. Commands: 1 prepare, 2 set light, 3 light-up test (white), 4 read current
    /// (then notify 1 with current="…"), 5 result (answered with ResultReply), 6 stop (light off).
    /// </summary>
    public sealed class LightFixture : IDisposable
    {
        private readonly Stream _stream;
        private readonly Thread _thread;
        private int _uid;

        public LightFixture(Stream stream)
        {
            _stream = stream;
            _thread = new Thread(Run) { IsBackground = true, Name = "LightFixture" };
            _thread.Start();
        }

        /// <summary>Station → light index that is on.</summary>
        public ConcurrentDictionary<int, int> Lights { get; } = new ConcurrentDictionary<int, int>();

        /// <summary>Every frame received, without its brackets.</summary>
        public ConcurrentQueue<string> Received { get; } = new ConcurrentQueue<string>();

        public float Current { get; set; } = 25.5f;

        public int ResultReply { get; set; }

        private void Run()
        {
            var frame = new StringBuilder();
            try
            {
                int value;
                while ((value = _stream.ReadByte()) >= 0)
                {
                    frame.Append((char)value);
                    var text = frame.ToString();
                    if (!text.EndsWith("]]")) continue;
                    frame.Clear();
                    var start = text.IndexOf("[[", StringComparison.Ordinal);
                    if (start >= 0) Handle(text.Substring(start + 2, text.Length - start - 4));
                }
            }
            catch (Exception)
            {
                // the stream was closed
            }
        }

        private void Handle(string xml)
        {
            Received.Enqueue(xml);
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            var root = doc.DocumentElement;
            if (root.Name != "cmd") return;
            var cmdId = int.Parse(root.GetAttribute("cmdId"));
            var devId = int.Parse(root.GetAttribute("devId"));
            var param = root["param"];
            var result = 0;
            switch (cmdId)
            {
                case 2: Lights[devId] = int.Parse(param.GetAttribute("light")); break;
                case 3: Lights[devId] = 0; break;
                case 5: result = ResultReply; break;
                case 6: Lights.TryRemove(devId, out _); break;
            }
            Write($"<cmdResp uid=\"{root.GetAttribute("uid")}\" result=\"{result}\"/>");
            if (cmdId == 4)
            {
                var current = Lights.ContainsKey(devId) ? Current : 0;
                Write($"<notify notifyId=\"1\" devId=\"{devId}\" uid=\"{Interlocked.Increment(ref _uid)}\" current=\"{current.ToString(CultureInfo.InvariantCulture)}\"/>");
            }
        }

        private void Write(string xml)
        {
            var bytes = Encoding.ASCII.GetBytes("[[" + xml + "]]");
            lock (_stream)
            {
                _stream.Write(bytes, 0, bytes.Length);
                _stream.Flush();
            }
        }

        public void Dispose()
        {
            _stream.Dispose();
        }
    }
}
