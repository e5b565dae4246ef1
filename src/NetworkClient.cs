/*
 * Keeps one TCP connection to the app on loopback. A background thread wakes each poll or when
 * signalled, refreshes whether an app process exists and, if disconnected and the retry time has
 * passed, tries to connect. Each new connection gets a receive thread that parses lines into
 * EffectRequests, queued for the main thread's TryGetRequest. Send may run on any thread.
 * m_sendLock guards m_tcp and m_writer, so connect, send and disconnect never interleave. Any
 * failure in Send or on the reading side goes through Disconnect, which schedules an immediate try
 * and wakes the loop.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ConnectorLib.JSON;
using Newtonsoft.Json;

namespace PriroTia
{
    /// <summary>
    /// The connection to the PriroTia app: a background thread connects to it on this machine
    /// whenever not connected, waiting longer after each failed try. Messages are one JSON object
    /// per line, UTF-8, both ways.
    /// </summary>
    public class NetworkClient : IDisposable
    {
        public const string HOST = "127.0.0.1";
        public const int PORT = 43384;
        public const string CLIENT_PROCESS_NAME = "PriroTia";

        /// <summary>
        /// Backoff after failed connects doubles from 500 ms up to a 10 s cap: waits of 500, 1000,
        /// 2000, 4000, 8000, then 10000 ms. The time is only checked when the loop wakes, so real
        /// gaps round up to the next poll.
        /// </summary>
        private const int MIN_RETRY_MS = 500;
        private const int MAX_RETRY_MS = 10000;
        private const int CONNECT_TIMEOUT_MS = 2000;
        /// <summary>How often the thread wakes to look for the app and to try again.</summary>
        private const int POLL_MS = 1000;

        private readonly PriroTiaMod m_mod;
        private readonly ConcurrentQueue<EffectRequest> m_requests = new ConcurrentQueue<EffectRequest>();
        private readonly object m_sendLock = new object();
        /// <summary>
        /// Cuts the poll wait short; RequestReconnect, Stop and Disconnect set it.
        /// </summary>
        private readonly AutoResetEvent m_wake = new AutoResetEvent(false);
        private readonly Thread m_thread;

        private TcpClient m_tcp;
        private StreamWriter m_writer;
        private volatile bool m_connected;
        private volatile bool m_clientFound;
        private volatile bool m_stopping;
        /// <summary>
        /// MinValue lets the first pass of the loop try at once.
        /// </summary>
        private DateTime m_nextTryUtc = DateTime.MinValue;
        private int m_retryMs = MIN_RETRY_MS;

        public NetworkClient(PriroTiaMod mod)
        {
            m_mod = mod;
            m_thread = new Thread(Run) { IsBackground = true, Name = "PriroTia connection" };
            m_thread.Start();
        }

        public bool Connected => m_connected;
        public bool HasEverConnected { get; private set; }
        /// <summary>Whether a process named PriroTia runs; refreshed by the background thread.</summary>
        public bool PriroTiaClientFound => m_clientFound;

        /// <summary>Makes the next try happen now; false when the app isn't running.</summary>
        public bool RequestReconnect()
        {
            if (!RefreshClientFound())
            {
                return false;
            }

            // Only the next-try time is cleared, not m_retryMs, so if this try fails the following
            // wait keeps doubling from where it was.
            m_nextTryUtc = DateTime.MinValue;
            m_wake.Set();
            return true;
        }

        /// <summary>Takes the next request received from the app, if any.</summary>
        public bool TryGetRequest(out EffectRequest request)
        {
            return m_requests.TryDequeue(out request);
        }

        /// <summary>Sends one message as a JSON line; false when not connected or the send failed.</summary>
        public bool Send(object message)
        {
            // Serialized outside the lock, so the lock covers only the write.
            string line = JsonConvert.SerializeObject(message);
            lock (m_sendLock)
            {
                // The writer is null until a connection is made and again after Disconnect.
                if (m_writer == null)
                {
                    return false;
                }

                try
                {
                    // The explicit "\n" gives the one-object-per-line framing that the app side
                    // splits with ReadLine.
                    m_writer.Write(line + "\n");
                    m_writer.Flush();
                    return true;
                }
                catch (Exception e)
                {
                    m_mod.Logger.LogWarning($"PriroTia send failed: {e.Message}");
                    // Disconnect takes m_sendLock again, which works here because Monitor locks
                    // are reentrant on the same thread.
                    Disconnect();
                    return false;
                }
            }
        }

        public void Stop(string message)
        {
            if (message != null)
            {
                m_mod.Logger.LogInfo(message);
            }

            // Set before Disconnect, so a TryConnect that finishes in between sees it under the
            // lock and drops its new connection.
            m_stopping = true;
            Disconnect();
            m_wake.Set();
            // Joining from the connection thread itself would never return, so that case is
            // skipped. Otherwise the join waits at most CONNECT_TIMEOUT_MS, and the background
            // thread may still be running afterwards.
            if (Thread.CurrentThread != m_thread)
            {
                m_thread.Join(CONNECT_TIMEOUT_MS);
            }
        }

        public void Dispose()
        {
            if (!m_stopping)
            {
                Stop(null);
            }

            m_wake.Dispose();
        }

        private void Run()
        {
            while (!m_stopping)
            {
                RefreshClientFound();
                if (!m_connected && DateTime.UtcNow >= m_nextTryUtc)
                {
                    TryConnect();
                }

                m_wake.WaitOne(POLL_MS);
            }
        }

        private bool RefreshClientFound()
        {
            try
            {
                // A new array of Process objects comes back on each call, and they are disposed at
                // once because only the count matters. Any failure to list processes counts as not
                // found.
                Process[] found = Process.GetProcessesByName(CLIENT_PROCESS_NAME);
                Array.ForEach(found, p => p.Dispose());
                m_clientFound = found.Length > 0;
            }
            catch
            {
                m_clientFound = false;
            }

            return m_clientFound;
        }

        private void TryConnect()
        {
            TcpClient tcp = new TcpClient();
            try
            {
                // Wait bounds the attempt to CONNECT_TIMEOUT_MS. A refused connection surfaces
                // from Wait as an AggregateException, and both it and the timeout take the catch
                // below.
                if (!tcp.ConnectAsync(HOST, PORT).Wait(CONNECT_TIMEOUT_MS))
                {
                    throw new TimeoutException();
                }
            }
            catch
            {
                tcp.Dispose();
                m_nextTryUtc = DateTime.UtcNow.AddMilliseconds(m_retryMs);
                m_retryMs = Math.Min(m_retryMs * 2, MAX_RETRY_MS);
                return;
            }

            NetworkStream stream = tcp.GetStream();
            lock (m_sendLock)
            {
                // Stop may have come while connecting; it takes this lock before it disconnects.
                if (m_stopping)
                {
                    tcp.Dispose();
                    return;
                }

                m_tcp = tcp;
                m_writer = new StreamWriter(stream, new UTF8Encoding(false));
            }

            // After a drop, Disconnect asks for an immediate try; the backoff starts again at 500
            // ms only if that try fails.
            m_retryMs = MIN_RETRY_MS;
            HasEverConnected = true;
            m_connected = true;
            // Each receive thread holds its own connection's objects, so Receive can tell whether
            // its connection is still the current one.
            new Thread(() => Receive(tcp, stream)) { IsBackground = true, Name = "PriroTia receive" }.Start();
        }

        private void Receive(TcpClient tcp, NetworkStream stream)
        {
            try
            {
                // Disposing the reader also closes the stream under it.
                using (StreamReader reader = new StreamReader(stream, new UTF8Encoding(false)))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        try
                        {
                            // A line that parses to null, such as the JSON literal null, is
                            // dropped; an unreadable line is logged and reading goes on.
                            EffectRequest request = JsonConvert.DeserializeObject<EffectRequest>(line);
                            if (request != null)
                            {
                                m_requests.Enqueue(request);
                            }
                        }
                        catch (JsonException e)
                        {
                            m_mod.Logger.LogWarning($"PriroTia sent an unreadable request: {e.Message}");
                        }
                    }
                }
            }
            catch
            {
                // A reset connection ends the read like a closed one.
            }

            lock (m_sendLock)
            {
                // A stale receive thread ending after a reconnect would otherwise tear down the
                // newer connection.
                if (m_tcp == tcp)
                {
                    Disconnect();
                }
            }
        }

        private void Disconnect()
        {
            lock (m_sendLock)
            {
                // With the writer cleared under the lock, Send returns false instead of writing to
                // a disposed stream.
                m_connected = false;
                m_writer = null;
                m_tcp?.Dispose();
                m_tcp = null;
                // Setting the next try to now makes the woken loop reconnect without backoff.
                m_nextTryUtc = DateTime.UtcNow;
            }

            m_wake.Set();
        }
    }
}
