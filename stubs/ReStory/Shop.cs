// Stand-in for a loaded save of ReStory: one open shop in the game loop, for the host and the tests.
using System;
using Restory.Data.Elements.Condition;
using Restory.Data.Equipment;
using Restory.Gameplay.Devices;
using Restory.Gameplay.Disassemble;
using Restory.Gameplay.Elements;
using Restory.Gameplay.EmailSystems;
using Restory.Gameplay.Equipment;
using Restory.Gameplay.Equipment.TableLamps;
using Restory.Gameplay.Equipment.Ultrasonic;
using Restory.Gameplay.InteractiveObjects;
using Restory.Gameplay.Inventory;
using Restory.Gameplay.MoneyCash;
using Restory.Gameplay.NPCs;
using Restory.Gameplay.TextureMasks;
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

namespace ReStory
{
    public class Shop
    {
        public Wallet Wallet;
        public CashMoneyService Cash;
        public AvailableToolsTrackingService Tools;
        public ToolInfo FullTool, HalfTool, LastingTool;
        public DeviceContainer Device;
        public ElementBase DirtyPart, DamagedPart, PerfectPart;
        public RadioFunctionalObject Radio;
        public TableLamp[] Lamps;
        public WindowShuttersStoreInteractiveItem Shutters;
        public SonicBathTimer BathTimer;
        public UltrasonicService Bath;
        public EmailOrder Order;
        public DisassembleRotationController Rotation;
        public TimeSystem Clock;
        public WorkshopRatingsService Ratings;
        public GlobalStateObserver State;

        /// <summary>Clears the scene and builds one open shop in the game loop.</summary>
        public static Shop Open()
        {
            Report.Muted = true;
            GameObject.ClearScene();
            SceneManager.s_activeScene = "Workshop";
            Time.timeScale = 1f;
            Shop shop = new Shop();
            DiContainer scene = Place<SceneContext>("SceneContext").Container;
            ProjectContext.Instance = new ProjectContext();

            shop.Wallet = Place<Wallet>("Wallet");
            shop.Wallet.MoneyAvailable = 10000;
            shop.Cash = Place<CashMoneyService>("CashMoneyService");
            Place<TimeScalingService>("TimeScalingService");

            shop.Tools = Place<AvailableToolsTrackingService>("Tools");
            shop.FullTool = new ToolInfo { Name = "Sandpaper", IsConsumable = true, MaxUses = 20f };
            shop.HalfTool = new ToolInfo { Name = "Cleaning spray", IsConsumable = true, MaxUses = 16f };
            shop.LastingTool = new ToolInfo { Name = "Screwdriver", IsConsumable = false, MaxUses = 1f };
            shop.Tools.Add(shop.FullTool, 20f);
            shop.Tools.Add(shop.HalfTool, 8f);
            shop.Tools.Add(shop.LastingTool, 1f);
            Place<CleaningToolSelectionService>("CleaningTool").CurrentlySelectedTool = shop.HalfTool;
            Place<ElementCleaner>("ElementCleaner");

            DefaultElementConditions conditions = new DefaultElementConditions();
            scene.BindInstance(conditions);
            ElementDirtMaskPresetSelectionService presets = new ElementDirtMaskPresetSelectionService();
            foreach (ElementMaterialType material in Enum.GetValues(typeof(ElementMaterialType)))
            {
                presets.Presets[material] = new MaskPresetInfoBase { Name = material + " grime" };
            }
            scene.BindInstance(presets);
            Place<ElementService>("ElementService");

            shop.Device = Place<DeviceContainer>("Workbench device");
            shop.Device.Device.Info.GeneratedDirtMaskTextureSize = 256;
            shop.DirtyPart = Part(shop.Device, "Shell", ElementMaterialType.Plastic, conditions.DirtyElementCondition);
            shop.DamagedPart = Part(shop.Device, "Screen", ElementMaterialType.Glass, conditions.DamagedElementCondition);
            shop.PerfectPart = Part(shop.Device, "Battery clip", ElementMaterialType.Metal, conditions.PerfectElementCondition);
            shop.Device.ForceCheckQuality();
            Place<DeviceService>("DeviceService").PlacedDeviceContainer = shop.Device;
            Place<NpcServiceMain>("NpcService");
            shop.Rotation = Place<DisassembleRotationController>("RotationWheel");

            shop.Radio = Place<RadioFunctionalObject>("Radio");
            shop.Radio.IsPlaying = true;
            shop.Radio.gameObject.AddComponent<InteractiveObject>();
            shop.Lamps = new[] { Place<TableLamp>("Desk lamp"), Place<TableLamp>("Bench lamp") };
            Array.ForEach(shop.Lamps, lamp => lamp.IsOn = true);
            shop.Shutters = Place<WindowShuttersStoreInteractiveItem>("WindowShutters");
            shop.Shutters.IsWindowOpen = true;

            shop.BathTimer = Place<SonicBathTimer>("SonicBathTimer");
            shop.BathTimer.SecondsLeft = 90f;
            shop.Bath = Place<UltrasonicService>("UltrasonicService");
            shop.Bath.ElementsInside.Add(new ElementBase(new ElementInfo { Name = "Hinge", ElementMaterialType = ElementMaterialType.Metal }, conditions.DirtyElementCondition));

            GameCalendar calendar = Place<GameCalendar>("Calendar");
            calendar.CurrentDateTime = new DateTime(2024, 5, 10, 9, 0, 0);
            shop.Order = new EmailOrder { Title = "Fix my console", DeviceDeliveredToStoreDateTime = calendar.CurrentDateTime.AddDays(-1) };
            shop.Order.NumberDaysToComplete = 3;
            Place<EmailOrdersService>("EmailOrders").TrackedOrders.Add(new TrackedEmailOrder { Order = shop.Order });

            shop.Ratings = Place<WorkshopRatingsService>("Ratings");
            shop.Clock = new TimeSystem();
            scene.BindInstance(shop.Clock);
            shop.State = new GlobalStateObserver { IsInGameLoop = true, ActiveState = new GameLoopState() };
            ProjectContext.Instance.Container.BindInstance(shop.State);
            Report.Muted = false;
            return shop;
        }

        private static T Place<T>(string name) where T : Component
        {
            return new GameObject(name).AddComponent<T>();
        }

        private static ElementBase Part(DeviceContainer device, string name, ElementMaterialType material, ElementCondition condition)
        {
            ElementBase part = new ElementBase(new ElementInfo { Name = name, ElementMaterialType = material }, condition);
            part.ConditionHandler.ElementData.DirtMaskTextureSize = device.Device.Info.GeneratedDirtMaskTextureSize;
            device.Device.ElementSockets.Add(new ElementSocket { NestedElement = part });
            return part;
        }
    }
}
