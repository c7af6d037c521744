/*
 * Runs a client for one HiSLIP instrument session over two TCP sockets. The synchronous channel
 * carries data, trigger and sync-clear messages. The asynchronous channel carries status queries,
 * service requests and the async clear. Connect performs the handshake with blocking reads, then
 * gives each socket its own chain of BeginReceive callbacks that decode headers and route each
 * message: reply data to a reassembly buffer handed to WriteAndRead through a monitor on
 * readingLock, status responses and clear acks to blocking queues, and service requests to the
 * event dispatcher. Outgoing data and trigger messages carry IDs kept in currentMessageInfo, and
 * incoming data is accepted only when its ID equals the last one sent.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Keysight.HiSlip.Client.Utils;
using System.Threading;
using System;
using Keysight.HiSlip.Client.Logging;
using Keysight.HiSlip.Client.Messages;
using System.Diagnostics;
using System.Text;
using Keysight.HiSlip.Client.Exceptions;

namespace Keysight.HiSlip.Client
{
    public class HiSlipConnection : IDisposable
    {
        /// <summary>
        /// Every header read is exactly this many bytes; both OnHeaderReceived and ReceiveMessage
        /// collect a full header before decoding it.
        /// </summary>
        private const int HISLIP_HEADER_SIZE = 16;
        /// <summary>
        /// Offered to the server as the client's maximum during Connect, and also used as the cap
        /// on each single Receive buffer in ReceiveData.
        /// </summary>
        private const ulong DEFAULT_CLIENT_MAX_MESSAGE_SIZE = 2048;
        /// <summary>
        /// Starting value for message IDs after RestartMessageIds; each data or trigger send then
        /// advances the ID by 2.
        /// </summary>
        private const uint INVALID_MESSAGE_ID = 0xFFFFFF00;
        /// <summary>
        /// Status byte sent with EventServiceRequest when a complete reply arrives and no
        /// WriteAndRead call is waiting for it.
        /// </summary>
        private const int STB_MESSAGE_AVAILABLE = 0x10;
        /// <summary>
        /// Largest payload per data message, as reported by the server in Connect; Write splits
        /// buffers at this size. It stays 0 until Connect has stored it.
        /// </summary>
        private ulong ServerMaxMessageSize;
        private bool disposed = false;

        /// <summary>
        /// Cancelled by Disconnect and DisposeSockets so that a ConnectSocket loop still running
        /// stops; it also cancels itself once the connect timeout passes.
        /// </summary>
        private volatile CancellationTokenSource connectingToken = null;

        private Socket syncPeer = null;
        private Socket asyncPeer = null;
        /// <summary>
        /// True while a WriteAndRead call owns the next reply; ProcessDataMsg raises an event for a
        /// finished reply only when it is false.
        /// </summary>
        private volatile bool clientReading = false;
        /// <summary>
        /// Last complete reply, set by ProcessDataMsg under readingLock and taken and reset to null
        /// by WriteAndRead; a newer reply replaces one that was never read.
        /// </summary>
        private byte[] outputData = null;

        /// <summary>
        /// Guards outputData and clientReading, and is the monitor WriteAndRead waits on and
        /// ProcessDataMsg pulses.
        /// </summary>
        private readonly object readingLock = new object();
        /// <summary>
        /// Guards the IDs in currentMessageInfo, so sends and reply matching see consistent values.
        /// </summary>
        private readonly object msgInfoLock = new object();
        private readonly SyncMessageInfo currentMessageInfo = new SyncMessageInfo();
        /// <summary>
        /// Collects DataMessage payloads until a DataEndMessage completes the reply; filled from
        /// the sync channel's receive callback.
        /// </summary>
        private readonly List<byte> partialDataBuffer = new List<byte>();
        /// <summary>
        /// Filled by the async receive loop with status responses and drained by ReadSTB.
        /// </summary>
        private readonly BlockingCollection<AsyncStatusResponse> stbQueue = new BlockingCollection<AsyncStatusResponse>();
        /// <summary>
        /// Holds both device-clear acknowledges; DeviceClear takes one after each clear message it
        /// sends.
        /// </summary>
        private readonly BlockingCollection<HiSlipMessage> clearAckQueue = new BlockingCollection<HiSlipMessage>();
        private HiSlipEventDispatcher dispatcher = new HiSlipEventDispatcher();

        /// <summary>
        /// Only stores the target; no socket is opened until Connect.
        /// </summary>
        public HiSlipConnection(string hostName, int port, string device)
        {
            syncPeer = null;
            asyncPeer = null;
            this.Address = hostName;
            this.Device = device;
            this.Port = port;
        }

        public bool Connected { get; private set; }

        public string Address { get; }

        public int Port { get; }

        public string Device { get; }

        /// <summary>
        /// After disposal this throws ObjectDisposedException, which OnHeaderReceived catches and
        /// returns on, so receive loops stop at their next event.
        /// </summary>
        private HiSlipEventDispatcher Dispatcher
        {
            get
            {
                if (this.disposed) throw new ObjectDisposedException("HiSlipConnection");
                return dispatcher;
            }
        }

        /// <summary>
        /// Subscribers receive EventServiceRequest with a status byte, and EventDisconnected when a
        /// receive loop drops the connection; after Dispose the dispatcher is null and adding or
        /// removing does nothing.
        /// </summary>
        public event HiSlipEventDelegate AsyncMessageEvent
        {
            add
            {
                if (dispatcher != null)
                {
                    dispatcher.EventHandlers += value;
                }
            }

            remove
            {
                if (dispatcher != null)
                {
                    dispatcher.EventHandlers -= value;
                }
            }
        }


        public void Connect(int keepAliveInterval, int keepAliveTimeout, int connectTimeout)
        {
            Socket tmpSyncPeer = null, tmpAsyncPeer = null;
            try
            {
                HislipEventSource.Log.Connect(Address, Device);

                // This token cancels itself after connectTimeout; ConnectSocket uses elapsed time
                // to tell that case from a cancel by Disconnect.
                connectingToken = new CancellationTokenSource(connectTimeout);
                // The sync channel gets TCP keepalive from the given values; the async channel
                // below passes zeros and gets none.
                tmpSyncPeer = ConnectSocket(keepAliveInterval, keepAliveTimeout, connectTimeout, connectingToken.Token);

                // Sync channel
                tmpSyncPeer.Send(new SyncInitializeMessage(Device).Serialize());

                // ReceiveMessage blocks under the 4000 ms receive timeout that ConnectSocket set,
                // so a silent server ends in an exception handled by the general catch below.
                var syncResponse = ReceiveMessage(tmpSyncPeer) as SyncInitializeResponseMessage;
                if (syncResponse == null)
                {
                    HislipEventSource.Log.ProtocolError(Address, Device, "SyncInitializeResponseMessage not received");
                    throw new HiSlipException(HiSlipDriverError.Connecting);
                }

                // Only sessions where the server reports overlap mode as false are accepted.
                if (syncResponse.OverlapMode)
                {
                    HislipEventSource.Log.ProtocolError(Address, Device, "Overlapped mode is not supported");
                    throw new HiSlipException(HiSlipDriverError.OverlappedNotSupported);
                }

                // Async channel - msg size request
                connectingToken = new CancellationTokenSource(connectTimeout);
                // A fresh token gives the async channel its own full connectTimeout.
                tmpAsyncPeer = ConnectSocket(0, 0, connectTimeout, connectingToken.Token);
                // The session ID from the sync response binds this second socket to the same
                // session.
                tmpAsyncPeer.Send(new AsyncInitializeMessage(syncResponse.SessionID).Serialize());
                var asyncResponse = ReceiveMessage(tmpAsyncPeer);
                if (asyncResponse.GetType() != typeof(AsyncInitializeResponseMessage))
                {
                    HislipEventSource.Log.ProtocolError(Address, Device, "AsyncInitializeResponseMessage not received");
                    throw new HiSlipException(HiSlipDriverError.Connecting);
                }

                tmpAsyncPeer.Send(new AsyncMaximumSizeMessage(DEFAULT_CLIENT_MAX_MESSAGE_SIZE).Serialize());
                var sizeResponse = ReceiveMessage(tmpAsyncPeer);
                if (sizeResponse.GetType() != typeof(AsyncMaximumSizeResponseMessage))
                {
                    HislipEventSource.Log.ProtocolError(Address, Device, "AsyncMaximumSizeResponseMessage not received");
                    throw new HiSlipException(HiSlipDriverError.Connecting);
                }

                var msgSizes = (AsyncMaximumSizeResponseMessage)sizeResponse;
                // From here on Write splits outgoing data at the server's limit, not the client's.
                this.ServerMaxMessageSize = msgSizes.MaximumMessageSize;

                // The fields are set only after the whole handshake succeeds, so a failed attempt
                // never leaves its sockets in syncPeer or asyncPeer.
                syncPeer = tmpSyncPeer;
                asyncPeer = tmpAsyncPeer;
                Connected = true;

                // A new session starts its message IDs from the initial value with no reply
                // delivered.
                RestartMessageIds();

                // After this point the sockets are read only by the receive callbacks.
                BeginReceiveMessages(syncPeer);
                BeginReceiveMessages(asyncPeer);
            }
            catch (OperationCanceledException)
            {
                HislipEventSource.Log.ProtocolError(Address, Device, "Connection operation cancelled");
                // The temporary sockets were never stored in the fields, so they are closed here;
                // Disconnect mostly just cancels connectingToken at this stage.
                tmpSyncPeer?.Close();
                tmpAsyncPeer?.Close();
                Disconnect(true);
                throw new HiSlipException(HiSlipDriverError.OperationAborted);
            }
            catch (Exception e)
            {
                HislipEventSource.Log.ProtocolError(Address, Device, 
                    string.Format("Unhanded exception during connect : {0}", e));
                tmpSyncPeer?.Close();
                tmpAsyncPeer?.Close();
                Disconnect(true);
                throw;
            }
        }


        /// <summary>
        ///  Write buffer Splits into multiple messages if the server size requires it
        /// </summary>
        public void Write(byte[] buffer)
        {
            // The whole buffer is logged as UTF-8 text whatever its content.
            HislipEventSource.Log.WriteData(Address, Device, Encoding.UTF8.GetString(buffer));

            // Clearing outputData drops any earlier unread reply, so a WriteAndRead after this
            // write waits for the reply to this write.
            outputData = null;
            // The test is strict: a buffer of exactly ServerMaxMessageSize bytes takes the else
            // branch, where the loop sends nothing and the final DataEndMessage carries all of it.
            if ((ulong)buffer.Length < ServerMaxMessageSize)
            {
                // fits in a single message to the server
                var msg = new DataEndMessage(currentMessageInfo.RmtDelivered,
                                             currentMessageInfo.CurrentMessageId,
                                             (ulong)buffer.Length,
                                             buffer);
                SyncSendMessage(msg);
            }
            else
            {
                ulong length = (ulong)buffer.Length;
                ulong idx;
                // Example with a server size of 1000 and 2500 bytes: pieces go out at 0 and 1000,
                // the loop stops at 2000 because 3000 is not below 2500, and 500 bytes remain for
                // the DataEndMessage. With 2000 bytes one piece is sent and the end message
                // carries 1000.
                for (idx = 0;
                     idx + ServerMaxMessageSize < (ulong)buffer.Length;
                     idx += ServerMaxMessageSize)
                {
                    byte[] chunk = new byte[ServerMaxMessageSize];
                    Array.Copy(buffer, (long)idx, chunk, 0, (long)ServerMaxMessageSize);
                    var dataMsg = new DataMessage(currentMessageInfo.RmtDelivered,
                                                  currentMessageInfo.CurrentMessageId,
                                                  (ulong)chunk.Length,
                                                  chunk);
                    SyncSendMessage(dataMsg);
                    length -= (ulong)chunk.Length;
                }
                Trace.Assert(length <= ServerMaxMessageSize);
                // Because the loop stops while bytes remain, with a positive server size a
                // non-empty buffer always ends with a DataEndMessage here.
                if (length > 0)
                {
                    byte[] chunk = new byte[length];
                    Array.Copy(buffer, buffer.Length - (long)length, chunk, 0, (long)length);
                    var dataMsg = new DataEndMessage(currentMessageInfo.RmtDelivered,
                                                     currentMessageInfo.CurrentMessageId,
                                                     (ulong)chunk.Length,
                                                     chunk);
                    SyncSendMessage(dataMsg);
                    length -= (ulong)chunk.Length;
                }
                Trace.Assert(length == 0);
            }
        }


        /// <summary>
        /// Writes and reads the message try
        /// </summary>
        /// <param name="messageToSend"> Message to write, if its null read.  If message exceeds server 
        /// limit it is segmanted into several messages
        /// </param>
        /// <param name="timeout">read timeout</param>
        /// <returns>The response Buffer</returns>
        public byte[] WriteAndRead(byte[] messageToSend, int timeout)
        {
            // Write runs while holding the lock; Monitor.Wait below releases it so the receive
            // callback can enter ProcessDataMsg and pulse.
            lock (readingLock)
            {
                // A second caller can get in while the first is waiting, since Wait frees the
                // lock; the flag makes that caller fail with ReadError rather than take the first
                // caller's reply.
                if (clientReading == true)
                {
                    throw new HiSlipException(HiSlipDriverError.ReadError);
                }
                try
                {
                    clientReading = true;

                    if (messageToSend != null)
                    {
                        Write(messageToSend);
                    }
                    // Each Wait gets the full timeout again; the loop repeats only when woken
                    // while outputData is still null.
                    while (outputData == null)
                    {
                        if (!Monitor.Wait(readingLock, timeout))
                        {
                            throw new HiSlipException(HiSlipDriverError.ReadTimeout);
                        }
                    }
                    // The next data, trigger or status query message tells the server, through
                    // RmtDelivered, that this reply was received.
                    currentMessageInfo.RmtDelivered = true;
                    byte[] bufferCopied = outputData;
                    outputData = null;

                    HislipEventSource.Log.ReadData(Address, Device, Encoding.UTF8.GetString(bufferCopied));
                    return bufferCopied;
                }
                finally
                {
                    // Reset even on timeout, so later replies go back to raising
                    // EventServiceRequest.
                    clientReading = false;
                }
            }
        }

        /// <summary>
        /// Reads status byte from instrument
        /// </summary>
        /// <param name="timeout">timeout to wait</param>
        /// <returns></returns>
        public byte ReadSTB(int timeout)
        {
            // The query carries LastMessageId, the ID of the most recent data or trigger message
            // sent.
            var msg = new AsyncStatusQuery(currentMessageInfo.RmtDelivered, currentMessageInfo.LastMessageId);
            AsyncSendMessage(msg);

            AsyncStatusResponse status;
            // Wait for response sets rmtdelivered = false;
            if (!stbQueue.TryTake(out status, timeout))
            {
                throw new HiSlipException(HiSlipDriverError.ReadTimeout);
            }
            HislipEventSource.Log.ReadStb(Address, Device, status.Status);
            return status.Status;
        }

        /// <summary>
        /// Clears the device: both channels are cleared and acknowledged, then the message IDs
        /// restart and any reply not yet read is dropped
        /// </summary>
        /// <param name="timeout">timeout to wait for each acknowledge</param>
        public void DeviceClear(int timeout)
        {
            // The async clear goes first, and the sync clear is sent only after its acknowledge.
            AsyncSendMessage(new AsyncDeviceClear());

            HiSlipMessage asyncAck;
            if (!clearAckQueue.TryTake(out asyncAck, timeout))
            {
                throw new HiSlipException(HiSlipDriverError.ReadTimeout);
            }

            // The feature bitmap that the server returned in the async acknowledge is sent back on
            // the sync channel.
            SyncSendMessage(new SyncDeviceClear(((AsyncDeviceClearAck)asyncAck).FeatureBitmap));

            HiSlipMessage syncAck;
            if (!clearAckQueue.TryTake(out syncAck, timeout))
            {
                throw new HiSlipException(HiSlipDriverError.ReadTimeout);
            }

            // After the clear, IDs restart from the initial value, and any partial or finished
            // reply from before is discarded under readingLock.
            RestartMessageIds();

            lock (readingLock)
            {
                partialDataBuffer.Clear();
                outputData = null;
            }
        }

        /// <summary>
        /// Sends a trigger message to the instrument
        /// </summary>
        public void Trigger()
        {
            // A trigger consumes a message ID like a data message, so afterwards data replies must
            // carry the trigger's ID to be accepted.
            SyncSendMessage(new TriggerMessage(currentMessageInfo.RmtDelivered, currentMessageInfo.CurrentMessageId));
        }

        /// <summary>
        /// Waits until the event queue gets empty.
        /// Note this sample doesnt test whether all events have been actually dispatched to all observers.
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public bool WaitForEventsQueueEmpty(int timeout)
        {
            var sw = new Stopwatch();
            sw.Start();
            // Polls every 100 ms, so it may return up to one sleep after the queue drains; after
            // disposal the Dispatcher getter throws ObjectDisposedException.
            while (sw.ElapsedMilliseconds < timeout)
            {
                if (Dispatcher.Idle)
                {
                    return true;
                }
                Thread.Sleep(100);
            }
            HislipEventSource.Log.Dump(Address, Device, "WaitForEventsQueueEmpty : tiemout");
            return false;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing false only the flag is set; the sockets and dispatcher are released only
        /// on the Dispose() path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    HislipEventSource.Log.Dump(Address, Device, "Dispose()");

                    DisposeSockets();
                    dispatcher.Dispose();
                    dispatcher = null;
                }
                disposed = true;
            }
        }

        /// <summary>
        /// disconnecting is true when Connect's error path tears down and false when a receive loop
        /// finds the link broken; only the false case raises EventDisconnected.
        /// </summary>
        internal void Disconnect(bool disconnecting)
        {
            // Cancelling first stops a ConnectSocket loop that may still be retrying.
            if (connectingToken != null)
            {
                connectingToken.Cancel();
            }

            if (Connected)
            {
                HislipEventSource.Log.Dump(Address, Device, string.Format("Disconnect({0})", disconnecting));

                // Connected is cleared before the sockets are closed, so a later call from the
                // other channel's callback skips this block.
                Connected = false;
                Socket peer = syncPeer;
                if (peer != null)
                {
                    try
                    {
                        // Shutdown or Close may throw on a socket already closed or disposed;
                        // those errors are ignored so the second socket is still closed.
                        peer.Shutdown(SocketShutdown.Both);
                        peer.Close();
                    }
                    catch (ObjectDisposedException)
                    { }
                    catch (SocketException)
                    { }
                }

                peer = asyncPeer;
                if (peer != null)
                {
                    try
                    {
                        peer.Shutdown(SocketShutdown.Both);
                        peer.Close();
                    }
                    catch (ObjectDisposedException)
                    { }
                    catch (SocketException)
                    { }
                }

                if (!disconnecting && dispatcher != null)
                {
                    dispatcher.Dispatch(HiSlipEventCode.EventDisconnected, null);
                }

                // DisposeSockets also nulls both fields, so DisconnectIfCurrent ignores late
                // callbacks from these sockets.
                this.DisposeSockets();
            }
        }

        /// <summary>
        /// Connects to a socket an retries every second upon timeout up to the configured 
        /// connection timeout
        /// </summary>
        /// <param name="keepAliveInterval"></param>
        /// <param name="keepAliveTimeout"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        private Socket ConnectSocket(int keepAliveInterval, int keepAliveTimeout, int timeout, CancellationToken cancellationToken)
        {
            Stopwatch swatch = new Stopwatch();
            swatch.Start();

            IPAddress[] addrArray;
            try
            {
                var getHostTask = Dns.GetHostAddressesAsync(Address);
                getHostTask.Wait(cancellationToken);
                addrArray = getHostTask.Result;
            }
            catch (OperationCanceledException)
            {
                // A cancel counts as a DNS failure only when the stopwatch shows more than timeout
                // elapsed; otherwise it is reported as an abort.
                if (swatch.ElapsedMilliseconds > timeout)
                {
                    throw new HiSlipException(HiSlipDriverError.DnsResolutionFailed);
                }
                else
                {
                    throw new HiSlipException(HiSlipDriverError.OperationAborted);  
                }
            }

            // Each attempt uses a new socket; the loop ends only by returning a connected socket
            // or by throwing on timeout or cancellation.
            while (true)
            {
                if (swatch.ElapsedMilliseconds > timeout)
                {
                    throw new HiSlipException(HiSlipDriverError.ConnectionTimeout);
                }
                else if (cancellationToken.IsCancellationRequested)
                {
                    throw new HiSlipException(HiSlipDriverError.OperationAborted);
                }

                // using the nonblocking mode we can set the connect timeout
                var sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                sock.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, true);
                // Keepalive is set only when both values are nonzero.
                if (keepAliveInterval != 0 && keepAliveTimeout != 0)
                {
                    SocketUtil.SetKeepAliveValues(sock, true, keepAliveTimeout, keepAliveInterval);
                }
                // In non-blocking mode Connect returns at once with WouldBlock, and Poll then
                // waits up to 1,000,000 microseconds (one second) for the connection.
                sock.Blocking = false;
                // This 4000 ms limit governs the blocking handshake reads in Connect;
                // BeginReceiveMessages later sets it to 0.
                sock.ReceiveTimeout = 4000;
                try
                {
                    sock.Connect(addrArray, Port);
                }
                catch (SocketException e)
                {
                    if (e.SocketErrorCode == SocketError.WouldBlock)
                    {
                        sock.Poll(1000000, SelectMode.SelectWrite);
                    }
                    else
                    {
                        // Any other connect error waits a second before the next attempt.
                        Thread.Sleep(1000);
                    }
                }
                // The socket is kept only if it connected within the poll; otherwise it is closed
                // and a new one is tried.
                if (sock.Connected)
                {
                    // Blocking mode is restored for Send and for ReceiveData.
                    sock.Blocking = true;
                    return sock;
                }
                sock.Close();
                sock.Dispose();
            }
        }


        private void RestartMessageIds()
        {
            lock (msgInfoLock)
            {
                // Example: after a restart the first data message carries 0xFFFFFF00, the next one
                // 0xFFFFFF02.
                currentMessageInfo.CurrentMessageId = INVALID_MESSAGE_ID;
                // Last equals Current until the first data or trigger send.
                currentMessageInfo.LastMessageId = currentMessageInfo.CurrentMessageId;
                currentMessageInfo.RmtDelivered = false;
            }
        }

        private void SyncSendMessage(HiSlipMessage msg)
        {
            // control sync messages
            Type t = msg.GetType();

            lock (msgInfoLock)
            {
                // Only data and trigger messages carry and consume an ID; other messages, such as
                // SyncDeviceClear, are sent with their header unchanged.
                if (msg is DataMessage || msg is DataEndMessage || msg is TriggerMessage)
                {
                    msg.header.MessageParameter = currentMessageInfo.CurrentMessageId;
                }

                // Sending while holding msgInfoLock keeps the stamped ID, the send and the advance
                // together against other senders and ProcessDataMsg's reads.
                syncPeer.Send(msg.Serialize());

                if (msg is DataMessage || msg is DataEndMessage || msg is TriggerMessage)
                {
                    // Example: sending with Current 0xFFFFFF00 leaves Last 0xFFFFFF00 and Current
                    // 0xFFFFFF02; replies must then carry 0xFFFFFF00.
                    currentMessageInfo.LastMessageId = currentMessageInfo.CurrentMessageId;
                    currentMessageInfo.CurrentMessageId += 2;
                    HislipEventSource.Log.Dump(Address, Device, "SyncSendMessage() " +
                                     string.Format("Increased MessageId Last {0} Current {1}",
                                        currentMessageInfo.LastMessageId, currentMessageInfo.CurrentMessageId));
                    // A new send means no reply to it has been delivered yet.
                    currentMessageInfo.RmtDelivered = false;
                }

                if (t == typeof(AsyncStatusQuery))
                {
                    currentMessageInfo.RmtDelivered = false;
                }
            }
        }

        private void AsyncSendMessage(HiSlipMessage msg)
        {
            Type t = msg.GetType();
            // Unlike SyncSendMessage, this sends and updates RmtDelivered without taking
            // msgInfoLock.
            asyncPeer.Send(msg.Serialize());

            if (t == typeof(AsyncStatusQuery))
            {
                currentMessageInfo.RmtDelivered = false;
            }
        }

        /// <summary>
        /// Begins the receive of a message on the specified channel
        /// </summary>
        /// <param name="peer">the socket to read messages from</param>
        private void BeginReceiveMessages(Socket peer)
        {
            try
            {
                // Each header read gets new state, so every callback has its own buffer and
                // socket.
                SocketEventData state = new SocketEventData();
                state.Socket = peer;
                state.BytesHeader = new byte[HISLIP_HEADER_SIZE];
                // A value of 0 means no timeout, so the blocking payload reads in the callback
                // wait as long as needed.
                peer.ReceiveTimeout = 0;
                // If starting the read fails, the exception is swallowed and this socket's receive
                // loop ends without raising a disconnect.
                peer.BeginReceive(state.BytesHeader, 0, state.BytesHeader.Length, SocketFlags.None, OnHeaderReceived, state);
            }
            catch (SocketException)
            { } // Socket error
            catch(ObjectDisposedException)
            { } // TCP Client Disposed
            catch(ArgumentNullException)
            { } // the byte array is a null reference
        }

        /// <summary>
        /// Runs on the sync channel's receive callback and is the only place replies are assembled
        /// and handed to readers.
        /// </summary>
        private void ProcessDataMsg(HiSlipMessage message)
        {
            DataMessage dataMsg;
            DataEndMessage dataEndmsg;
            if ((dataMsg = message as DataMessage) != null)
            {
                // A DataMessage with ID uint.MaxValue is appended without the ID check;
                // DataEndMessage has no such exception.
                if (dataMsg.MessageID != uint.MaxValue)
                {
                    uint currentMsgId;
                    lock (msgInfoLock)
                    {
                        currentMsgId = currentMessageInfo.LastMessageId;
                    }
                    // On a mismatch the whole partial reply is dropped, so data sent for an older
                    // ID never reaches WriteAndRead.
                    if (dataMsg.MessageID != currentMsgId)
                    {
                        // drop previous partial messages
                        HislipEventSource.Log.ProtocolError(Address, Device,
                            string.Format("Received different message ID, clearing the buffer ReceivedMsgId:{0} ExpectedMessageId:{1}",
                                dataMsg.MessageID, currentMsgId));
                        partialDataBuffer.Clear();
                        return;
                    }
                    partialDataBuffer.AddRange(dataMsg.data);
                }
                else
                {
                    partialDataBuffer.AddRange(dataMsg.data);
                }
            }
            else if ((dataEndmsg = message as DataEndMessage) != null)
            {
                uint currentMsgId;
                lock (msgInfoLock)
                {
                    currentMsgId = currentMessageInfo.LastMessageId;
                }

                if (dataEndmsg.MessageID != currentMsgId)
                {
                    // drop previous partial messages
                    HislipEventSource.Log.ProtocolError(Address, Device,
                        string.Format("Received different message ID, clearing the buffer ReceivedMsgId:{0} ExpectedMessageId:{1}",
                            dataEndmsg.MessageID, currentMsgId));
                    partialDataBuffer.Clear();
                    return;
                }

                partialDataBuffer.AddRange(dataEndmsg.data);
                // The buffer is copied out and cleared, so the next reply starts empty.
                byte[] outData = partialDataBuffer.ToArray();
                partialDataBuffer.Clear();

                HislipEventSource.Log.Dump(Address, Device, "HislipConnection::processData() Received " + Encoding.UTF8.GetString(outData));

                lock (readingLock)
                {
                    outputData = outData;
                    // We can use HiSlipEventCode.EventServiceRequest to notify the client about the response message.
                    if (clientReading == false)
                    {
                        // Without a waiting reader, subscribers learn through this event that a
                        // reply is ready for a later WriteAndRead with a null message.
                        Dispatcher.Dispatch(HiSlipEventCode.EventServiceRequest, STB_MESSAGE_AVAILABLE);
                    }
                    // Wakes any WriteAndRead blocked in Monitor.Wait.
                    Monitor.PulseAll(readingLock);
                }
            }
            else
            {
                // Only DataMessage and DataEndMessage are routed here.
                throw new InvalidOperationException();
            }
        }

        private void OnHeaderReceived(IAsyncResult ar)
        {
            List<byte> bytes = new List<byte>();
            SocketEventData state = (SocketEventData)ar.AsyncState;
            Socket peer = state.Socket;
            try
            {
                // received was == 0 on shutdown
                int received = peer.EndReceive(ar);
                // Zero bytes means the peer closed the socket.
                if (received == 0)
                {
                    DisconnectIfCurrent(peer);
                    return ;
                }

                byte[] bufferCopied = new byte[received];
                Array.Copy(state.BytesHeader, bufferCopied, received);

                // byte based read so it might not all arrive at once, need to read until full header has been read
                bytes.AddRange(bufferCopied);
                // BeginReceive may deliver fewer than 16 bytes; the rest is read with blocking
                // reads. Example: 10 bytes arrive, so ReceiveData reads the remaining 6.
                if (bytes.Count < HISLIP_HEADER_SIZE)
                {
                    bytes.AddRange(ReceiveData(peer, (ulong)(HISLIP_HEADER_SIZE - received)));
                }

                MessageHeader header;
                // Any nonzero decode result drops the connection.
                if (HiSlipDecoder.DecodeHeader(bytes.ToArray(), out header) != 0)
                {
                    // decoding error
                    Disconnect(false);
                    return;
                }

                HiSlipMessage message;
                switch (header.MessageType)
                {
                    // for data messages we need to reassemble messages or upon message end dispatch a read task
                    case MessageType.SyncData:
                    case MessageType.SyncDataEnd:
                        {
                            // The payload is read on this callback thread, so the next header is
                            // not requested until this message is handled.
                            byte[] payload = ReceiveData(peer, header.PayloadLength);
                            message = HiSlipDecoder.Decode(header, payload);
                            ProcessDataMsg(message);
                            break;
                        }

                    // for AsyncServiceRequest and AsyncStbResponse messages we dispatch the event directly
                    case MessageType.AsyncServiceRequest:
                        {
                            byte[] payload = ReceiveData(peer, header.PayloadLength);
                            message = HiSlipDecoder.Decode(header, payload);
                            var serviceMsg = (AsyncServiceRequestMessage)message;
                            Dispatcher.Dispatch(HiSlipEventCode.EventServiceRequest, serviceMsg.StatusByte);
                            break;
                        }
                    case MessageType.AsyncStatusResponse:
                        {
                            byte[] payload = ReceiveData(peer, header.PayloadLength);
                            message = HiSlipDecoder.Decode(header, payload);
                            stbQueue.Add((AsyncStatusResponse)message);
                            break;
                        }
                    // device clear acknowledges are handed to DeviceClear
                    case MessageType.AsyncDeviceClearAck:
                    case MessageType.SyncDeviceClearAck:
                        {
                            byte[] payload = ReceiveData(peer, header.PayloadLength);
                            // Acks from both channels share one queue, taken in arrival order.
                            clearAckQueue.Add(HiSlipDecoder.Decode(header, payload));
                            break;
                        }
                    default:
                        // Any other message type ends the connection.
                        Disconnect(false);
                        return;
                }
                // The loop for this socket continues only by re-arming here after each handled
                // message.
                BeginReceiveMessages(peer);
            }
            catch (SocketException e)
            {
                // A socket error drops the connection only if this socket still belongs to it.
                HislipEventSource.Log.Dump(Address, Device, string.Format("HiSlipConnection::OnHeaderReceive() SocketException {0} Code {1}", e, e.SocketErrorCode));
                DisconnectIfCurrent(peer);
            }
            catch (ObjectDisposedException)
            {
                // TCP Client object or it's underlying networkstream has been disposed -> dont check connected
                // will be checked irrelevant, connection is over since it has been killed !
                return;
            }
            catch (NullReferenceException)
            {
                // Like the disposed case above, this ends the loop without logging or
                // disconnecting.
                return;
            }
            catch (Exception e)
            {
                // Rethrowing here would end the process, as this runs on the socket's callback.
                HislipEventSource.Log.UnhandedException(Address, Device, e.ToString());
                DisconnectIfCurrent(peer);
            }
        }

        /// <summary>
        /// Disconnects only while the socket is still one of this connection's channels, so a
        /// late callback from a socket of an earlier connection changes nothing
        /// </summary>
        private void DisconnectIfCurrent(Socket peer)
        {
            if (peer == syncPeer || peer == asyncPeer)
            {
                Disconnect(false);
            }
        }

        private byte[] ReceiveData(Socket peer, ulong numBytes)
        {
            // byte based read so it might not all arrive at once, need to read until full length has been read
            List<byte> bytes = new List<byte>();
            ulong received = 0;
            // A count of 0 returns an empty array without reading.
            if (numBytes != 0)
            {
                do
                {
                    int recvDiff = 0;
                    // As the HiSLIP protocol is byte based we need to read until the exact
                    // length of the expected message

                    byte[] buffer = new byte[Math.Min(numBytes - received, DEFAULT_CLIENT_MAX_MESSAGE_SIZE)];

                    recvDiff = peer.Receive(buffer);

                    if (recvDiff == 0)
                    {
                        // A closed peer becomes a SocketException, which OnHeaderReceived handles
                        // by disconnecting.
                        throw new SocketException((int)SocketError.Shutdown);
                    }
                    byte[] bufferCopied = new byte[recvDiff];
                    Array.Copy(buffer, bufferCopied, recvDiff);
                    bytes.AddRange(bufferCopied);
                    received += (ulong)recvDiff;
                }
                while (received < numBytes);
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// Blocking read of one whole message, used only during the handshake in Connect before the
        /// receive loops start.
        /// </summary>
        private HiSlipMessage ReceiveMessage(Socket peer)
        {
            if (peer == null)
            {
                throw new ArgumentNullException("peer");
            }

            MessageHeader header;
            // Only a negative decode result fails here, while OnHeaderReceived rejects any nonzero
            // result.
            if (HiSlipDecoder.DecodeHeader(ReceiveData(peer, HISLIP_HEADER_SIZE), out header) < 0)
            {
                throw new HiSlipException(HiSlipDriverError.Decoding);
            }

            byte[] payload = ReceiveData(peer, header.PayloadLength);

            return HiSlipDecoder.Decode(header, payload);
        }

        private void DisposeSockets()
        {
            if (connectingToken != null)
            {
                connectingToken.Cancel();
            }
            this.Connected = false;
            // Exchange hands each socket to just one caller, so Dispose and a callback's
            // Disconnect running at once still dispose each socket once.
            Socket sock = Interlocked.Exchange(ref syncPeer, null);
            if (sock != null)
            {
                sock.Dispose();
            }
            sock = Interlocked.Exchange(ref asyncPeer, null);
            if (sock != null)
            {
                sock.Dispose();
            }
        }

        /// <summary>
        /// CurrentMessageId is the ID for the next data or trigger send, LastMessageId the one most
        /// recently sent and expected on replies, and RmtDelivered records whether a full reply has
        /// arrived since then.
        /// </summary>
        private class SyncMessageInfo
        {
            public uint CurrentMessageId { get; set; }
            public uint LastMessageId { get; set; }
            public bool RmtDelivered { get; set; }
        }

        /// <summary>
        /// Passed as BeginReceive's state object and read back in OnHeaderReceived from AsyncState.
        /// </summary>
        private struct SocketEventData
        {
            public Socket Socket { get; set; }
            public byte[] BytesHeader { get; set; }
        }
    }
}
