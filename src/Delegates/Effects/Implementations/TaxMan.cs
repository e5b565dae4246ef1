using ConnectorLib.JSON;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Takes a share out of the till, the same shape as TipJar only subtracting. Takes 25% of
    /// the wallet rather than a fixed amount, so it scales with the shop's progress. Retries
    /// when the share would be too small to be worth taking.
    /// </summary>
    [Effect("tax_man")]
    public class TaxMan : Effect
    {
        private const float SHARE = 0.25f;
        private const int MINIMUM_WORTH_TAKING = 100;

        public TaxMan(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            var wallet = RS.Wallet;
            if (wallet == null || !RS.InGameLoop)
            {
                return EffectResponse.Retry(request.id, "The shop isn't open right now.");
            }

            // Floors a quarter of the wallet: 1,000 gives 250, and 1,003 also gives 250.
            int toTake = Mathf.FloorToInt(wallet.MoneyAvailable * SHARE);
            // With a floor of 100, any wallet under 400 retries; 399 gives 99.
            if (toTake < MINIMUM_WORTH_TAKING)
            {
                return EffectResponse.Retry(request.id, "There's barely anything in the till to take.");
            }

            // The message appears only when the wallet reports the removal as done.
            if (!wallet.TryToRemove(toTake, false))
            {
                return EffectResponse.Retry(request.id, "The till wouldn't open right now.");
            }

            Mod.ShowGameUiMessage($"Tax Man! -¥{toTake:N0}");
            return new EffectResponse(request.id, EffectStatus.Success);
        }
    }
}
