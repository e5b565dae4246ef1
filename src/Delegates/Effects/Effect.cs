using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects
{
    /// <summary>
    /// One effect that viewers can buy. The Scheduler calls Start once, and for a timed effect
    /// Tick every frame and Stop when its duration is up, all on the main thread.
    /// </summary>
    public abstract class Effect
    {
        protected Effect(PriroTiaMod mod, NetworkClient client)
        {
            Mod = mod;
            Client = client;
        }

        public PriroTiaMod Mod { get; }
        public NetworkClient Client { get; }

        public abstract EffectResponse Start(EffectRequest request);

        /// <summary>A response returned here is sent to the app; null sends nothing.</summary>
        public virtual EffectResponse Tick(EffectRequest request)
        {
            return null;
        }

        public virtual EffectResponse Stop(EffectRequest request)
        {
            return EffectResponse.Finished(request.id);
        }
    }
}
