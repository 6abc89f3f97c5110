/*
 * Builds the acknowledgement frame for a notification and writes it as ASCII. The frame echoes the
 * notification's notifyId, devId and uid between double square brackets.
 */
using System.IO;
using System.Text;

namespace KeyboardBacklight.Modules.Goodix
{
    public readonly struct NotifyReply
    {
        public NotifyReply(int notifyId, int devId, int uid)
        {
            NotifyId = notifyId;
            DevId = devId;
            Uid = uid;
        }
        
        public int NotifyId { get; }
        public int DevId { get; }
        public int Uid { get; }

        public void Send(Stream stream)
        {
            var bytes = Encoding.ASCII.GetBytes(GetRawData());
            
            stream.Write(bytes, 0, bytes.Length);
        }

        public string GetRawData()
        {
            // E.g. values 3, 1 and 42 give [[<notifyResp notifyId="3" devId="1" uid="42"/>]].
            return $"[[<notifyResp notifyId=\"{NotifyId}\" " +
                   $"devId=\"{DevId}\" " +
                   $"uid=\"{Uid}\"/>]]";
        }
    }
}
