/*
 * A BepInEx plugin entry point that applies Harmony patches and builds the config, overlay, game
 * state manager, network client, effect loader and scheduler in Awake, then drives them each
 * frame. Update does nothing unless Awake finished building everything. When it runs, it handles
 * hotkeys, connection changes, deferred effect cleanup, state reporting with a periodic forced
 * heartbeat, and the scheduler tick. Losing the connection and shutting down both stop scheduled
 * effects and run every registered undo action.
 */
using UnityEngine;

using BepInEx;
using BepInEx.Unity.Mono;
using HarmonyLib;

namespace PriroTia
{
    [BepInPlugin(MOD_GUID, MOD_NAME, MOD_VERSION)]
    public class PriroTiaMod : BaseUnityPlugin
    {
        public const string MOD_GUID = "EvveTix.PriroTia.ReStory";
        public const string MOD_NAME = "PriroTia for ReStory";
        public const string MOD_VERSION = "1.0.0.0";

        // Clamp the unscaled delta so the mod's own timers ignore the game's time scaling.
        public static float DeltaTime => Mathf.Min(Time.unscaledDeltaTime, 0.1f);

        /// <summary>
        /// Set in Awake. EffectCleanup reads it with a null check when logging failed undo actions.
        /// </summary>
        internal static PriroTiaMod Instance { get; private set; }

        private readonly Harmony m_harmony = new Harmony(MOD_GUID);

        /// <summary>
        /// Hides the protected base Logger so other classes can log through the plugin instance.
        /// </summary>
        public new BepInEx.Logging.ManualLogSource Logger => base.Logger;
        public ModConfig Settings { get; private set; }
        public Overlay Overlay { get; private set; }
        public GameStateManager GameStateManager { get; private set; }
        public PriroTia.Delegates.Effects.EffectLoader EffectLoader { get; private set; }
        public NetworkClient Client { get; private set; }
        public Scheduler Scheduler { get; private set; }

        public bool ClientConnected => Client != null && Client.Connected;

        internal bool Initialized { get; private set; } = false;

        void Awake()
        {
            Instance = this;
            // Keeps the plugin object alive across scene loads, so its state and per-frame Update
            // survive scene changes.
            DontDestroyOnLoad(gameObject);

            Logger.LogInfo($"Loaded {MOD_GUID} v{MOD_VERSION}. Patching.");
            try
            {
                // A patching failure is only logged, and initialization continues with whatever
                // patches applied.
                m_harmony.PatchAll();
            }
            catch (System.Exception e)
            {
                Logger.LogError($"PriroTia Harmony patching failed - some effects will not work: {e}");
            }

            Logger.LogInfo("Initializing PriroTia");
            try
            {
                Settings = new ModConfig(Config);
                Overlay = new Overlay(Settings);
                Overlay.DiagnosticsProvider = () => $"{RS.SceneName} | repairing: {RS.IsRepairing}";

                // The client is built before the effect loader and scheduler because both take it
                // in their constructors.
                GameStateManager = new GameStateManager(this);
                Client = new NetworkClient(this);
                EffectLoader = new PriroTia.Delegates.Effects.EffectLoader(this, Client);
                Scheduler = new Scheduler(this, Client);

                // Reached only if every constructor above succeeded. Any exception leaves this
                // false, so Update and OnGUI return at once for the rest of the session.
                Initialized = true;
                Logger.LogInfo($"PriroTia initialized with {EffectLoader.Effects.Count} effects.");
            }
            catch (System.Exception e)
            {
                Logger.LogError($"PriroTia Init Error - the mod is disabled for this session: {e}");
            }
        }

        void Update()
        {
            if (!Initialized)
            {
                return;
            }

            try
            {
                HandleManualReconnectHotkey();
                HandleDiagnosticsHotkey();
                HandleConnectionStateChanges();

                // Finish deferred cleanup on the main thread.
                EffectCleanup.Tick();

                Overlay.ClientPresent = Client.PriroTiaClientFound;
                // The cache is cleared every frame before UpdateGameState, so each frame's report
                // reads current game state.
                GameStateManager.InvalidateStateCache();

                // Accumulates clamped unscaled time. At 60 fps about 300 frames reach the 5-second
                // threshold, which forces a report and resets to zero, dropping any overshoot.
                m_heartbeatTimer += DeltaTime;
                bool forceHeartbeat = m_heartbeatTimer >= STATE_HEARTBEAT_SECONDS;
                if (forceHeartbeat)
                {
                    m_heartbeatTimer = 0f;
                }

                GameStateManager.UpdateGameState(forceHeartbeat);
                Scheduler.Tick();
            }
            catch (System.Exception e)
            {
                Logger.LogError($"PriroTia update error: {e}");
            }
        }

        void OnGUI()
        {
            if (!Initialized)
            {
                return;
            }

            try
            {
                Overlay.Draw();
            }
            catch (System.Exception e)
            {
                Logger.LogError($"PriroTia overlay error: {e}");
            }
        }

        void OnApplicationQuit()
        {
            Shutdown();
        }

        void OnDestroy()
        {
            Shutdown();
        }

        void OnApplicationFocus(bool hasFocus)
        {
            ReportStateNow();
        }

        void OnApplicationPause(bool isPaused)
        {
            ReportStateNow();
        }

