using ConnectorLib.JSON;
using Restory.Data.Equipment;
using Restory.Gameplay.Equipment;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Top up every consumable tool that is missing uses. Anything already full is
    /// left alone, and non-consumable tools are skipped.
    /// </summary>
    [Effect("sharpen_tools")]
    public class SharpenTools : Effect
    {
        public SharpenTools(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        public override EffectResponse Start(EffectRequest request)
        {
            AvailableToolsTrackingService tools = RS.Tools;

            // Both a closed shop and a missing tool service return Retry, not a failure.
            if (tools == null || !RS.InGameLoop)
                return EffectResponse.Retry(request.id, "The shop isn't open right now.");

            int refilled = 0;

            foreach (ToolInfo candidate in tools.AvailableTools)
            {
                if (candidate == null || !candidate.IsConsumable)
                    continue;

                try
                {
                    // A tool at or over MaxUses counts as full, e.g. 5 of 5 uses is skipped, 3 of
                    // 5 is refilled.
                    if (tools.GetToolCurrentUsesLeft(candidate) >= candidate.MaxUses)
                        continue;   // already full

                    tools.RefillToolUses(candidate);
                    // Counts only refills that returned without throwing.
                    refilled++;
                }
                catch
                {
                    // Skip a tool that fails so the rest can still be refilled.
                }
            }

            // Zero covers no consumables, all full, or every refill throwing; each reports Retry
            // instead of success.
            if (refilled == 0)
                return EffectResponse.Retry(request.id, "Your tools are already in good shape.");

            Mod.ShowGameUiMessage("Your tools are as good as new!");
            return new EffectResponse(request.id, EffectStatus.Success);
        }
    }
}
