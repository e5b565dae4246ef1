using ConnectorLib.JSON;
using Restory.Gameplay.Inventory;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Pays the player a fixed tip straight into the <see cref="Wallet"/>. Applied instantly,
    /// with nothing to hold onto or undo.
    /// </summary>
    [Effect("tip_jar")]
    public class TipJar : Effect
    {
        /// <summary>
        /// Added whole on each run. The message groups the digits, showing ¥2,000.
        /// </summary>
        private const int AMOUNT = 2000;

        public TipJar(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            var wallet = RS.Wallet;
            if (wallet == null || !RS.InGameLoop)
            {
                return EffectResponse.Retry(request.id, "The shop isn't open right now.");
            }

            // A refused add returns Retry and shows no message.
            if (!wallet.TryToAdd(AMOUNT))
            {
                return EffectResponse.Retry(request.id, "The till wouldn't take that right now.");
            }

            Mod.ShowGameUiMessage($"Tip Jar! +¥{AMOUNT:N0}");
            return new EffectResponse(request.id, EffectStatus.Success);
        }
    }
}
