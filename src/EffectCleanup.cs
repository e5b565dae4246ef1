using System;
using System.Collections.Generic;

namespace PriroTia
{
    // Holds the undo actions of active effects. Restoring normal game speed is deferred
    // while the game is paused and finished from the main thread in Tick.
    public static class EffectCleanup
    {
        private static readonly object m_lock = new object();
        /// <summary>
        /// Keyed by effect. Registering an existing key replaces its undo without running the old
        /// one.
        /// </summary>
        private static readonly Dictionary<string, Action> m_undo = new Dictionary<string, Action>();

        /// <summary>
        /// After a pause clears, normal speed is applied on 30 unpaused frames, about half a second
        /// at 60 fps.
        /// </summary>
        private const int RESTORE_HOLD_FRAMES = 30;

        private static bool m_restorePending = false;
        private static int m_restoreFramesLeft = 0;
        /// <summary>
        /// Whether undo actions were registered at the last Tick.
        /// </summary>
        private static bool m_wasActive = false;

        public static void Register(string key, Action undo)
        {
            lock (m_lock)
            {
                m_undo[key] = undo;
            }
        }

        public static void Complete(string key)
        {
            Action action;
            lock (m_lock)
            {
                if (!m_undo.TryGetValue(key, out action))
                {
                    return;
                }

                // The entry is removed under the lock and invoked outside it, so each undo runs at
                // most once even if Complete is called twice.
                m_undo.Remove(key);
            }

            try
            {
                action();
            }
            catch (Exception e)
            {
                PriroTiaMod mod = PriroTiaMod.Instance;
                mod?.Logger.LogError($"Error undoing effect \"{key}\": {e}");
            }
        }

        public static bool IsRegistered(string key)
        {
            lock (m_lock)
            {
                return m_undo.ContainsKey(key);
            }
        }

        public static void ResetAll()
        {
            List<Action> actions;
            lock (m_lock)
            {
                // The snapshot and clear happen under the lock, and the actions run outside it. An
                // undo that registers a new key is kept for a later reset.
                actions = new List<Action>(m_undo.Values);
                m_undo.Clear();
            }

            foreach (Action action in actions)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    PriroTiaMod mod = PriroTiaMod.Instance;
                    mod?.Logger.LogError($"Error during PriroTia cleanup: {e}");
                }
            }

            // This runs even when nothing was registered, so a reset always returns the game to
            // normal speed.
            RestoreTimeScale();
        }

        // If the game is paused, defer the restore to Tick so it lands once the pause clears.
        public static void RestoreTimeScale()
        {
            try
            {
                if (RS.IsPaused)
                {
                    m_restorePending = true;
                    // Every deferred call restarts the full 30-frame hold.
                    m_restoreFramesLeft = RESTORE_HOLD_FRAMES;
                    return;
                }

                m_restorePending = false;
                m_restoreFramesLeft = 0;
                ApplyNormalSpeed();
            }
            catch
            {
            }
        }

        // Main thread only (PriroTiaMod.Update): finish pending restoration.
        public static void Tick()
        {
            try
            {
                if (m_restorePending)
                {
                    if (RS.IsPaused)
                    {
                        return;
                    }

                    ApplyNormalSpeed();

                    // With a pre-decrement, a hold of 30 applies normal speed exactly 30 times.
                    // Paused frames return earlier and do not count.
                    if (--m_restoreFramesLeft > 0)
                    {
                        return;
                    }

                    m_restorePending = false;
                    return;
                }

                bool active;
                lock (m_lock)
                {
                    active = m_undo.Count > 0;
                }

                // With no pending restore, normal speed is reapplied once, on the frame the last
                // undo action is gone, and the game's own speed is left alone after that.
                bool wasActive = m_wasActive;
                m_wasActive = active;
                if (active || !wasActive)
                {
                    return;
                }

                RestoreTimeScale();
            }
            catch
            {
                // A failure drops the pending restore instead of retrying it every frame.
                m_restorePending = false;
            }
        }

        private static void ApplyNormalSpeed()
        {
            // Main-thread only: writes Time.timeScale and drives the time-system services.
            try
            {
                Restory.TimeSystems.TimeScalingService scaling = RS.TimeScaling;
                if (scaling != null)
                {
                    scaling.ResetTimeScaleToDefault();
                    return;
                }
            }
            catch
            {
            }

            // This fallback runs when the scaling service is absent or throws. Approximately
            // avoids rewriting a scale that is already 1.
            if (!UnityEngine.Mathf.Approximately(UnityEngine.Time.timeScale, 1f))
            {
                UnityEngine.Time.timeScale = 1f;
            }
        }
    }
}
