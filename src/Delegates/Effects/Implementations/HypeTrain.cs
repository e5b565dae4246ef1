using System.Collections.Generic;
using ConnectorLib.JSON;
using Restory.Data.Email;
using Restory.Data.Equipment;
using Restory.Gameplay.Common;
using Restory.Gameplay.Elements;
using Restory.Gameplay.Equipment;
using Restory.Gameplay.WorkshopRatings;
using UnityEngine;
using Mandragora.PWS;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Hype train reward. Holds the shop's clock for the effect's duration and pays out a
    /// level-scaled bundle, each piece independently try/caught:
    ///   1) posts up to five 5-star reviews named after the train's top contributors, or a
    ///      single "A happy customer" review when none could be posted
    ///   2) leaves a level-scaled amount of physical cash at the window, the same money object
    ///      Overpaid uses
    ///   3) refills every consumable tool that isn't already full
    ///   4) cleans every element on the workbench that needs it, through ElementCleaner's own
    ///      completion pipeline with the currently-selected cleaning tool
    /// Levels above <see cref="MAX_LEVEL"/> pay out as <see cref="MAX_LEVEL"/>.
    /// </summary>
    [Effect("event-hype-train", 45, true)]
    public class HypeTrain : Effect, IActiveStateSwitchRequester
    {
        /// <summary>
        /// Key under which the clock release is registered with EffectCleanup.
        /// </summary>
        private const string CLEANUP_KEY = "event-hype-train";

        /// <summary>
        /// Set only once BlockTimeSystem has returned, so a throw while blocking leaves it false
        /// and ReleaseClock does nothing.
        /// </summary>
        private bool m_holdingClock;

        public HypeTrain(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        /// <summary>
        /// Cash paid is CASH_SCALE * level * level, so 2000 at level 1 and 50000 at level 5.
        /// </summary>
        private const int CASH_SCALE = 2000;

        /// <summary>
        /// Highest level paid out; higher reported levels are clamped to this.
        /// </summary>
        private const int MAX_LEVEL = 5;

        /// <summary>
        /// Most reviews posted for one hype train, one per contributor name.
        /// </summary>
        private const int MAX_NAMED_REVIEWS = 5;

        /// <summary>
        /// Start never releases the clock itself; the hold lasts until Stop completes the cleanup
        /// key.
        /// </summary>
        public override EffectResponse Start(EffectRequest request)
        {
            if (!RS.InGameLoop)
            {
                return EffectResponse.Retry(request.id, "The shop isn't open right now.");
            }

            var details = request.sourceDetails as HypeTrainSourceDetails;
            // A missing or non-hype-train source, a missing level, or a level below 1 all count as
            // level 1. Above that the level stays unclamped here, so the log can show both the
            // reported level and the paid one.
            int level = Mathf.Max(1, details?.Level ?? 1);

            // The clock is held before any payout. Each payout catches its own errors, so one
            // failing piece still lets the rest run.
            HoldTheClock();
            int reviews = PostReviews(details);
            int cashLeft = LeaveCash(level);
            int refilled = RefillTools();
            int cleaned = CleanTheBench();

            Mod.ShowGameUiMessage(reviews > 0
                ? $"The shop goes viral! {reviews} glowing review{(reviews == 1 ? "" : "s")}."
                : "The shop goes viral!");
            Mod.Logger.LogInfo($"Hype train (reported level {level}, paid as {Mathf.Clamp(level, 1, MAX_LEVEL)}): {reviews} reviews, ¥{cashLeft} left at the window, {refilled} tools refilled, {cleaned} parts cleaned.");
            return new EffectResponse(request.id, EffectStatus.Success);
        }

        public override EffectResponse Stop(EffectRequest request)
        {
            // Completes the key that HoldTheClock registered ReleaseClock under.
            EffectCleanup.Complete(CLEANUP_KEY);
            return EffectResponse.Finished(request.id);
        }

        /// <summary>
        /// Pauses the shop's time for the length of this effect, blocking with this effect
        /// instance as the requester. m_holdingClock records whether the block was actually
        /// taken, so <see cref="ReleaseClock"/> only releases a block this effect holds.
        /// </summary>
        private void HoldTheClock()
        {
            try
            {
                var timeSystem = RS.TimeSystem;
                if (timeSystem == null)
                {
                    return;
                }

                // Registered before the block takes effect, so the clock can't be stranded frozen
                // - see EffectCleanup.
                EffectCleanup.Register(CLEANUP_KEY, ReleaseClock);

                timeSystem.BlockTimeSystem(this);
                m_holdingClock = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Releases this effect's own time-freeze block, if it holds one.
        /// </summary>
        private void ReleaseClock()
        {
            if (!m_holdingClock)
            {
                return;
            }

            // Cleared before the release call, so a second call returns early even when
            // StopBlockingTimeSystem throws.
            m_holdingClock = false;

            try
            {
                // Passes this same instance, the requester given to BlockTimeSystem.
                RS.TimeSystem?.StopBlockingTimeSystem(this);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Posts up to <see cref="MAX_NAMED_REVIEWS"/> 5-star reviews, one per distinct
        /// contributor name from the hype train's top contributions (display name, else login).
        /// Falls back to a single review from "A happy customer" when none could be posted.
        /// </summary>
        private int PostReviews(HypeTrainSourceDetails details)
        {
            var ratings = RS.Ratings;
            if (ratings == null)
            {
                return 0;
            }

            var names = new List<string>();
            try
            {
                // No details or no contributions gives an empty list, which falls through to the
                // generic review.
                foreach (var contribution in details?.TopContributions ?? new List<HypeTrainSourceDetails.Contribution>())
                {
                    // The login is used only when the display name is null. A name that is empty
                    // or whitespace skips the contributor.
                    string name = contribution?.UserName ?? contribution?.UserLogin;
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        continue;
                    }
                    names.Add(name.Trim());
                    // Stops at five names, so at most five reviews. An exception partway through
                    // keeps the names gathered so far.
                    if (names.Count >= MAX_NAMED_REVIEWS)
                    {
                        break;
                    }
                }
            }
            catch
            {
            }

            int posted = 0;
            foreach (string name in names)
            {
                try
                {
                    // The contributor name fills both the contact's name key and its address. A
                    // failed post is skipped and not counted.
                    ratings.AddReview(
                        new EmailContact { NameLocalizationKey = name, EmailAddress = name },
                        new ReviewComment(new[]
                        {
                            "The whole street is hyping this place up.",
                            "Believe the hype - every yen of it earned."
                        }),
                        5);
                    posted++;
                }
                catch
                {
                }
            }

            if (posted > 0)
            {
                return posted;
            }

            // No contributor review could be posted - still post one review under a fixed
            // generic name, so the player's rating count visibly moves either way.
            try
            {
                // Also reached when there were no names at all. Returns 1 or 0, never more.
                ratings.AddReview(
                    new EmailContact { NameLocalizationKey = "A happy customer", EmailAddress = "A happy customer" },
                    new ReviewComment(new[]
                    {
                        "The whole street is hyping this place up.",
                        "Believe the hype - every yen of it earned."
                    }),
                    5);
                return 1;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Leaves <see cref="CASH_SCALE"/> * level * level at the window, with the level clamped
        /// to <see cref="MAX_LEVEL"/>. Same window-money call as Overpaid. Returns the amount
        /// left, or 0 if the service refused.
        /// </summary>
        private int LeaveCash(int level)
        {
            try
            {
                // Level 3 pays 2000 * 3 * 3 = 18,000; a reported level 9 pays as 5, giving 50,000.
                int paidLevel = Mathf.Clamp(level, 1, MAX_LEVEL);
                int figure = CASH_SCALE * paidLevel * paidLevel;
                var cash = RS.CashMoney;
                if (cash == null)
                {
                    return 0;
                }
                // Returns the figure only when the service accepted it, so the log shows cash
                // actually placed.
                return cash.TryAddMoneyFromNpcToWindowSpace(figure) ? figure : 0;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Refills each consumable tool that is below its max uses and returns how many were
        /// refilled. Any exception returns 0.
        /// </summary>
        private int RefillTools()
        {
            try
            {
                var tools = RS.Tools;
                if (tools == null)
                {
                    return 0;
                }

                int count = 0;
                // Only consumable tools are refilled, and any tool already at its max uses is
                // skipped rather than rewritten.
                foreach (var tool in tools.AvailableTools)
                {
                    if (tool == null || !tool.IsConsumable)
                    {
                        continue;
                    }
                    if (tools.GetToolCurrentUsesLeft(tool) >= tool.MaxUses)
                    {
                        continue;
                    }
                    tools.RefillToolUses(tool);
                    count++;
                }
                return count;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Runs ElementCleaner's own completion pipeline (SetCleaningTool -> SetTarget ->
        /// CompleteCleaning -> ResetTarget) against every element on the placed device that
        /// needs cleaning, with <see cref="CleaningToolSelectionService.CurrentlySelectedTool"/>
        /// as the cleaning tool.
        /// </summary>
        private int CleanTheBench()
        {
            try
            {
                var device = RS.PlacedDevice;
                var cleaner = RS.Cleaner;
                var toolService = RS.CleaningTool;
                if (device == null || cleaner == null || toolService == null)
                {
                    return 0;
                }

                int count = 0;
                foreach (var socket in device.Device.ElementSockets)
                {
                    var element = socket.NestedElement;
                    if (element == null)
                    {
                        continue;
                    }

                    // Per-element isolation - one element throwing mid-clean shouldn't
                    // stop the rest of the bench from being cleaned.
                    try
                    {
                        if (!cleaner.IsElementNeedsCleaning(element, out CleaningProgressInPercentage _, out DirtyPixelsCount _))
                        {
                            continue;
                        }

                        // The currently selected tool is read and set again for each element.
                        cleaner.SetCleaningTool(toolService.CurrentlySelectedTool);
                        cleaner.SetTarget(element);
                        cleaner.CompleteCleaning(false);
                        cleaner.ResetTarget();
                        count++;
                    }
                    catch
                    {
                        // Clears the target after a failure, so the next element starts from a
                        // reset cleaner. A throw here is swallowed too.
                        try { cleaner.ResetTarget(); } catch { }
                    }
                }

                // Recompute the device's overall quality rating now its elements have been
                // cleaned, same as FixParts does after touching multiple parts.
                if (count > 0)
                {
                    try { device.ForceCheckQuality(); } catch { }
                }

                return count;
            }
            catch
            {
                return 0;
            }
        }
    }
}
