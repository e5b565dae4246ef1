/*
 * Seizes the rotation controller of the device on the workbench while the effect runs, and undoes
 * that through a cleanup entry keyed by name. Start checks the game loop, the placed device and
 * the controller in that order, and answers Retry at the first one missing. Stop passes the same
 * key to EffectCleanup.Complete.
 */
using ConnectorLib.JSON;
using Restory.Gameplay.Disassemble;
using Zenject;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Seize up the active device's rotation wheel for the effect's duration.
    /// </summary>
    [Effect("rotation_lock", 30f)]
    public class RotationLock : Effect
    {
        private const string CLEANUP_KEY = "rotation_lock";

        public RotationLock(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        public override EffectResponse Start(EffectRequest request)
        {
            if (!RS.InGameLoop)
                return EffectResponse.Retry(request.id, "The shop isn't open right now.");

            if (RS.PlacedDevice == null)
                return EffectResponse.Retry(request.id, "There's nothing on the workbench to seize up.");

            DisassembleRotationController rotation = RS.Rotation;

            if (rotation == null)
                return EffectResponse.Retry(request.id, "The workbench isn't ready yet.");

            // Release is registered before the lock is set, so the lock is never on without a
            // release step registered for it.
            EffectCleanup.Register(CLEANUP_KEY, Release);
            rotation.Blocked = true;

            Mod.ShowGameUiMessage("It won't budge!");
            return new EffectResponse(request.id, EffectStatus.Success);
        }

        public override EffectResponse Stop(EffectRequest request)
        {
            EffectCleanup.Complete(CLEANUP_KEY);
            return EffectResponse.Finished(request.id, null);
        }

        /// <summary>Guarded separately, since Stop must complete even when this throws.</summary>
        private void Release()
        {
            try
            {
                // The controller is read again here rather than kept from Start, and a null one is
                // left alone.
                DisassembleRotationController rotation = RS.Rotation;

                if (rotation != null)
                    rotation.Blocked = false;
            }
            catch
            {
                // Nothing sensible to do for an effect that is already ending.
            }
        }
    }
}
