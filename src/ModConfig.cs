using BepInEx.Configuration;
using UnityEngine;

namespace PriroTia
{
    /// <summary>
    /// The plugin's settings, bound in its BepInEx config file. KeyCode.None turns a hotkey off.
    /// </summary>
    public class ModConfig
    {
        private const string HOTKEYS = "Hotkeys";

        public ModConfig(ConfigFile config)
        {
            ReconnectHotkey = config.Bind(HOTKEYS, "ReconnectHotkey", KeyCode.F9, "Reconnects to the PriroTia app now. None turns it off.");
            DiagnosticsHotkey = config.Bind(HOTKEYS, "DiagnosticsHotkey", KeyCode.F10, "Steps the overlay through normal, diagnostics and hidden. None turns it off.");
        }

        public ConfigEntry<KeyCode> ReconnectHotkey { get; }
        public ConfigEntry<KeyCode> DiagnosticsHotkey { get; }
    }
}
