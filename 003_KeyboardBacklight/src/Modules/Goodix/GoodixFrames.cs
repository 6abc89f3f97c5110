using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;

namespace KeyboardBacklight.Modules.Goodix
{
    /// <summary>
    /// Body of a command: the XML placed inside the command element.
    /// </summary>
    public interface ICommandData
    {
        string ToXml();
    }

    /// <summary>
    /// One command frame, e.g. [[&lt;cmd cmdId="2" devId="0" uid="5"&gt;…&lt;/cmd&gt;]]; uid carries the pack id
    /// that the reply's cmdResp echoes.
    /// </summary>
    public class Command
    {
        public Command(int packId, int cmdId, int devId, ICommandData data)
        {
            PackId = packId;
            CmdId = cmdId;
            DevId = devId;
            Data = data;
        }

        public int PackId { get; }
        public int CmdId { get; }
        public int DevId { get; }
        public ICommandData Data { get; }

        public string GetRawData()
        {
            return $"[[<cmd cmdId=\"{CmdId}\" devId=\"{DevId}\" uid=\"{PackId}\">{Data?.ToXml()}</cmd>]]";
        }

        public void Send(Stream stream)
        {
            var bytes = Encoding.ASCII.GetBytes(GetRawData());
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }
    }

    /// <summary>
    /// A received cmdResp; Result is its result attribute (-1 when missing). It expires timeout ms
    /// after it arrived.
    /// </summary>
    public class CmdResponse
    {
        private readonly DateTime _expires;

        public CmdResponse(int packId, string xml, int timeout)
        {
            PackId = packId;
            Xml = xml;
            _expires = DateTime.Now.AddMilliseconds(timeout);
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            Result = int.TryParse(doc.DocumentElement?.Attributes["result"]?.Value, out var result) ? result : -1;
        }

        public int PackId { get; }
        public string Xml { get; }
        public int Result { get; }

        public bool IsTimeOut() => DateTime.Now > _expires;
    }

    public class NotifyResponse
    {
        private readonly DateTime _expires;

        public NotifyResponse(int notifyId, int devId, int timeout, int uid, string xml)
        {
            NotifyId = notifyId;
            DevId = devId;
            Uid = uid;
            Xml = xml;
            _expires = DateTime.Now.AddMilliseconds(timeout);
        }

        public int NotifyId { get; }
        public int DevId { get; }
        public int Uid { get; }
        public string Xml { get; }

        public bool IsTimeOut() => DateTime.Now > _expires;
    }

    /// <summary>
    /// Waits for the response to one pack id; the first matching response is kept.
    /// </summary>
    public sealed class WaitPackHandle : IDisposable
    {
        private readonly ManualResetEventSlim _event = new ManualResetEventSlim(false);

        public WaitPackHandle(int packId)
        {
            PackId = packId;
        }

        public int PackId { get; }
        public CmdResponse CmdResponse { get; private set; }

        public bool Set(CmdResponse response)
        {
            lock (_event)
            {
                if (response.PackId != PackId || CmdResponse != null) return false;
                CmdResponse = response;
            }
            _event.Set();
            return true;
        }

        public bool Wait(int timeout) => _event.Wait(timeout);

        public void Dispose() => _event.Dispose();
    }

    /// <summary>
    /// Waits for a notification matching a notify id and device id, or a filter on both.
    /// </summary>
    public sealed class WaitNotifyHandle : IDisposable
    {
        private readonly ManualResetEventSlim _event = new ManualResetEventSlim(false);
        private readonly Func<int, int, bool> _match;

        public WaitNotifyHandle(int notifyId, int devId) : this((n, d) => n == notifyId && d == devId)
        {
        }

        public WaitNotifyHandle(Func<int, int, bool> match)
        {
            _match = match;
        }

        public NotifyResponse Response { get; private set; }

        public bool Set(NotifyResponse response)
        {
            lock (_event)
            {
                if (Response != null || !_match(response.NotifyId, response.DevId)) return false;
                Response = response;
            }
            _event.Set();
            return true;
        }

        public bool Wait(int timeout) => _event.Wait(timeout);

        public void Dispose() => _event.Dispose();
    }
}
