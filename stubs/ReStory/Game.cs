// Stand-ins for the game ReStory's own types: only the members that PriroTia calls. Each service
// keeps the state those members read and write, and writes one console line when it changes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Restory.Data.Elements.Condition;
using Restory.Data.Email;
using Restory.Data.Equipment;
using Restory.Gameplay.Common;
using Restory.Gameplay.Devices;
using Restory.Gameplay.Elements;
using Restory.Gameplay.EmailSystems;
using Restory.Gameplay.TextureMasks;
using Mandragora.PWS;
using UnityEngine;

namespace ReStory
{
    internal static class Report
    {
        /// <summary>Set while Shop.Open builds the shop, whose first values are no change.</summary>
        internal static bool Muted;

        /// <summary>One console line for a change of state; nothing when the value is the same.</summary>
        internal static void Change(string what, object before, object after)
        {
            if (!Muted && !Equals(before, after))
            {
                Console.WriteLine($"[ReStory] {what} {Format(before)} -> {Format(after)}");
            }
        }

        private static string Format(object value)
        {
            return value is IFormattable number && !(value is Enum)
                ? number.ToString("#,0.##", CultureInfo.InvariantCulture)
                : value?.ToString() ?? "none";
        }
    }
}

namespace ReStory
{
    /// <summary>The requesters that block one thing; it is blocked while any of them is left.</summary>
    internal class Blockers
    {
        private readonly HashSet<IActiveStateSwitchRequester> m_requesters = new HashSet<IActiveStateSwitchRequester>();
        private readonly string m_what, m_free, m_blocked;

        internal Blockers(string what, string free, string blocked)
        {
            m_what = what;
            m_free = free;
            m_blocked = blocked;
        }

        internal bool Any => m_requesters.Count > 0;

        internal void Set(IActiveStateSwitchRequester requester, bool blocking)
        {
            bool was = Any;
            if (blocking)
            {
                m_requesters.Add(requester);
            }
            else
            {
                m_requesters.Remove(requester);
            }

            Report.Change(m_what, was ? m_blocked : m_free, Any ? m_blocked : m_free);
        }
    }
}

namespace Restory.Gameplay.Common
{
    /// <summary>Whoever blocks a system passes itself, and only that requester lifts its block.</summary>
    public interface IActiveStateSwitchRequester
    {
    }
}

namespace Restory.Gameplay.Inventory
{
    public class Wallet : MonoBehaviour
    {
        private int m_money;

        public int MoneyAvailable
        {
            get => m_money;
            internal set
            {
                ReStory.Report.Change("wallet", m_money, value);
                m_money = value;
            }
        }

        public bool TryToAdd(int amount)
        {
            if (amount <= 0)
            {
                return false;
            }

            MoneyAvailable += amount;
            return true;
        }

        /// <summary>Refused when the wallet holds less than the amount, unless debt is allowed.</summary>
        public bool TryToRemove(int amount, bool allowDebt)
        {
            if (amount <= 0 || (!allowDebt && amount > m_money))
            {
                return false;
            }

            MoneyAvailable -= amount;
            return true;
        }
    }
}

namespace Restory.Gameplay.MoneyCash
{
    public class CashMoneyService : MonoBehaviour
    {
        /// <summary>Physical cash lying at the window, waiting for the player to pick it up.</summary>
        public int CashAtWindow { get; private set; }

        public bool TryAddMoneyFromNpcToWindowSpace(int amount)
        {
            if (amount <= 0)
            {
                return false;
            }

            ReStory.Report.Change("cash at the window", CashAtWindow, CashAtWindow + amount);
            CashAtWindow += amount;
            return true;
        }
    }
}

namespace Restory.TimeSystems
{
    public class TimeScalingService : MonoBehaviour
    {
        public void SetTimeScale(float scale)
        {
            ReStory.Report.Change("time scale", Time.timeScale, scale);
            Time.timeScale = scale;
        }

        public void ResetTimeScaleToDefault()
        {
            SetTimeScale(1f);
        }
    }
}

namespace Restory.Data.Equipment
{
    public class ToolInfo
    {
        public string Name;
        public bool IsConsumable;
        public float MaxUses;
    }
}

namespace Restory.Gameplay.Equipment
{
    public class AvailableToolsTrackingService : MonoBehaviour
    {
        private readonly Dictionary<ToolInfo, float> m_usesLeft = new Dictionary<ToolInfo, float>();

        public List<ToolInfo> AvailableTools { get; } = new List<ToolInfo>();

        internal void Add(ToolInfo tool, float usesLeft)
        {
            AvailableTools.Add(tool);
            m_usesLeft[tool] = usesLeft;
        }

