/*
 * Gives static access to the game's runtime services. Some are found as Unity objects in the
 * loaded scenes and cached in static fields; others are asked of the Zenject containers on each
 * read. Component-backed properties share Component, which keeps the first object it finds until
 * ClearCache empties every field. Container-backed properties go through Resolve, which tries each
 * SceneContext before the ProjectContext and caches nothing. The state queries built on top wrap
 * each read in try/catch, so a failed lookup yields false, null, 0 or "?" instead of an exception.
 */
using System;
using System.Linq;
using Restory.Data.Elements.Condition;
using Restory.Gameplay.Devices;
using Restory.Gameplay.Disassemble;
using Restory.Gameplay.Elements;
using Restory.Gameplay.Equipment;
using Restory.Gameplay.Equipment.Ultrasonic;
using Restory.Gameplay.Inventory;
using Restory.Gameplay.MoneyCash;
using Restory.Gameplay.NPCs;
using Restory.Gameplay.TimeSystems;
using Restory.Gameplay.WorkOrders.EmailOrders;
using Restory.Gameplay.WorkshopRatings;
using Restory.Infrastructure.StateMachine;
using Restory.Infrastructure.StateMachine.States;
using Restory.TimeSystems;
using UnityEngine;
using UnityEngine.SceneManagement;
using VertExAddons.PWSMechanic;
using Zenject;
using Object = UnityEngine.Object;

namespace PriroTia;

/// <summary>
/// The game's service layer — found at runtime via an object lookup in the loaded scenes (cached),
/// or resolved from the Zenject scene or project contexts.
/// </summary>
public static class RS
{
    /// <summary>Probes the SceneContexts first, then the project container.</summary>
    static T Resolve<T>() where T : class
    {
        // The search is unsorted, so if several scene contexts bind T, which one answers first is
        // not fixed.
        foreach (var sc in Object.FindObjectsByType<SceneContext>(FindObjectsSortMode.None))
        {
            if (sc == null) continue;
            try
            {
                // TryResolve gives null rather than throwing when T is unbound. The catch swallows
                // any other error, so the next context is still tried.
                var found = sc.Container?.TryResolve<T>();
                if (found != null) return found;
            }
            catch { }
        }
        try
        {
            // The Instance read runs only when a project context already exists.
            if (ProjectContext.HasInstance)
                return ProjectContext.Instance.Container?.TryResolve<T>();
        }
        catch { }
        // Reached when no container binds T or every probe threw.
        return null;
    }

    static Wallet m_wallet;
    static CashMoneyService m_cashMoney;
    static TimeScalingService m_timeScaling;
    static AvailableToolsTrackingService m_tools;
    static WorkshopRatingsService m_ratings;
    static DeviceService m_devices;
    static NpcServiceMain m_npcs;
    static SonicBathTimer m_bathTimer;
    static UltrasonicService m_ultrasonic;
    static ElementService m_elements;
    static ElementCleaner m_cleaner;
    static CleaningToolSelectionService m_cleaningTool;
    static EmailOrdersService m_emailOrders;
    static GameCalendar m_calendar;
    static DisassembleRotationController m_rotation;
    static WindowShuttersStoreInteractiveItem m_shutters;

    /// <summary>
    /// The null check uses Unity's overloaded equality, so a destroyed object counts as null and
    /// triggers a fresh search. A miss stores null and is not remembered, so the search repeats on
    /// every access until the object appears.
    /// </summary>
    static T Component<T>(ref T cached) where T : Object
    {
        try
        {
            if (cached != null) return cached;
            cached = Object.FindAnyObjectByType<T>();
            return cached;
        }
        catch { return null; }
    }

