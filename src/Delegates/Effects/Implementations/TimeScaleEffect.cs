using ConnectorLib.JSON;
using Restory.TimeSystems;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Shared base for the two timed time-scale effects - both drive
    /// <see cref="TimeScalingService.SetTimeScale"/> for their duration, and both register
    /// EffectCleanup.RestoreTimeScale so the normal speed is restored when they end.
    /// </summary>
    public abstract class TimeScaleEffect : Effect
    {
        /// <summary>
        /// Shared by SlowMotion and FastForward, so both register their restore under the one key.
        /// </summary>
        private const string CLEANUP_KEY = "time_scale";

        protected TimeScaleEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        protected abstract float Scale { get; }
        protected abstract string StartMessage { get; }

        /// <summary>
        /// No scale is saved before changing it. Ending the effect relies on
        /// EffectCleanup.RestoreTimeScale.
        /// </summary>
        public override EffectResponse Start(EffectRequest request)
        {
            var service = RS.TimeScaling;
            if (service == null || !RS.InGameLoop)
            {
                return EffectResponse.Retry(request.id, "The shop isn't open right now.");
            }

            // Registered before the scale takes effect, so the game can't be left fast-forwarded
            // (or in slow motion) - see EffectCleanup.
            EffectCleanup.Register(CLEANUP_KEY, EffectCleanup.RestoreTimeScale);

            // The scale comes from the subclass: 0.25 for SlowMotion or 3.0 for FastForward.
            service.SetTimeScale(Scale);
            Mod.ShowGameUiMessage(StartMessage);
            return new EffectResponse(request.id, EffectStatus.Success);
        }

        public override EffectResponse Stop(EffectRequest request)
        {
            EffectCleanup.Complete(CLEANUP_KEY);
            return EffectResponse.Finished(request.id);
        }
    }
}
