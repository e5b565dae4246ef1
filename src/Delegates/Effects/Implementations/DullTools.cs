using ConnectorLib.JSON;
using Restory.Data.Equipment;
using Restory.Gameplay.Equipment;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Wears every consumable tool down to a quarter of whatever uses it currently has left,
    /// through <c>AvailableToolsTrackingService.SetToolCurrentUsesLeft</c>. Tools that aren't
    /// consumable, are already empty, or have an infinite reserve are left alone. Retries when
    /// no tool could be worn down.
    /// </summary>
    [Effect("dull_tools")]
    public class DullTools : Effect
    {
        /// <summary>
        /// Share of the current uses left (<c>GetToolCurrentUsesLeft</c>) that each tool keeps.
        /// </summary>
        private const float REMAINING_SHARE = 0.25f;

        public DullTools(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            var tools = RS.Tools;
            if (tools == null || !RS.InGameLoop)
            {
                return EffectResponse.Retry(request.id, "The shop isn't open right now.");
            }

            int dulled = 0;
            // Each run cuts again from what is left, so 16 uses becomes 4, then 1.
            foreach (var tool in tools.AvailableTools)
            {
                if (tool == null)
                {
                    continue;
                }

                try
                {
                    // Read as a float, so a tool can be left with a fraction: 8 becomes 2, 3
                    // becomes 0.75, and 1 becomes 0.25.
                    float current = tools.GetToolCurrentUsesLeft(tool);
                    if (!tool.IsConsumable || current <= 0f || float.IsInfinity(current) || current >= float.MaxValue)
                    {
                        // Not consumable, already empty, or an infinite (or effectively infinite)
                        // reserve - the multiplication below would be useless or harmful here.
                        continue;
                    }
                    // Counted only when the service reports that the new value was set.
                    if (tools.SetToolCurrentUsesLeft(tool, current * REMAINING_SHARE))
                    {
                        dulled++;
                    }
                }
                catch
                {
                    // Per-tool isolation rather than one bad tool silently skipping
                    // every tool after it in the same AvailableTools collection.
                }
            }

            // Zero also covers every tool having thrown or been refused.
            if (dulled == 0)
            {
                return EffectResponse.Retry(request.id, "There's nothing here worth wearing down.");
            }

            Mod.ShowGameUiMessage("Your tools are worn down!");
            return new EffectResponse(request.id, EffectStatus.Success);
        }
    }
}
