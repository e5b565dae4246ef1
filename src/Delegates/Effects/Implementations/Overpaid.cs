using ConnectorLib.JSON;
using Restory.Gameplay.MoneyCash;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Leaves physical cash on the customer's side of the counter for the player to go and pick up,
    /// through <c>CashMoneyService.TryAddMoneyFromNpcToWindowSpace</c>. Retries if the service
    /// refuses to place the money.
    /// </summary>
    [Effect("overpaid")]
    public class Overpaid : Effect
    {
        /// <summary>
        /// Left as physical cash at the window rather than put into the wallet the way TipJar pays.
        /// </summary>
        private const int AMOUNT = 5000;

        public Overpaid(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            var cash = RS.CashMoney;
            if (cash == null || !RS.InGameLoop)
            {
                return EffectResponse.Retry(request.id, "The shop isn't open right now.");
            }

            // A refusal from the service returns Retry with no message, so viewers aren't told
            // cash arrived.
            if (!cash.TryAddMoneyFromNpcToWindowSpace(AMOUNT))
            {
                return EffectResponse.Retry(request.id, "There's nowhere at the window to leave it right now.");
            }

            Mod.ShowGameUiMessage($"Someone overpaid! ¥{AMOUNT:N0} at the window");
            return new EffectResponse(request.id, EffectStatus.Success);
        }
    }
}
