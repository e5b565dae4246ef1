/*
 * Supplies a scale of 0.25 to TimeScaleEffect, which sets it on start and restores normal speed
 * when the effect ends.
 */
namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Quarter-speed for the effect's duration.
    /// </summary>
    [Effect("slow_motion", 30, "slow_motion", "fast_forward")]
    public class SlowMotion : TimeScaleEffect
    {
        public SlowMotion(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        /// <summary>
        /// A quarter of normal speed, the counterpart to FastForward's 3.0.
        /// </summary>
        protected override float Scale => 0.25f;
        protected override string StartMessage => "Everything grinds to a crawl...";
    }
}
