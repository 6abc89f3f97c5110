/*
 * Launches a helper executable as a child process, passes it this process's id and connection
 * options on the command line, and then waits on its redirected standard output for a handshake.
 * Both Start overloads build an argument string and hand it to InitSubProcess. On failure,
 * InitSubProcess records the reason in SubProcessError, and the caller gets null or false. After a
 * successful start, the child's exit is forwarded through ProcessExited, and Dispose kills the
 * child if it is still running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace SysaLix.MxComponent.Internal
{
    internal sealed class MxComponentHost : IDisposable
    {
        private readonly string _hostPath;

        public string SubProcessError { get; private set; }

        public Process SubProcessInstance { get; private set; }

        public bool NoCheck { get; set; }

        public MxComponentHost(string hostPath)
        {
            // A relative path is taken from the application folder.
            _hostPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, hostPath);
        }

        public string Start(Protocol protocol, bool allowLan = false, int port = 0)
        {
            var args = new StringBuilder();
            args.Append(string.Format(" -pid {0}", System.Diagnostics.Process.GetCurrentProcess().Id));
            // The enum is formatted by member name, so Protocol.Tcp adds " -p Tcp".
            args.Append(string.Format(" -p {0}", protocol));

            // A port of zero or below leaves the -port option out entirely.
            if (port > 0)
                args.Append(string.Format(" -port {0}", port));

            if (allowLan)
                args.Append(" -all");

            if (NoCheck)
                args.Append(" -nocheck");

            string uri;
            // Returns the line the child printed after its handshake, or null when the launch or
            // handshake failed.
            return InitSubProcess(_hostPath, args.ToString(), out uri) ? uri : null;
        }

        public bool Start(string uri)
        {
            string _;
            return InitSubProcess(_hostPath, string.Format("-pid {0} -uri {1}", System.Diagnostics.Process.GetCurrentProcess().Id, uri), out _);
        }

        private bool InitSubProcess(string hostPath, string args, out string uri)
        {
            uri = null;

            if (!File.Exists(hostPath))
            {
                SubProcessError = "HostPath Invalidated";

                return false;
            }

            // Unhooks the previous child's handler, so that a restart does not leave the old
            // process raising ProcessExited.
            if (SubProcessInstance != null)
                SubProcessInstance.Exited -= SubProcessOnExited;

            try
            {
                SubProcessInstance = Process.Start(
                    new ProcessStartInfo(hostPath, args)
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true
                    }
                );
            }
            catch (Exception ex)
            {
                SubProcessError = string.Format("Can Not Start SubProcess：\r\n{0}", ex);

                return false;
            }

            var subProcessInstance = SubProcessInstance;
            if (subProcessInstance == null)
            {
                SubProcessError = "Can Not Start SubProcess";

                return false;
            }

            // ReadLine blocks until the child writes a line or closes its output. A null line, or
            // one without "Ready", counts as failure, and the first line from standard error
            // becomes the error text.
            var subProcessMessage = subProcessInstance.StandardOutput.ReadLine();
            if (subProcessMessage == null || !subProcessMessage.Contains("Ready"))
            {
                SubProcessError = subProcessInstance.StandardError.ReadLine();

                return false;
            }

            // The line right after the handshake is taken as the address to return.
            uri = subProcessInstance.StandardOutput.ReadLine();

            subProcessInstance.Exited += SubProcessOnExited;
            // Exited is only raised once EnableRaisingEvents is set, so the handler is attached
            // first.
            subProcessInstance.EnableRaisingEvents = true;

            return true;
        }

        private void OnProcessExited()
        {
            ProcessExited?.Invoke(this, EventArgs.Empty);
        }

        private void SubProcessOnExited(object sender, EventArgs e)
        {
            OnProcessExited();
        }

        public void Dispose()
        {
            if (SubProcessInstance == null)
                return;

            // Kill is only called while the child is still running, so an already finished child
            // is just disposed.
            if (!SubProcessInstance.HasExited)
                SubProcessInstance.Kill();

            SubProcessInstance.Dispose();
        }

        public event EventHandler ProcessExited;
    }
}