        /// <summary>A tool that isn't consumable never runs out.</summary>
        public float GetToolCurrentUsesLeft(ToolInfo tool)
        {
            return tool.IsConsumable ? m_usesLeft[tool] : float.PositiveInfinity;
        }

        public bool SetToolCurrentUsesLeft(ToolInfo tool, float usesLeft)
        {
            if (!tool.IsConsumable || !m_usesLeft.ContainsKey(tool) || usesLeft < 0f)
            {
                return false;
            }

            ReStory.Report.Change($"{tool.Name} uses left", m_usesLeft[tool], usesLeft);
            m_usesLeft[tool] = usesLeft;
            return true;
        }

        public void RefillToolUses(ToolInfo tool)
        {
            SetToolCurrentUsesLeft(tool, tool.MaxUses);
        }
    }

    public class CleaningToolSelectionService : MonoBehaviour
    {
        public ToolInfo CurrentlySelectedTool { get; internal set; }
    }

    /// <summary>Cleans one target part at a time with the tool it was given.</summary>
    public class ElementCleaner : MonoBehaviour
    {
        private ToolInfo m_tool;
        private ElementBase m_target;

        public bool IsElementNeedsCleaning(ElementBase element, out CleaningProgressInPercentage progress, out DirtyPixelsCount dirtyPixels)
        {
            ElementData data = element.ConditionHandler.ElementData;
            bool dirty = data.Condition is DirtyElementCondition;
            progress = new CleaningProgressInPercentage(dirty ? 0f : 100f);
            dirtyPixels = new DirtyPixelsCount(dirty ? data.DirtMaskTextureSize * data.DirtMaskTextureSize : 0);
            return dirty;
        }

        public void SetCleaningTool(ToolInfo tool) => m_tool = tool;
        public void SetTarget(ElementBase element) => m_target = element;
        public void ResetTarget() => m_target = null;

        /// <summary>Finishes cleaning the target: its dirt is gone and it is in perfect condition.</summary>
        public void CompleteCleaning(bool playEffects)
        {
            if (m_tool == null || m_target == null)
            {
                throw new InvalidOperationException("The cleaner needs a tool and a target.");
            }

            m_target.ConditionHandler.UpdateCondition(new PerfectElementCondition());
        }
    }

    public class WindowShuttersStoreInteractiveItem : MonoBehaviour
    {
        private readonly ReStory.Blockers m_blockers = new ReStory.Blockers("shutters", "free", "jammed");

        public bool IsWindowOpen { get; internal set; }
        public bool IsBlocked => m_blockers.Any;

        public void BlockWindow(IActiveStateSwitchRequester requester) => m_blockers.Set(requester, true);
        public void UnblockWindow(IActiveStateSwitchRequester requester) => m_blockers.Set(requester, false);
    }
}

namespace Restory.Gameplay.Equipment.TableLamps
{
    public class TableLamp : MonoBehaviour
    {
        private bool m_on;

        public bool IsOn
        {
            get => m_on;
            set
            {
                ReStory.Report.Change(gameObject.name, m_on ? "on" : "off", value ? "on" : "off");
                m_on = value;
            }
        }
    }
}

namespace Restory.Gameplay.Equipment.Ultrasonic
{
    public class UltrasonicService : MonoBehaviour
    {
        public List<ElementBase> ElementsInside { get; } = new List<ElementBase>();

        public bool TryRetrieveAllElements(out List<ElementBase> elements)
        {
            elements = new List<ElementBase>(ElementsInside);
            if (elements.Count == 0)
            {
                return false;
            }

            ReStory.Report.Change("parts in the ultrasonic bath", elements.Count, 0);
            ElementsInside.Clear();
            return true;
        }
    }
}

namespace VertExAddons.PWSMechanic
{
    public class SonicBathTimer : MonoBehaviour
    {
        public float SecondsLeft { get; internal set; }
        public bool IsCountdown => SecondsLeft > 0f;

        public bool TryStopCountdown()
        {
            if (!IsCountdown)
            {
                return false;
            }

            ReStory.Report.Change("bath countdown", "running", "stopped");
            SecondsLeft = 0f;
            return true;
        }
    }
}

namespace Mandragora.PWS
{
    public struct CleaningProgressInPercentage
    {
        public float Value;

        public CleaningProgressInPercentage(float value) => Value = value;
    }

    public struct DirtyPixelsCount
    {
        public int Value;

        public DirtyPixelsCount(int value) => Value = value;
    }
}

namespace Restory.Gameplay.TextureMasks
{
    public class MaskPresetInfoBase
    {
        public string Name;
    }
}

