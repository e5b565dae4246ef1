using System.Collections.Generic;
using ConnectorLib.JSON;
using Restory.Gameplay.Equipment.TableLamps;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Switches every currently-on table lamp in the shop off for the length of this effect,
    /// then switches exactly the same set back on afterwards - a lamp already dark before this
    /// effect ran stays dark afterwards.
    ///
    /// <para>
    /// Lamps are found live with FindObjectsByType rather than by a hardcoded path, so this is a
    /// shop-wide effect rather than a workbench-specific one. TableLamp.IsOn is set directly.
    /// </para>
    /// </summary>
    [Effect("lights_out", 30)]
    public class LightsOut : Effect
    {
        private const string CLEANUP_KEY = "lights_out";

        /// <summary>
        /// Holds only the lamps this effect switched off, so Relight restores exactly that set.
        /// </summary>
        private readonly List<TableLamp> m_darkened = new List<TableLamp>();

        public LightsOut(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            if (!RS.InGameLoop)
            {
                return EffectResponse.Retry(request.id, "The shop isn't open right now.");
            }

            var lamps = Object.FindObjectsByType<TableLamp>(FindObjectsSortMode.None);
            // Cleared so lamps from an earlier run aren't switched back on by this run's cleanup.
            m_darkened.Clear();

            foreach (var lamp in lamps)
            {
                // Unity's null check also catches destroyed lamps. Lamps already off stay out of
                // the list.
                if (lamp == null || !lamp.IsOn)
                {
                    continue;
                }
                lamp.IsOn = false;
                m_darkened.Add(lamp);
            }

            // When no lamp was on, nothing was changed and no cleanup is registered.
            if (m_darkened.Count == 0)
            {
                return EffectResponse.Retry(request.id, "The lights are already off.");
            }

            EffectCleanup.Register(CLEANUP_KEY, Relight);

            Mod.ShowGameUiMessage("The lights go out!");
            return new EffectResponse(request.id, EffectStatus.Success);
        }

        public override EffectResponse Stop(EffectRequest request)
        {
            EffectCleanup.Complete(CLEANUP_KEY);
            return EffectResponse.Finished(request.id);
        }

        private void Relight()
        {
            foreach (var lamp in m_darkened)
            {
                // A lamp destroyed while dark is skipped.
                if (lamp == null)
                {
                    continue;
                }

                try
                {
                    lamp.IsOn = true;
                }
                catch
                {
                }
            }
            // Emptied so a repeated Relight switches nothing.
            m_darkened.Clear();
        }
    }
}