        // Reports the game state right away when focus or pause state changes.
        private void ReportStateNow()
        {
            try
            {
                if (!Initialized)
                {
                    return;
                }

                // Clears the cache first so the immediate report reflects the new focus or pause
                // state. It passes false, so the report is not forced.
                GameStateManager.InvalidateStateCache();
                GameStateManager.UpdateGameState(false);
            }
            catch
            {
            }
        }

        internal void Shutdown()
        {
            // Both OnApplicationQuit and OnDestroy call this, and the flag makes the second call
            // return. Each step has its own try so one failure does not skip the rest. Scheduled
            // effects stop before the undo actions run, and unpatching comes last.
            if (m_shutdown)
            {
                return;
            }

            m_shutdown = true;

            try
            {
                Scheduler?.StopAll("The game is shutting down.");
            }
            catch
            {
            }

            try
            {
                EffectCleanup.ResetAll();
            }
            catch
            {
            }

            try
            {
                Overlay?.Dispose();
            }
            catch
            {
            }

            try
            {
                Client?.Stop(null);
                Client?.Dispose();
            }
            catch
            {
            }

            try
            {
                m_harmony.UnpatchSelf();
            }
            catch
            {
            }
        }

        void HandleConnectionStateChanges()
        {
            bool connected = ClientConnected;
            // Acts only on transitions. Because m_wasConnected starts false, being disconnected at
            // startup logs nothing and leaves running effects alone.
            if (connected != m_wasConnected)
            {
                m_wasConnected = connected;

                if (connected)
                {
                    Logger.LogInfo("PriroTia connected.");
                    Overlay.ShowMessage("PriroTia connected!");
                }
                else
                {
                    Logger.LogWarning("PriroTia disconnected - stopping all active effects.");
                    Overlay.ShowMessage("PriroTia disconnected.");
                    // Stops the scheduler before running the undo actions, so those actions are
                    // not run while the scheduler is still active.
                    Scheduler.StopAll("The PriroTia connection was lost.");
                    EffectCleanup.ResetAll();
                }
            }

            try
            {
                // Refreshed every frame, not just on transitions, because ResolveStatus also
                // advances the session grace timer.
                Overlay.ConnectionStatus = ResolveStatus(connected);
            }
            catch (System.Exception e)
            {
                Logger.LogWarning($"PriroTia could not refresh the connection indicator: {e.Message}");
            }
        }

        // Launching the CC client after the game already started is a normal flow: until
        // a session has actually connected once, an absent client reads as "waiting" rather
        // than a broken "disconnected", and a freshly-appeared client as "connecting".
        private Overlay.Status ResolveStatus(bool connected)
        {
            if (connected)
            {
                return Overlay.Status.Connected;
            }

            if (Client.HasEverConnected)
            {
                return Overlay.Status.Disconnected;
            }

            // Accumulates only on frames where no session has ever connected, and is never reset.
            // A client first found after 25 seconds of grace reads as NoSession, not Connecting.
            m_sessionGrace += DeltaTime;

            if (m_sessionGrace < SESSION_GRACE_SECONDS && Client.PriroTiaClientFound)
            {
                return Overlay.Status.Connecting;
            }

            return Overlay.Status.NoSession;
        }

        void HandleDiagnosticsHotkey()
        {
            KeyCode hotkey = Settings.DiagnosticsHotkey.Value;
            // Setting the hotkey to KeyCode.None turns it off.
            if (hotkey == KeyCode.None || !Input.GetKeyDown(hotkey))
            {
                return;
            }

            Overlay.DisplayMode mode = Overlay.CycleMode();
            Logger.LogInfo($"PriroTia overlay: {mode}.");
        }

        void HandleManualReconnectHotkey()
        {
            KeyCode hotkey = Settings.ReconnectHotkey.Value;
            if (hotkey == KeyCode.None || !Input.GetKeyDown(hotkey))
            {
                return;
            }

            System.DateTime now = System.DateTime.UtcNow;
            if (now < m_nextManualReconnectAllowedUtc)
            {
                return;
            }

            // The cooldown starts before the connection check, so a press while already connected
            // also blocks presses for 5 seconds. The MinValue start lets the first press through.
            m_nextManualReconnectAllowedUtc = now.AddSeconds(MANUAL_RECONNECT_COOLDOWN_SECONDS);

            Logger.LogInfo($"{hotkey} pressed - manual PriroTia reconnect requested.");

            if (Client.Connected)
            {
                ShowGameUiMessage("PriroTia is already connected.");
                return;
            }

            // A false return is reported to the player as the client not being found.
            if (Client.RequestReconnect())
            {
                ShowGameUiMessage("Reconnecting to PriroTia...");
                Logger.LogInfo("Manual PriroTia reconnect queued.");
            }
            else
            {
                ShowGameUiMessage("PriroTia client not found - is the app running?");
                Logger.LogInfo("Manual PriroTia reconnect skipped because the PriroTia client was not found.");
            }
        }

        public void ShowGameUiMessage(string message)
        {
            // The null check lets this run before Awake has created the overlay, or after that
            // step failed.
            Overlay?.ShowMessage(message);
        }

        private System.DateTime m_nextManualReconnectAllowedUtc = System.DateTime.MinValue;

        private const float STATE_HEARTBEAT_SECONDS = 5f;
        private const double MANUAL_RECONNECT_COOLDOWN_SECONDS = 5d;
        private const float SESSION_GRACE_SECONDS = 20f;

        private bool m_wasConnected = false;
        private bool m_shutdown = false;
        private float m_sessionGrace = 0f;
        private float m_heartbeatTimer = 0f;
    }
}
