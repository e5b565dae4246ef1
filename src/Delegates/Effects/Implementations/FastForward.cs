/*
 * Supplies a scale of 3.0 to TimeScaleEffect, which sets it on start and restores normal speed
 * when the effect ends.
 */
namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Triple-speed for the effect's duration.
    /// </summary>
    [Effect("fast_forward", 30, "slow_motion", "fast_forward")]
    public class FastForward : TimeScaleEffect
    {
        public FastForward(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        /// <summary>
        /// Three times normal speed, the counterpart to SlowMotion's 0.25.
        /// </summary>
        protected override float Scale => 3.0f;
        protected override string StartMessage => "Everything speeds up!";
    }
}
