/*
 * Draws a column of GUI labels each time Draw is called from OnGUI. The column holds a status line
 * built from ConnectionStatus and the reconnect hotkey. In Diagnostics mode it adds the provider's
 * text and whether the app runs, then shows the queued messages. Messages count down by
 * PriroTiaMod.DeltaTime and are dropped once their seconds run out. The owner sets ClientPresent,
 * ConnectionStatus and DiagnosticsProvider, and CycleMode switches what is shown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PriroTia
{
    /// <summary>
    /// The on-screen text: the connection status, each message for a few seconds of unscaled
    /// time, and in the diagnostics mode what DiagnosticsProvider tells.
    /// </summary>
    public class Overlay : IDisposable
    {
        public enum Status
        {
            Connected,
            Connecting,
            Disconnected,
            NoSession
        }

        public enum DisplayMode
        {
            Normal,
            Diagnostics,
            Hidden
        }

        private const float MESSAGE_SECONDS = 5f;
        private const float LINE_HEIGHT = 22f;
        private const float LEFT = 10f;
        private const float WIDTH = 600f;

        private class Message
        {
            public string Text;
            public float SecondsLeft;
        }

        private readonly ModConfig m_config;
        private readonly List<Message> m_messages = new List<Message>();
        private DisplayMode m_mode = DisplayMode.Normal;
        private bool m_disposed;
        /// <summary>
        /// No frame count is -1, so the first Draw always ages the messages.
        /// </summary>
        private int m_agedFrame = -1;

        public Overlay(ModConfig config)
        {
            m_config = config;
        }

        public Func<string> DiagnosticsProvider { get; set; }
        public bool ClientPresent { get; set; }
        public Status ConnectionStatus { get; set; } = Status.NoSession;

        public void ShowMessage(string text)
        {
            m_messages.Add(new Message { Text = text, SecondsLeft = MESSAGE_SECONDS });
        }

        /// <summary>Steps Normal, Diagnostics, Hidden, then Normal again.</summary>
        public DisplayMode CycleMode()
        {
            // Adds one modulo the three modes, so Hidden (2) wraps to Normal (0).
            m_mode = (DisplayMode)(((int)m_mode + 1) % 3);
            return m_mode;
        }

        public void Draw()
        {
            // Unity calls OnGUI more than once a frame, so messages age once a frame.
            if (m_agedFrame != Time.frameCount)
            {
                m_agedFrame = Time.frameCount;
                float delta = PriroTiaMod.DeltaTime;
                m_messages.ForEach(m => m.SecondsLeft -= delta);
                m_messages.RemoveAll(m => m.SecondsLeft <= 0f);
            }

            // Aging runs before this check, so messages keep expiring while hidden and don't
            // reappear stale when shown again.
            if (m_disposed || m_mode == DisplayMode.Hidden)
            {
                return;
            }

            List<string> lines = new List<string> { StatusText() };
            if (m_mode == DisplayMode.Diagnostics)
            {
                // A null provider or a null result still takes up a line, left empty, so the lines
                // after it stay in place.
                lines.Add(DiagnosticsProvider?.Invoke() ?? "");
                lines.Add(ClientPresent ? "PriroTia app: running" : "PriroTia app: not found");
            }

            // Oldest first, since ShowMessage appends.
            lines.AddRange(m_messages.ConvertAll(m => m.Text));
            for (int i = 0; i < lines.Count; i++)
            {
                GUI.Label(new Rect(LEFT, LEFT + i * LINE_HEIGHT, WIDTH, LINE_HEIGHT), lines[i]);
            }
        }

        public void Dispose()
        {
            m_disposed = true;
            m_messages.Clear();
        }

        private string StatusText()
        {
            // With the hotkey set to KeyCode.None the hint is left off; with F9, for example, a
            // drop shows "PriroTia: disconnected - press F9 to reconnect".
            string reconnect = m_config.ReconnectHotkey.Value == KeyCode.None ? "" : $" - press {m_config.ReconnectHotkey.Value} to reconnect";
            switch (ConnectionStatus)
            {
                case Status.Connected:
                    return "PriroTia: connected";
                case Status.Connecting:
                    return "PriroTia: connecting..." + reconnect;
                case Status.Disconnected:
                    return "PriroTia: disconnected" + reconnect;
                default:
                    // NoSession and any other value end up here.
                    return "PriroTia: waiting for a session" + reconnect;
            }
        }
    }
}