namespace Restory.Data.Elements.Condition
{
    public abstract class ElementCondition
    {
        public override string ToString() => GetType().Name.Replace("ElementCondition", "").ToLowerInvariant();
    }

    public class PerfectElementCondition : ElementCondition
    {
    }

    public class DirtyElementCondition : ElementCondition
    {
    }

    public class DamagedElementCondition : ElementCondition
    {
    }

    /// <summary>The game's shared condition instances, bound in the scene's container.</summary>
    public class DefaultElementConditions
    {
        public PerfectElementCondition PerfectElementCondition { get; } = new PerfectElementCondition();
        public DirtyElementCondition DirtyElementCondition { get; } = new DirtyElementCondition();
        public DamagedElementCondition DamagedElementCondition { get; } = new DamagedElementCondition();
    }
}

namespace Restory.Gameplay.Elements
{
    public enum ElementMaterialType
    {
        Plastic,
        Metal,
        Glass
    }

    public class ElementInfo
    {
        public string Name;
        public ElementMaterialType ElementMaterialType;
    }

    public class ElementData
    {
        public ElementInfo Info;
        public ElementCondition Condition;
        public int DirtMaskTextureSize;
        public MaskPresetInfoBase DirtMaskPresetOverride;
    }

    public class ElementConditionHandler
    {
        private ElementData m_data;

        internal ElementConditionHandler(ElementData data)
        {
            m_data = data;
        }

        public ElementData ElementData
        {
            get => m_data;
            internal set
            {
                ReStory.Report.Change($"{m_data.Info.Name} condition", m_data.Condition, value.Condition);
                m_data = value;
            }
        }

        public void UpdateCondition(ElementCondition condition)
        {
            ElementData = new ElementData { Info = m_data.Info, Condition = condition, DirtMaskTextureSize = m_data.DirtMaskTextureSize };
        }

        public void MakeElementDamaged(DamagedElementCondition condition)
        {
            UpdateCondition(condition);
        }
    }

    public class ElementBase
    {
        public ElementInfo Info { get; }
        public ElementConditionHandler ConditionHandler { get; }

        public ElementBase(ElementInfo info, ElementCondition condition)
        {
            Info = info;
            ConditionHandler = new ElementConditionHandler(new ElementData { Info = info, Condition = condition });
        }
    }

    public class ElementService : MonoBehaviour
    {
        public void ApplyElementCondition(ElementBase element, ElementData data, bool playEffects)
        {
            element.ConditionHandler.ElementData = data;
        }
    }

    /// <summary>The dirt mask presets for each material, bound in the scene's container.</summary>
    public class ElementDirtMaskPresetSelectionService
    {
        internal Dictionary<ElementMaterialType, MaskPresetInfoBase> Presets { get; } = new Dictionary<ElementMaterialType, MaskPresetInfoBase>();

        public bool TryToGetDirtMaskCreationPreset(ElementMaterialType material, out MaskPresetInfoBase preset, bool logMissing)
        {
            if (!Presets.TryGetValue(material, out preset) && logMissing)
            {
                Console.WriteLine($"[ReStory] no dirt mask preset for {material}");
            }

            return preset != null;
        }
    }
}

namespace Restory.Gameplay.Devices
{
    public class DeviceInfo
    {
        public int GeneratedDirtMaskTextureSize;
    }

    public class ElementSocket
    {
        public ElementBase NestedElement { get; set; }
    }

    public class DeviceBase
    {
        public DeviceInfo Info { get; } = new DeviceInfo();
        public List<ElementSocket> ElementSockets { get; } = new List<ElementSocket>();
    }

    public class DeviceContainer : MonoBehaviour
    {
        public DeviceBase Device { get; } = new DeviceBase();

        /// <summary>The share of parts in perfect condition, in percent.</summary>
        public int Quality { get; private set; }

        public void ForceCheckQuality()
        {
            List<ElementBase> parts = Device.ElementSockets.Select(s => s.NestedElement).Where(e => e != null).ToList();
            int quality = parts.Count == 0 ? 0 : 100 * parts.Count(p => p.ConditionHandler.ElementData.Condition is PerfectElementCondition) / parts.Count;
            ReStory.Report.Change("device quality", Quality, quality);
            Quality = quality;
        }
    }

    public class DeviceService : MonoBehaviour
    {
        public DeviceContainer PlacedDeviceContainer { get; internal set; }
    }
}

namespace Restory.Gameplay.NPCs
{
    public class NpcServiceMain : MonoBehaviour
    {
        public GameObject CurrentNpc { get; internal set; }
    }
}

