using ConnectorLib.JSON;
using Restory.Data.Elements.Condition;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Sets every damaged part on the workbench straight to perfect condition, then has the
    /// device recheck its overall quality. Retries when nothing on the bench is damaged.
    /// </summary>
    [Effect("fix_parts")]
    public class FixParts : Effect
    {
        public FixParts(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        /// <summary>
        /// Checks run from the game loop down to the condition data. Each missing piece returns
        /// Retry, so the request can come again rather than fail.
        /// </summary>
        public override EffectResponse Start(EffectRequest request)
        {
            if (!RS.InGameLoop)
            {
                return EffectResponse.Retry(request.id, "The shop isn't open right now.");
            }

            var device = RS.PlacedDevice;
            if (device == null)
            {
                return EffectResponse.Retry(request.id, "There's nothing on the workbench to fix.");
            }

            var defaults = RS.DefaultConditions;
            if (defaults == null)
            {
                return EffectResponse.Retry(request.id, "The workbench isn't ready yet.");
            }

            int repaired = 0;
            // A part that throws is skipped rather than letting it kill the whole repair - the
            // rest of the bench still gets fixed, and we only give up entirely if nothing at all
            // could be repaired.
            foreach (var socket in device.Device.ElementSockets)
            {
                var element = socket.NestedElement;
                if (element == null)
                {
                    continue;
                }

                try
                {
                    // Only parts holding a DamagedElementCondition are touched. Any other
                    // condition is left as it is and not counted.
                    if (element.ConditionHandler.ElementData.Condition is not DamagedElementCondition)
                    {
                        continue;
                    }

                    element.ConditionHandler.UpdateCondition(defaults.PerfectElementCondition);
                    repaired++;
                }
                catch
                {
                    continue;
                }
            }

            // Zero covers both a bench with nothing damaged and one where every damaged part
            // threw.
            if (repaired == 0)
            {
                return EffectResponse.Retry(request.id, "Nothing on the bench is broken.");
            }

            // Recompute the device's overall quality rating now the parts underneath it have
            // changed, so it isn't left stale from before this effect ran.
            try { device.ForceCheckQuality(); }
            catch { }

            // A count of 1 reads "1 part"; any other count takes "parts".
            Mod.ShowGameUiMessage($"Good as new! {repaired} part{(repaired == 1 ? "" : "s")} repaired.");
            return new EffectResponse(request.id, EffectStatus.Success);
        }
    }
}
