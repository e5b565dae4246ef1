using ConnectorLib.JSON;
using Restory.Gameplay.Common;
using Restory.Gameplay.TimeSystems;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Pauses the shop's clock for the effect's duration, so the player can take as long as they
    /// want. Blocks the <see cref="TimeSystem"/> with this effect instance as the requester, the
    /// same way <see cref="HypeTrain"/> does, and releases that block when the effect ends.
    /// </summary>
    [Effect("frozen_clock", 60)]
    public class FrozenClock : Effect, IActiveStateSwitchRequester
    {
        /// <summary>
        /// Key under which Release is registered and which Stop later completes.
        /// </summary>
        private const string CLEANUP_KEY = "frozen_clock";

        public FrozenClock(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        /// <summary>
        /// Unlike HypeTrain, no flag records the block. Release calls StopBlockingTimeSystem
        /// whenever a time system exists.
        /// </summary>
        public override EffectResponse Start(EffectRequest request)
        {
            var timeSystem = RS.TimeSystem;
            if (timeSystem == null || !RS.InGameLoop)
            {
                return EffectResponse.Retry(request.id, "The shop isn't open right now.");
            }

            // Registered before the block takes effect, so the clock can't be left frozen - see
            // EffectCleanup.
            EffectCleanup.Register(CLEANUP_KEY, Release);

            // This instance is the requester, and Release passes the same instance to lift the
            // block.
            timeSystem.BlockTimeSystem(this);
            Mod.ShowGameUiMessage("The clock stops. Take your time.");
            return new EffectResponse(request.id, EffectStatus.Success);
        }

        public override EffectResponse Stop(EffectRequest request)
        {
            EffectCleanup.Complete(CLEANUP_KEY);
            return EffectResponse.Finished(request.id);
        }

        private void Release()
        {
            try
            {
                // A missing time system or a throw is ignored so cleanup can finish.
                RS.TimeSystem?.StopBlockingTimeSystem(this);
            }
            catch
            {
            }
        }
    }
}
