/*
 * Builds an IMxActUtlTypeClient, either a LocalMxClient started from the host executable at
 * HostPath or a RemoteMxClient for a given uri, and reports the outcome as a bool plus message
 * instead of throwing. When connectImmediately is true, both methods call Connect and pass on its
 * Success and Message. Otherwise they return true with "OK" and leave connecting to the caller.
 * HostPath is shared static state read on each local creation, so it must be set before
 * TryCreateInstance is called.
 */
using System;
using System.IO;

namespace SysaLix.MxComponent
{
    public static class ActUtlTypeFactory
    {
        /// <summary>宿主程序的位置</summary>
        public static string HostPath { get; set; } = "SysaLix.MxComponent.Host.exe";

        /// <summary>
        /// 尝试创建本地实例并连接到PLC
        /// </summary>
        /// <param name="connectImmediately">是否立即连接，如果为否则需要手动调用Connect</param>
        [Obsolete("使用 new LocalMxClient() 替代")]
        public static bool TryCreateInstance(out IMxActUtlTypeClient client, out string message, bool connectImmediately = true)
        {

            try
            {
                // A relative HostPath, such as the default bare file name, is resolved against the
                // current working directory. A missing file returns false before any client is
                // constructed.
                if (!File.Exists(HostPath))
                {
                    client = null;
                    message = $"File Not Found -> {HostPath}";
                    return false;
                }
                client = new LocalMxClient(HostPath);
                if (connectImmediately)
                {
                    var result = client.Connect();
                    message = result.Message;
                    return result.Success;
                }
                else
                {
                    message = "OK";
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from construction or Connect land here; client is reset to null and
                // the full exception text becomes the message.
                message = ex.ToString();
                client = null;
                return false;
            }
        }

        /// <summary>
        /// 尝试连接到远程服务
        /// </summary>
        /// <param name="uri">远程网络地址</param>
        /// <param name="client">获取Client</param>
        /// <param name="message">获取消息文本</param>
        /// <param name="connectImmediately">是否立即连接，如果为否则需要手动调用Connect</param>
        [Obsolete("使用 new RemoteMxClient(uri) 替代")]
        public static bool TryConnectRemote(string uri, out IMxActUtlTypeClient client, out string message, bool connectImmediately = true)
        {
            try
            {
                client = new RemoteMxClient(uri);
                if (connectImmediately)
                {
                    var result = client.Connect();
                    message = result.Message;
                    return result.Success;
                }
                else
                {
                    message = "OK";
                    return true;
                }
            }
            catch (Exception ex)
            {

                message = ex.ToString();
                client = null;
                return false;
            }
        }
    }
}