namespace Restory.Gameplay.TimeSystems
{
    public class GameCalendar : MonoBehaviour
    {
        public DateTime CurrentDateTime { get; internal set; }
    }

    /// <summary>The shop's clock; it stands still while any requester blocks it.</summary>
    public class TimeSystem
    {
        private readonly ReStory.Blockers m_blockers = new ReStory.Blockers("clock", "running", "stopped");

        public bool IsBlocked => m_blockers.Any;

        public void BlockTimeSystem(IActiveStateSwitchRequester requester) => m_blockers.Set(requester, true);
        public void StopBlockingTimeSystem(IActiveStateSwitchRequester requester) => m_blockers.Set(requester, false);
    }
}

namespace Restory.Gameplay.Disassemble
{
    public class DisassembleRotationController : MonoBehaviour
    {
        private bool m_blocked;

        public bool Blocked
        {
            get => m_blocked;
            set
            {
                ReStory.Report.Change("rotation wheel", m_blocked ? "seized" : "free", value ? "seized" : "free");
                m_blocked = value;
            }
        }
    }
}

namespace Restory.Gameplay.InteractiveObjects
{
    /// <summary>What the player clicks; activating it tells the object's other components.</summary>
    public class InteractiveObject : MonoBehaviour
    {
        public bool IsActivatable { get; set; } = true;

        public void Activate()
        {
            if (IsActivatable)
            {
                gameObject.SendMessage("OnActivated");
            }
        }
    }

    public class RadioFunctionalObject : MonoBehaviour
    {
        public bool IsPlaying { get; internal set; }

        private void OnActivated()
        {
            ReStory.Report.Change("radio", IsPlaying ? "playing" : "off", IsPlaying ? "off" : "playing");
            IsPlaying = !IsPlaying;
        }
    }
}

namespace Restory.Data.Email
{
    public class EmailContact
    {
        public string NameLocalizationKey;
        public string EmailAddress;
    }
}

namespace Restory.Gameplay.WorkshopRatings
{
    public class ReviewComment
    {
        public string[] Sentences { get; }

        public ReviewComment(string[] sentences) => Sentences = sentences;
    }

    public class WorkshopRatingsService : MonoBehaviour
    {
        public List<(EmailContact Author, ReviewComment Comment, int Stars)> Reviews { get; } = new List<(EmailContact, ReviewComment, int)>();

        public float Rating => Reviews.Count == 0 ? 0f : (float)Reviews.Average(r => r.Stars);

        public void AddReview(EmailContact author, ReviewComment comment, int stars)
        {
            float was = Rating;
            Reviews.Add((author, comment, Mathf.Clamp(stars, 1, 5)));
            Console.WriteLine($"[ReStory] {stars}-star review from {author.NameLocalizationKey}");
            ReStory.Report.Change("rating", was, Rating);
        }
    }
}

namespace Restory.Gameplay.EmailSystems
{
    public class EmailOrder
    {
        private int m_days;

        public string Title;
        public DateTime DeviceDeliveredToStoreDateTime = DateTime.MaxValue;

        public int NumberDaysToComplete
        {
            get => m_days;
            set
            {
                ReStory.Report.Change($"\"{Title}\" days to complete", m_days, value);
                m_days = value;
            }
        }
    }
}

namespace Restory.Gameplay.WorkOrders.EmailOrders
{
    public class TrackedEmailOrder
    {
        public EmailOrder Order { get; internal set; }
    }

    public class EmailOrdersService : MonoBehaviour
    {
        public List<TrackedEmailOrder> TrackedOrders { get; } = new List<TrackedEmailOrder>();
    }
}

namespace Restory.Infrastructure.StateMachine.States
{
    public class GameLoopState
    {
    }

    public class GamePauseState
    {
    }
}

namespace Restory.Infrastructure.StateMachine
{
    /// <summary>Follows the game's state machine, bound in the project's container.</summary>
    public class GlobalStateObserver
    {
        private object m_state;
        private object m_beforePause;

        public bool IsInGameLoop { get; set; }
        public bool IsLoading { get; set; }

        public object ActiveState
        {
            get => m_state;
            set
            {
                ReStory.Report.Change("state", m_state?.GetType().Name, value?.GetType().Name);
                m_state = value;
            }
        }

        /// <summary>Opens the pause menu, or closes it and returns to the state it paused.</summary>
        public void TogglePause()
        {
            if (ActiveState is States.GamePauseState)
            {
                ActiveState = m_beforePause;
            }
            else
            {
                m_beforePause = ActiveState;
                ActiveState = new States.GamePauseState();
            }
        }
    }
}
