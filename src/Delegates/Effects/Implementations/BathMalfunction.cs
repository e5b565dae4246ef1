using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Makes the shop's ultrasonic cleaner stop working.
    ///
    /// <list type="bullet">
    /// <item>
    /// <b>Countdown running:</b> if the bath timer is counting down, it is cancelled with
    /// <c>SonicBathTimer.TryStopCountdown()</c>.
    /// </item>
    /// <item>
    /// <b>Elements inside:</b> every element in the bath is taken back out with
    /// <c>UltrasonicService.TryRetrieveAllElements()</c>.
    /// </item>
    /// </list>
    ///
    /// If neither happened, the viewer gets a Retry rather than a Success. No state is held past
    /// Start, so there is nothing to clean up.
    /// </summary>
    [Effect("bath_malfunction")]
    public class BathMalfunction : Effect
    {
        public BathMalfunction(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            if (!RS.InGameLoop)
            {
                return EffectResponse.Retry(request.id, "The shop isn't open right now.");
            }

            var timer = RS.BathTimer;
            var bath = RS.Ultrasonic;
            // Goes ahead when at least one of the two services exists; each step below checks its
            // own.
            if (timer == null && bath == null)
            {
                return EffectResponse.Retry(request.id, "The ultrasonic cleaner isn't set up yet.");
            }

            bool stoppedCountdown = false;
            // The countdown is stopped only when one is running. An idle timer counts as not
            // stopped.
            if (timer != null && timer.IsCountdown)
            {
                try
                {
                    // A throw leaves the flag false, the same as a refused stop.
                    stoppedCountdown = timer.TryStopCountdown();
                }
                catch
                {
                }
            }

            bool retrievedElements = false;
            if (bath != null)
            {
                try
                {
                    // The retrieved elements are discarded; only the returned bool counts.
                    retrievedElements = bath.TryRetrieveAllElements(out _);
                }
                catch
                {
                }
            }

            // Success needs at least one of the two steps to have worked, so an idle, empty
            // cleaner retries.
            if (!stoppedCountdown && !retrievedElements)
            {
                return EffectResponse.Retry(request.id, "The ultrasonic cleaner is empty right now.");
            }

            Mod.ShowGameUiMessage("The ultrasonic cleaner cuts out!");
            return new EffectResponse(request.id, EffectStatus.Success);
        }
    }
}