    /// <summary>
    /// Each of these properties funnels through Component with its own field, so the first
    /// successful read pins that instance for all later callers.
    /// </summary>
    public static Wallet Wallet => Component(ref m_wallet);
    public static CashMoneyService CashMoney => Component(ref m_cashMoney);
    public static TimeScalingService TimeScaling => Component(ref m_timeScaling);
    public static AvailableToolsTrackingService Tools => Component(ref m_tools);
    public static WorkshopRatingsService Ratings => Component(ref m_ratings);
    public static DeviceService Devices => Component(ref m_devices);
    public static NpcServiceMain Npcs => Component(ref m_npcs);
    public static SonicBathTimer BathTimer => Component(ref m_bathTimer);
    public static UltrasonicService Ultrasonic => Component(ref m_ultrasonic);
    public static ElementService Elements => Component(ref m_elements);
    public static ElementCleaner Cleaner => Component(ref m_cleaner);
    public static CleaningToolSelectionService CleaningTool => Component(ref m_cleaningTool);
    public static EmailOrdersService EmailOrders => Component(ref m_emailOrders);
    public static GameCalendar Calendar => Component(ref m_calendar);
    public static DisassembleRotationController Rotation => Component(ref m_rotation);
    public static WindowShuttersStoreInteractiveItem Shutters => Component(ref m_shutters);

    /// <summary>All radios in the scene; an empty array if the lookup fails.</summary>
    public static Restory.Gameplay.InteractiveObjects.RadioFunctionalObject[] Radios
    {
        get
        {
            try { return Object.FindObjectsByType<Restory.Gameplay.InteractiveObjects.RadioFunctionalObject>(FindObjectsSortMode.None); }
            catch { return Array.Empty<Restory.Gameplay.InteractiveObjects.RadioFunctionalObject>(); }
        }
    }

    /// <summary>
    /// These properties go through Resolve on every read, with no caching, so each access scans the
    /// scene contexts again.
    /// </summary>
    public static TimeSystem TimeSystem => Resolve<TimeSystem>();
    public static GlobalStateObserver StateObserver => Resolve<GlobalStateObserver>();
    public static ElementDirtMaskPresetSelectionService DirtPresets => Resolve<ElementDirtMaskPresetSelectionService>();
    public static DefaultElementConditions DefaultConditions => Resolve<DefaultElementConditions>();

    /// <summary>
    /// Comparing with true turns a missing observer into false rather than a null result.
    /// </summary>
    public static bool InGameLoop { get { try { return StateObserver?.IsInGameLoop == true; } catch { return false; } } }
    public static bool IsLoading { get { try { return StateObserver?.IsLoading == true; } catch { return false; } } }
    public static bool IsPaused { get { try { return StateObserver?.ActiveState is GamePauseState; } catch { return false; } } }
    public static DeviceContainer PlacedDevice { get { try { return Devices?.PlacedDeviceContainer; } catch { return null; } } }
    /// <summary>
    /// True only when the device service is found and reports a placed container; any failure in
    /// PlacedDevice reads as not repairing.
    /// </summary>
    public static bool IsRepairing => PlacedDevice != null;
    public static bool HasCustomer { get { try { return Npcs?.CurrentNpc != null; } catch { return false; } } }
    /// <summary>
    /// Falls back to 0 when no wallet is found, so callers cannot tell an empty wallet from a
    /// missing one.
    /// </summary>
    public static int Money { get { try { return Wallet?.MoneyAvailable ?? 0; } catch { return 0; } } }
    public static string SceneName { get { try { return SceneManager.GetActiveScene().name; } catch { return "?"; } } }

    /// <summary>
    /// Only the Component-backed fields are reset, which forces a new scene search even for objects
    /// that are still alive. The Resolve-backed properties hold nothing to clear.
    /// </summary>
    public static void ClearCache()
    {
        m_wallet = null; m_cashMoney = null; m_timeScaling = null; m_tools = null; m_ratings = null;
        m_devices = null; m_npcs = null; m_bathTimer = null; m_ultrasonic = null; m_elements = null;
        m_cleaner = null; m_cleaningTool = null; m_emailOrders = null; m_calendar = null;
        m_rotation = null; m_shutters = null;
    }
}
