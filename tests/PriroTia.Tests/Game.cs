using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;
using ReStory;
using UnityEngine;
using Xunit;

// The shop, Unity's scene and the effects' undo registry are shared, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PriroTia.Tests
{
    /// <summary>
    /// The open shop with the plugin loaded the loader's way, and a loopback listener on the
    /// plugin's port standing in for the app.
    /// </summary>
    public sealed class Game : IDisposable
    {
        public readonly Shop Shop = Shop.Open();
        public readonly PriroTiaMod Mod;
        private readonly GameObject m_host = new GameObject("plugin");
        private TcpListener m_listener;
        private readonly BlockingCollection<JObject> m_received = new BlockingCollection<JObject>();
        private TcpClient m_app;
        private StreamWriter m_writer;

        public Game(bool withApp = true)
        {
            if (withApp)
            {
                StartApp();
            }

            Mod = m_host.AddComponent<PriroTiaMod>();
            if (withApp)
            {
                Accept();
            }
        }

        public void StartApp()
        {
            m_listener = new TcpListener(IPAddress.Loopback, NetworkClient.PORT);
            m_listener.Start();
        }

        public string Screen => string.Join(" | ", GUI.DrawnThisFrame);

        /// <summary>Plays frames as the host does: Update, then OnGUI.</summary>
        public void Frames(int count, KeyCode key = KeyCode.None)
        {
            for (int i = 0; i < count; i++)
            {
                Input.KeyDownThisFrame = i == 0 ? key : KeyCode.None;
                Time.unscaledDeltaTime = 0.1f;
                Time.frameCount++;
                m_host.SendMessage("Update");
                GUI.DrawnThisFrame.Clear();
                m_host.SendMessage("OnGUI");
            }
        }

        public void Send(string json)
        {
            m_writer.Write(json + "\n");
            m_writer.Flush();
        }

        public bool TryReceive(out JObject message)
        {
            return m_received.TryTake(out message, 20);
        }

        /// <summary>Plays frames until the plugin sends a message with this field, and returns it.</summary>
        public JObject Next(string field = "status", int maxFrames = 100)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                Frames(1);
                while (TryReceive(out JObject message))
                {
                    if (message[field] != null)
                    {
                        return message;
                    }
                }
            }

            throw new TimeoutException($"no message with {field}");
        }

        /// <summary>Sends an effect request and returns the plugin's answer.</summary>
        public JObject Run(string code, string extra = "")
        {
            Send($"{{\"id\":7,\"code\":\"{code}\",\"viewer\":\"alice\"{extra}}}");
            return Next();
        }

        public void Accept()
        {
            m_app = m_listener.AcceptTcpClient();
            m_writer = new StreamWriter(m_app.GetStream(), new UTF8Encoding(false));
            StreamReader reader = new StreamReader(m_app.GetStream(), Encoding.UTF8);
            new System.Threading.Thread(() =>
            {
                try
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        m_received.Add(JObject.Parse(line));
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();

            while (!Mod.ClientConnected)
            {
                Frames(1);
            }
        }

        /// <summary>The app quits: it stops listening and its end of the connection closes.</summary>
        public void QuitApp()
        {
            m_listener.Stop();
            m_app.Dispose();
        }

        public void Dispose()
        {
            m_host.SendMessage("OnApplicationQuit");
            m_host.SendMessage("OnDestroy");
            m_app?.Dispose();
            m_listener?.Stop();
        }
    }
}
