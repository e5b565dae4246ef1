/*
 * Applies five chat-triggered changes to the shop game, and each Start first checks RS.InGameLoop
 * and returns Retry whenever something it needs is missing. The two timed effects register a
 * cleanup under a fixed key in Start and complete that key in Stop, so the registered Restore or
 * Release callback is what undoes their change. The three instant effects change parts in the
 * sockets of the device on the workbench, then call ForceCheckQuality and show a count in the game
 * UI. Game calls are wrapped in try/catch so that one failing radio or part does not abort the
 * rest.
 */
using System;
using System.Collections.Generic;
using ConnectorLib.JSON;
using HarmonyLib;
using Restory.Data.Elements.Condition;
using Restory.Gameplay.Common;
using Restory.Gameplay.Devices;
using Restory.Gameplay.Elements;
using Restory.Gameplay.Equipment;
using Restory.Gameplay.InteractiveObjects;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("radio_silence", 60)]
    public class RadioSilence : Effect
    {
        /// <summary>
        /// Register in Start and Complete in Stop must use this same string, or Stop would not
        /// reach the Restore callback.
        /// </summary>
        private const string CLEANUP_KEY = "radio_silence";

        /// <summary>
        /// Holds the radios this run turned off and locked; Start fills it, Tick re-mutes them and
        /// Restore switches them back on and empties it.
        /// </summary>
        private readonly List<RadioFunctionalObject> m_silenced = new List<RadioFunctionalObject>();

        public RadioSilence(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        public override EffectResponse Start(EffectRequest request)
        {
            if (!RS.InGameLoop)
                return EffectResponse.Retry(request.id, "The shop isn't open right now.");

            // Drops radios left over from an earlier run so that Tick and Restore only touch
            // radios silenced by this Start.
            m_silenced.Clear();

            foreach (RadioFunctionalObject radio in RS.Radios)
            {
                // Radios that are already off are never recorded, so Restore cannot switch on a
                // radio the player had turned off.
                if (radio == null || !radio.IsPlaying)
                    continue;

                try
                {
                    InteractiveObject toggle = Toggle(radio);
                    if (toggle == null)
                        continue;

                    // Activate acts as a switch on the radio, and the IsPlaying check that follows
                    // confirms it really went quiet before the toggle is locked.
                    toggle.Activate();

                    //only count radios that actually went quiet
                    if (radio.IsPlaying)
                        continue;

                    //lock the toggle so the radio can't be switched back on until the effect ends
                    toggle.IsActivatable = false;

                    // Only radios that were confirmed quiet and locked are recorded; a toggle that
                    // did not silence its radio stays unlocked and is ignored from then on.
                    m_silenced.Add(radio);
                }
                catch
                {
                    //ignore
                }
            }

            // When nothing went quiet, no cleanup is registered, so a Retry here leaves no pending
            // Restore behind.
            if (m_silenced.Count == 0)
                return EffectResponse.Retry(request.id, "The radio isn't playing right now.");

            // Registering only after at least one radio was silenced ties Stop's Complete call to
            // a list that is never empty at that point.
            EffectCleanup.Register(CLEANUP_KEY, Restore);

            Mod.ShowGameUiMessage("The radio cuts out...");
            return new EffectResponse(request.id, EffectStatus.Success);
        }

        /// <summary>
        /// Returning null below keeps the effect running, so this loop repeats for as long as the
        /// effect is active.
        /// </summary>
        public override EffectResponse Tick(EffectRequest request)
        {
            //keep quieting any silenced radio that started playing again
            try
            {
                // Only recorded radios are checked, so other radios that start playing are left
                // alone.
                foreach (RadioFunctionalObject radio in m_silenced)
                {
                    if (radio == null || !radio.IsPlaying)
                        continue;

                    InteractiveObject toggle = Toggle(radio);
                    if (toggle == null)
                        continue;

                    //they're locked non-interactable while quiet, so unlock briefly just to mute
                    //them again, then put the lock back
                    bool wasActivatable = toggle.IsActivatable;
                    // The toggle is made activatable just long enough to call Activate, and the
                    // finally block puts the lock back even if Activate throws.
                    toggle.IsActivatable = true;
                    try
                    {
                        toggle.Activate();
                    }
                    finally
                    {
                        toggle.IsActivatable = wasActivatable;
                    }
                }
            }
            catch
            {
                //ignore
            }

            //this effect ends when its duration's up
            return null;
        }

        public override EffectResponse Stop(EffectRequest request)
        {
            // Completing the key is what hands teardown to the Restore callback registered in
            // Start.
            EffectCleanup.Complete(CLEANUP_KEY);
            return EffectResponse.Finished(request.id);
        }

        /// <summary>
        /// Unlocks every recorded radio that still exists and switches back on the ones that are
        /// still quiet, then empties the list, so a second call does nothing.
        /// </summary>
        private void Restore()
        {
            foreach (RadioFunctionalObject radio in m_silenced)
            {
                if (radio == null)
                    continue;

                try
                {
                    InteractiveObject toggle = Toggle(radio);
                    if (toggle == null)
                        continue;

                    // The lock is lifted before Activate, matching Tick, where Activate is only
                    // called while IsActivatable is true.
                    toggle.IsActivatable = true;

                    //switch it back on unless it's already playing
                    if (!radio.IsPlaying)
                        toggle.Activate();
                }
                catch
                {
                    //ignore
                }
            }

            m_silenced.Clear();
        }

        /// <summary>
        /// Looks for the toggle on the radio object first and falls back to its children, returning
        /// null when neither has one; callers skip that radio.
        /// </summary>
        private static InteractiveObject Toggle(RadioFunctionalObject radio)
        {
            InteractiveObject toggle = radio.GetComponent<InteractiveObject>();
            return toggle != null ? toggle : radio.GetComponentInChildren<InteractiveObject>();
        }
    }

    /// <summary>
    /// Passes itself as the requester to both BlockWindow and UnblockWindow, so the same instance
    /// that blocked the shutters is the one that releases them.
    /// </summary>
    [Effect("jammed_shutters", 45)]
    public class JammedShutters : Effect, IActiveStateSwitchRequester
    {
        private const string CLEANUP_KEY = "jammed_shutters";

        public JammedShutters(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        public override EffectResponse Start(EffectRequest request)
        {
            if (!RS.InGameLoop)
                return EffectResponse.Retry(request.id, "The shop isn't open right now.");

            WindowShuttersStoreInteractiveItem shutters = RS.Shutters;
            if (shutters == null)
                return EffectResponse.Retry(request.id, "The shutters aren't reachable right now.");

            bool wasOpen;
            try
            {
                // wasOpen only picks the wording of the message; if reading it throws, the "stuck
                // closed" text is used.
                wasOpen = shutters.IsWindowOpen;
            }
            catch
            {
                wasOpen = false;
            }

            //register a release so the block is let go when the effect ends
            EffectCleanup.Register(CLEANUP_KEY, Release);

            // The release is registered before blocking, so even if BlockWindow throws, Stop still
            // runs an UnblockWindow attempt.
            shutters.BlockWindow(this);

            Mod.ShowGameUiMessage(wasOpen
                ? "The shutter lever jams - you're stuck open!"
                : "The shutter lever jams - you're stuck closed!");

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
                // Shutters are looked up again at release time, so if they are gone by then the ?.
                // skips the call, and any exception is swallowed.
                RS.Shutters?.UnblockWindow(this);
            }
            catch
            {
                //ignore
            }
        }
    }

    /// <summary>
    /// An instant effect with no Stop or Tick: it cleans every dirty part once and finishes.
    /// </summary>
    [Effect("full_clean")]
    public class FullClean : Effect
    {
        public FullClean(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        public override EffectResponse Start(EffectRequest request)
        {
            if (!RS.InGameLoop)
                return EffectResponse.Retry(request.id, "The shop isn't open right now.");

            DeviceContainer device = RS.PlacedDevice;
            if (device == null)
                return EffectResponse.Retry(request.id, "There's nothing on the workbench to clean.");

            ElementCleaner cleaner = RS.Cleaner;
            CleaningToolSelectionService toolSelection = RS.CleaningTool;
            // The cleaner and the tool selection are both needed, because each clean uses the tool
            // that is currently selected.
            if (cleaner == null || toolSelection == null)
                return EffectResponse.Retry(request.id, "The cleaning tools aren't ready yet.");

            int cleaned = 0;
            // The count comes back through ref, because TryCleanElements only increments it after
            // a clean finishes without throwing.
            TryCleanElements(device.Device, cleaner, toolSelection, ref cleaned);

            // With nothing cleaned, no quality refresh or message happens and the request can be
            // retried.
            if (cleaned == 0)
                return EffectResponse.Retry(request.id, "Nothing on the bench needs cleaning.");

            //refresh the device's overall state
            try
            {
                device.ForceCheckQuality();
            }
            catch
            {
                //ignore
            }

            // The suffix is empty only for a count of one, so 1 gives "1 part" and 3 gives "3
            // parts".
            Mod.ShowGameUiMessage($"Spotless! {cleaned} part{(cleaned == 1 ? "" : "s")} cleaned.");
            return new EffectResponse(request.id, EffectStatus.Success);
        }

        //cleans the dirty parts sitting in the device's sockets
        private static void TryCleanElements(DeviceBase device, ElementCleaner cleaner, CleaningToolSelectionService toolSelection, ref int cleaned)
        {
            // Only elements sitting directly in the device's sockets are visited; empty sockets
            // are skipped.
            foreach (ElementSocket socket in device.ElementSockets)
            {
                ElementBase element = socket.NestedElement;
                if (element == null)
                    continue;

                try
                {
                    if (!cleaner.IsElementNeedsCleaning(element, out _, out _))
                        continue;

                    // Tool, target, completion and reset run in this order for each part, and
                    // cleaned rises only after all four succeed.
                    cleaner.SetCleaningTool(toolSelection.CurrentlySelectedTool);
                    cleaner.SetTarget(element);
                    cleaner.CompleteCleaning(false);
                    cleaner.ResetTarget();
                    cleaned++;
                }
                catch
                {
                    try
                    {
                        // On failure the target is still reset so the cleaner does not keep
                        // pointing at the bad part; the inner catch keeps a reset failure from
                        // ending the loop.
                        cleaner.ResetTarget();
                    }
                    catch
                    {
                        //ignore
                    }
                }
            }
        }
    }

    [Effect("make_dirty")]
    public class MakeDirty : Effect
    {
        public MakeDirty(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        public override EffectResponse Start(EffectRequest request)
        {
            if (!RS.InGameLoop)
                return EffectResponse.Retry(request.id, "The shop isn't open right now.");

            DeviceContainer device = RS.PlacedDevice;
            if (device == null)
                return EffectResponse.Retry(request.id, "There's nothing on the workbench to dirty.");

            ElementService elements = RS.Elements;
            DefaultElementConditions conditions = RS.DefaultConditions;
            ElementDirtMaskPresetSelectionService dirtPresets = RS.DirtPresets;
            // Needs the element service, the default conditions and the dirt presets, because each
            // dirtied part gets a newly built ElementData.
            if (elements == null || conditions == null || dirtPresets == null)
                return EffectResponse.Retry(request.id, "The workbench isn't ready yet.");

            int dirtied = 0;
            TryDirtyElements(device.Device, elements, conditions, dirtPresets, ref dirtied);

            // Zero means every socketed part was already dirty, had no preset or threw, so there
            // is nothing to refresh.
            if (dirtied == 0)
                return EffectResponse.Retry(request.id, "Everything on the bench is already filthy.");

            //roll the device's overall state up so its quality reflects what just got dirty
            try
            {
                device.ForceCheckQuality();
            }
            catch
            {
                //ignore
            }

            Mod.ShowGameUiMessage($"Filthy! {dirtied} part{(dirtied == 1 ? "" : "s")} got dirty.");
            return new EffectResponse(request.id, EffectStatus.Success);
        }

        //dirties the parts sitting in the device's sockets
        private static void TryDirtyElements(DeviceBase device, ElementService elements, DefaultElementConditions conditions, ElementDirtMaskPresetSelectionService presets, ref int dirtied)
        {
            foreach (ElementSocket socket in device.ElementSockets)
            {
                ElementBase element = socket.NestedElement;
                if (element == null)
                    continue;

                try
                {
                    //already dirty - nothing to do
                    if (element.ConditionHandler.ElementData.Condition is DirtyElementCondition)
                        continue;

                    //skip parts without a dirt mask preset for their material
                    if (!presets.TryToGetDirtMaskCreationPreset(element.Info.ElementMaterialType, out Restory.Gameplay.TextureMasks.MaskPresetInfoBase dirtPreset, true))
                        continue;

                    // Keeps the part's own Info but swaps in the shared dirty condition, the
                    // device's generated dirt mask texture size and the preset found for the
                    // part's material.
                    ElementData data = new ElementData
                    {
                        Info = element.Info,
                        Condition = conditions.DirtyElementCondition,
                        DirtMaskTextureSize = device.Info.GeneratedDirtMaskTextureSize,
                        DirtMaskPresetOverride = dirtPreset
                    };

                    elements.ApplyElementCondition(element, data, false);
                    // Counted only after ApplyElementCondition returns; a throw goes to the catch
                    // and is not counted.
                    dirtied++;
                }
                catch
                {
                    //one bad element shouldn't sink the whole effect
                }
            }
        }
    }

    /// <summary>
    /// Damages up to MAX_BROKEN randomly chosen parts that are not yet damaged, then refreshes the
    /// device's quality.
    /// </summary>
    [Effect("break_parts")]
    public class BreakParts : Effect
    {
        /// <summary>
        /// Upper bound on parts damaged per request; fewer are damaged when fewer candidates exist
        /// or when some calls throw.
        /// </summary>
        private const int MAX_BROKEN = 2;

        public BreakParts(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        public override EffectResponse Start(EffectRequest request)
        {
            if (!RS.InGameLoop)
                return EffectResponse.Retry(request.id, "The shop isn't open right now.");

            DeviceContainer device = RS.PlacedDevice;
            if (device == null)
                return EffectResponse.Retry(request.id, "There's nothing on the workbench to break.");

            DefaultElementConditions conditions = RS.DefaultConditions;
            if (conditions == null)
                return EffectResponse.Retry(request.id, "The workbench isn't ready yet.");

            //only installed parts that aren't already broken
            List<ElementBase> candidates = new List<ElementBase>();
            CollectIntactElements(device.Device, candidates);

            if (candidates.Count == 0)
                return EffectResponse.Retry(request.id, "Everything on the bench is already broken.");

            int broken = 0;

            // Stops after MAX_BROKEN tries or when candidates run out: with 5 candidates it makes
            // 2 tries, with 1 candidate it makes 1.
            for (int i = 0; i < MAX_BROKEN && candidates.Count > 0; i++)
            {
                // The integer overload of Random.Range excludes its maximum, so the index stays
                // within 0..Count-1, and RemoveAt keeps a part from being picked twice.
                int index = UnityEngine.Random.Range(0, candidates.Count);
                ElementBase element = candidates[index];
                candidates.RemoveAt(index);

                try
                {
                    // A part that throws still uses up one of the tries, so with 3 candidates and
                    // a failing first pick, only one more part is tried.
                    element.ConditionHandler.MakeElementDamaged(conditions.DamagedElementCondition);
                    broken++;
                }
                catch
                {
                    //keep trying the others
                }
            }

            // Candidates existed but every try threw, so the request is retried without a message.
            if (broken == 0)
                return EffectResponse.Retry(request.id, "Nothing on the bench could be broken right now.");

            //roll the device's overall state up now
            try
            {
                device.ForceCheckQuality();
            }
            catch
            {
                //ignore
            }

            Mod.ShowGameUiMessage($"Something snapped! {broken} part{(broken == 1 ? "" : "s")} broken.");
            return new EffectResponse(request.id, EffectStatus.Success);
        }

        //the parts sitting in the device's sockets
        private static void CollectIntactElements(DeviceBase device, List<ElementBase> candidates)
        {
            // Collects socketed parts whose current condition is not DamagedElementCondition; a
            // part whose condition cannot be read is left out.
            foreach (ElementSocket socket in device.ElementSockets)
            {
                ElementBase element = socket.NestedElement;
                if (element == null)
                    continue;

                try
                {
                    //already broken - nothing to do
                    if (element.ConditionHandler.ElementData.Condition is DamagedElementCondition)
                        continue;

                    // The candidate list is owned by the caller, which removes entries as it picks
                    // them.
                    candidates.Add(element);
                }
                catch
                {
                    //ignore
                }
            }
        }
    }
}
