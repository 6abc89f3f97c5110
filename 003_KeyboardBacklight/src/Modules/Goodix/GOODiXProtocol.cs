/*
 * Exchanges framed XML messages with a device over one stream, where each frame is ASCII text
 * wrapped in double square brackets. Start launches three background loops that share one
 * cancellation source: one writes commands from a bag, one reads frames and sorts them into
 * command responses or notifications, and one hands buffered items to registered waiters. Callers
 * of SendCommand write directly to the stream and block in WaitResponse until the matcher signals
 * the handle for their pack id, or the timeout passes. Stop cancels the loops and waits for all
 * three to end, after which Start can run again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using SysaLix.Cocoa;
using SysaLix.Cocoa.Utility;

namespace KeyboardBacklight.Modules.Goodix
{
    public class GOODiXProtocol : IDisposable
    {
        /// <summary>
        /// Default wait limit of 10000, passed to the handle Wait calls; each decoded response and
        /// notification is also given it, and the consumer loop drops an item once its IsTimeOut
        /// reports true.
        /// </summary>
        public int Timeout { get; set; } = 10000;
        
        private readonly Stream _stream;
        
        private CancellationTokenSource _cts;
        private int _packId;
        
        private readonly Encoding _encoding = Encoding.ASCII;
        /// <summary>
        /// Commands for the transmit loop. ConcurrentBag keeps no order, so queued commands may go
        /// out in any order.
        /// </summary>
        private readonly ConcurrentBag<Command> _commandQueue 
                   = new ConcurrentBag<Command>();
        /// <summary>
        /// Decoded responses are held here until a waiter with the same pack id accepts them or
        /// they expire; every access locks the list itself.
        /// </summary>
        private readonly List<CmdResponse> _responseQueue 
               = new List<CmdResponse>();
        private readonly List<NotifyResponse> _notifyQueue
               = new List<NotifyResponse>();
        /// <summary>
        /// Waiters keyed by pack id. Because WaitResponse registers with TryAdd, only one waiter
        /// can hold a given id at a time.
        /// </summary>
        private readonly ConcurrentDictionary<int, WaitPackHandle> _waitRespHandles 
                   = new ConcurrentDictionary<int, WaitPackHandle>();
        /// <summary>
        /// Notification waiters, guarded by locking the list itself; the consumer loop offers each
        /// buffered notification to every entry.
        /// </summary>
        private readonly List<WaitNotifyHandle> _waitNotifyHandles 
               = new List<WaitNotifyHandle>();

        private readonly object _lockObj = new object();

        private Task _txTask = Task.CompletedTask;
        private Task _rxTask = Task.CompletedTask;
        private Task _consumeTask = Task.CompletedTask;
        
        public GOODiXProtocol(Stream stream)
        {
            _stream = stream;
        }

        public void Start()
        {
            // Returns when the loops are already running, so a second call does not start another
            // set of loops on the same stream.
            if (_cts != null) return;
            
            _cts = new CancellationTokenSource();
            
            // transmit
            _txTask = Task.Run(() =>
            {
                var cancelToken = _cts.Token;
                while (!cancelToken.IsCancellationRequested)
                {
                    try
                    {
                        if (_commandQueue.TryTake(out var cmd))
                        {
                            cmd.Send(_stream);
                        }
                        else
                        {
                            // Poll interval when the bag is empty.
                            Thread.Sleep(100);
                        }
                    }
                    catch (Exception)
                    {
                        // A failed Send is swallowed and the command is not re-queued; the pause
                        // stops a failing stream from spinning the loop.
                        Thread.Sleep(500);
                    }
                }
            });
            
            _rxTask = Task.Run(() =>
            {
                var cancelToken = _cts.Token;
                
                // A whole frame must fit in 65535 bytes.
                var buffer = new byte[65535];
                var endBytes = _encoding.GetBytes("]]");
                while (!cancelToken.IsCancellationRequested)
                {
                    // Malformed XML makes LoadXml throw, so that frame is lost and the loop pauses
                    // 500 ms before reading again.
                    try
                    {
                        var bytesRead = _stream.ReadToMark(buffer, 0, buffer.Length, endBytes);
                        
                        var responseString = _encoding.GetString(buffer, 0, bytesRead);
                        // Four characters are just the delimiters, so a frame this short has no
                        // body.
                        if (responseString.Length <= 4) continue;
                        // This exact frame holds no XML and is skipped.
                        if (responseString == "[[GOODIX-GTM]]") continue;

                        // [[<cmdResp uid="x"/>]]
                        var xml = responseString.Substring(2, responseString.Length - 4);
                        // The xml string is the frame with two characters cut from each end, e.g.
                        // [[<cmdResp uid="7"/>]] becomes <cmdResp uid="7"/>. A cmdResp root is
                        // buffered for the matcher, raised as an event, and then the frame is
                        // finished.
                        if (DecodeResponse(xml, out var cmdResponse))
                        {
                            lock (_responseQueue)
                            {
                                _responseQueue.Add(cmdResponse);
                            }

                            // Raised on the receive loop's thread, so the next frame is not read
                            // until every handler returns.
                            OnResponse(cmdResponse);
                            continue;
                        }

                        // [[<notify notifyId="0" devId="0" uid="0"/>]]
                        if (DecodeNotify(xml, out var notifyResponse))
                        {
                            // Reached for roots other than notifyResp that carry integer notifyId
                            // and devId; they are buffered and raised in the same way as
                            // responses.
                            lock (_notifyQueue)
                            {
                                _notifyQueue.Add(notifyResponse);
                            }
                            
                            OnNotifyResponse(notifyResponse);
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                        Thread.Sleep(500);
                    }
                }
            });
            
            _consumeTask = Task.Run(() =>
            {
                var cancelToken = _cts.Token;
                while (!cancelToken.IsCancellationRequested)
                {
                    try
                    {
                        // Checks for work without taking the locks and sleeps 100 ms when both
                        // buffers are empty.
                        if (_responseQueue.Count < 1 && _notifyQueue.Count < 1)
                        {
                            Thread.Sleep(100);
                            continue;
                        }

                        lock (_responseQueue)
                        {
                            // Iterates a snapshot so entries can be removed from the live list
                            // inside the loop.
                            foreach (var cmdResponse in _responseQueue.ToArray())
                            {
                                // Expired responses are dropped whether or not anyone waited for
                                // them.
                                if (cmdResponse.IsTimeOut())
                                {
                                    _responseQueue.Remove(cmdResponse);
                                    continue;
                                }

                                // A response with no registered waiter stays buffered until it
                                // expires. A WaitResponse that registers after the reply arrived
                                // can still receive it.
                                if (_waitRespHandles.TryGetValue(cmdResponse.PackId, 
                                    out var hWait))
                                {
                                    // The entry is removed only if the handle accepts it through
                                    // Set.
                                    if (hWait.Set(cmdResponse))
                                    {
                                        _responseQueue.Remove(cmdResponse);
                                    }
                                }
                            }
                        }

                        lock (_notifyQueue)
                        {
                            foreach (var notifyResponse in _notifyQueue.ToArray())
                            {
                                if (notifyResponse.IsTimeOut())
                                {
                                    _notifyQueue.Remove(notifyResponse);
                                    continue;
                                }

                                lock (_waitNotifyHandles)
                                {
                                    // Every waiter is offered the notification. Any handle that
                                    // accepts it removes it from the buffer, and the remaining
                                    // handles in the list are still offered it.
                                    foreach (var handle in _waitNotifyHandles)
                                    {
                                        if (handle.Set(notifyResponse))
                                        {
                                            _notifyQueue.Remove(notifyResponse);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        Thread.Sleep(500);
                    }
                }
            });
        }

        public void Stop()
        {
            if (_cts == null) return;

            _cts.Cancel();
            // Each loop checks the token only at the top of an iteration, so this waits until each
            // one finishes its current step.
            Task.WaitAll(_txTask, _rxTask, _consumeTask);
            _cts.Dispose();
            // Cleared so that a later Start creates a fresh source and new loops.
            _cts = null;
        }

        /// <summary>
        /// Writes the command on the caller's thread, bypassing the transmit bag, and then blocks
        /// for the reply with the same pack id. It returns false with code -1 on timeout, or when
        /// another waiter holds that id; otherwise code is the reply's Result.
        /// </summary>
        public bool SendCommand<T>(int cmdId, int devId, T command, out int code) where T : ICommandData
        {
            code = -1;
            
            var cmd = new Command(GetPackId(), cmdId, devId, command);
            cmd.Send(_stream);

            if (!WaitResponse(cmd.PackId, out var response, Timeout))
            {
                return false;
            }

            code = response.Result;
            return true;
        }
        
        /// <summary>
        /// Same flow as the generic overload, but the command has no data (null).
        /// </summary>
        public bool SendCommand(int cmdId, int devId, out int code)
        {
            code = -1;
            
            var cmd = new Command(GetPackId(), cmdId, devId, null);
            cmd.Send(_stream);

            if (!WaitResponse(cmd.PackId, out var response, Timeout))
            {
                return false;
            }

            code = response.Result;
            return true;
        }

        /// <summary>
        /// Writes the acknowledgement frame immediately and returns its text in rawData. It always
        /// returns true, because any write failure comes out as an exception.
        /// </summary>
        public bool ReplyNotify(int notifyId, int devId, int uid, out string rawData)
        {
            var reply = new NotifyReply(notifyId, devId, uid);
            reply.Send(_stream);
            rawData = reply.GetRawData();

            return true;
        }

        // <cmdResp uid="x"/>
        /// <summary>
        /// 等待指定响应包
        /// </summary>
        /// <param name="packId">数据包ID</param>
        /// <param name="cmdResponse">响应包</param>
        /// <param name="timeout">超时时间</param>
        /// <returns></returns>
        public bool WaitResponse(int packId, out CmdResponse cmdResponse, int timeout)
        {
            // If another waiter already holds packId, TryAdd fails and the method returns false at
            // once without waiting.
            using (var wait = new WaitPackHandle(packId))
            {
                if (_waitRespHandles.TryAdd(packId, wait))
                {
                    try
                    {
                        if (wait.Wait(timeout))
                        {
                            cmdResponse = wait.CmdResponse;
                            return true;
                        }
                    }
                    finally
                    {
                        // Unregistering in finally means a timeout or exception leaves no stale
                        // handle for the consumer loop to fill.
                        _waitRespHandles.TryRemove(packId, out _);
                    }
                }

                cmdResponse = null;
                return false;
            }
        }

        public bool WaitNotify(int notifyId, int devId, 
                               out NotifyResponse response, int timeout)
        {
            // Registered only for the duration of this wait; the finally block removes it whatever
            // the outcome.
            using (var wait = new WaitNotifyHandle(notifyId, devId))
            {
                lock (_waitNotifyHandles)
                {
                    _waitNotifyHandles.Add(wait);
                }

                try
                {
                    if (wait.Wait(timeout))
                    {
                        response = wait.Response;
                        return true;
                    }
                    else
                    {
                        response = null;
                        return false;
                    }
                }
                finally
                {
                    lock (_waitNotifyHandles)
                    {
                        _waitNotifyHandles.Remove(wait);
                    }
                }
            }
        }
        
        /// <summary>
        /// Matches notifications through the caller's predicate and always waits the default
        /// Timeout.
        /// </summary>
        public bool WaitNotify(Func<int, int, bool> func, out NotifyResponse response)
        {
            var wait = new WaitNotifyHandle(func);
            lock (_waitNotifyHandles)
            {
                _waitNotifyHandles.Add(wait);
            }

            try
            {
                if (wait.Wait(Timeout))
                {
                    response = wait.Response;
                    return true;    
                }
                else
                {
                    response = null;
                    return false;
                }
            }
            finally
            {
                lock (_waitNotifyHandles)
                {
                    _waitNotifyHandles.Remove(wait);
                }
            }
        }
        
        /// <summary>
        /// Returns the current counter and then increments it, so ids run 0, 1, 2 and so on. When
        /// the counter reaches int.MaxValue it is reset to 0 first, so MaxValue is never issued and
        /// the increment cannot overflow.
        /// </summary>
        private int GetPackId()
        {
            lock (_lockObj)
            {
                if (_packId == int.MaxValue)
                {
                    _packId = 0;
                }

                return _packId++;
            }
        }

        /// <summary>
        /// Accepts only a cmdResp root and takes its uid as the pack id, e.g. uid="12" gives 12. A
        /// missing or non-numeric uid gives -1, which GetPackId never issues, so such a response
        /// sits until it expires.
        /// </summary>
        private bool DecodeResponse(string xml, out CmdResponse pack)
        {
            pack = null;
            
            var doc = new XmlDocument();
            // Throws on malformed XML; the receive loop catches the exception.
            doc.LoadXml(xml);

            if (!"cmdResp".Equals(doc.DocumentElement?.Name)) return false;

            var uid = doc.DocumentElement?.Attributes["uid"]?.Value;
            if (int.TryParse(uid, out var packid))
            {
                pack = new CmdResponse(packid, xml, Timeout);    
            }
            else
            {
                pack = new CmdResponse(-1, xml, Timeout);
            }
            
            return true;
        }
        
        /// <summary>
        /// Rejects a notifyResp root and requires integer notifyId and devId, otherwise it returns
        /// false.
        /// </summary>
        private bool DecodeNotify(string xml, out NotifyResponse notifyResponse)
        {
            notifyResponse = null;
            
            var doc = new XmlDocument();
            doc.LoadXml(xml);

            if ("notifyResp".Equals(doc.DocumentElement?.Name)) return false;

            var notifyId = doc.DocumentElement?.Attributes["notifyId"]?.Value;
            var devId = doc.DocumentElement?.Attributes["devId"]?.Value;
            // A missing or non-numeric uid leaves uid at 0, because TryParse sets 0 on failure.
            int.TryParse(doc.DocumentElement?.Attributes["uid"]?.Value, out var uid);

            if (!int.TryParse(notifyId, out var nId))
            {
                return false;
            }
            if (!int.TryParse(devId, out var dId))
            {
                return false;
            }
            
            notifyResponse = new NotifyResponse(nId, dId, Timeout, uid, xml);
            return true;
        }

        /// <summary>
        /// Cancels the loops without waiting for them. A task is disposed only if it has completed,
        /// because Task.Dispose throws on a task that is still running.
        /// </summary>
        public void Dispose()
        {
            _cts?.Cancel();
            _stream?.Dispose();
            _cts?.Dispose();
            if (_txTask?.IsCompleted == true) _txTask.Dispose();
            if (_rxTask?.IsCompleted == true) _rxTask.Dispose();
            if (_consumeTask?.IsCompleted == true) _consumeTask.Dispose();
        }

        public event EventHandler<CmdResponse> CmdResponse;
        
        public event EventHandler<NotifyResponse> NotifyResponse;

        protected virtual void OnResponse(CmdResponse e)
        {
            CmdResponse?.Invoke(this, e);
        }

        protected virtual void OnNotifyResponse(NotifyResponse e)
        {
            NotifyResponse?.Invoke(this, e);
        }
    }
}
