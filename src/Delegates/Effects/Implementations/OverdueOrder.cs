using System;
using ConnectorLib.JSON;
using Restory.Gameplay.EmailSystems;
using Restory.Gameplay.WorkOrders.EmailOrders;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Makes one tracked email order due immediately. Among the orders whose device has been
    /// delivered to the store, picks the one with the fewest days left (more than zero) and sets
    /// its <c>NumberDaysToComplete</c> to the days already elapsed since delivery.
    /// </summary>
    [Effect("overdue_order")]
    public class OverdueOrder : Effect
    {
        public OverdueOrder(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            if (!RS.InGameLoop)
            {
                return EffectResponse.Retry(request.id, "The shop isn't open right now.");
            }

            var service = RS.EmailOrders;
            if (service == null || RS.Calendar == null)
            {
                return EffectResponse.Retry(request.id, "The order system isn't ready yet.");
            }

            // One "now" is read for both the search and the update, so the chosen remaining days
            // and the new deadline agree.
            var now = RS.Calendar.CurrentDateTime;

            // Find whichever tracked order has the soonest *positive* remaining deadline still
            // left - orders with zero or fewer days left are already due and are skipped.
            TrackedEmailOrder target = null;
            int bestRemaining = int.MaxValue;
            foreach (var tracked in service.TrackedOrders)
            {
                var order = tracked?.Order;
                // An order whose delivery time is DateTime.MaxValue is skipped as not delivered.
                if (order == null || order.DeviceDeliveredToStoreDateTime == DateTime.MaxValue)
                {
                    continue;
                }

                // TimeSpan.Days counts whole days and drops the rest, so 2 days 23 hours counts as
                // 2.
                int daysElapsed = (now - order.DeviceDeliveredToStoreDateTime).Days;
                int remaining = order.NumberDaysToComplete - daysElapsed;
                // The strict comparison keeps the first order seen when two have the same days
                // left.
                if (remaining > 0 && remaining < bestRemaining)
                {
                    bestRemaining = remaining;
                    target = tracked;
                }
            }

            var targetOrder = target?.Order;
            if (targetOrder == null)
            {
                return EffectResponse.Retry(request.id, "There are no orders with time left on them.");
            }

            // Making the deadline equal the days elapsed leaves exactly 0 remaining. An order
            // delivered 3 days ago with 5 allowed had 2 left and now has 0.
            targetOrder.NumberDaysToComplete = (now - targetOrder.DeviceDeliveredToStoreDateTime).Days;
            Mod.ShowGameUiMessage("Time's up! An order just came due.");
            return new EffectResponse(request.id, EffectStatus.Success);
        }
    }
}
