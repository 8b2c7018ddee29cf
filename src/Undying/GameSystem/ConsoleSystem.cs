/*
 * Registers the in-game developer console's commands and shows or hides the console window. The
 * console is a prefab instance managed by the IngameDebugConsole library, and one copy of it is
 * kept in a static field. On start, the first instance becomes the static Instance and installs
 * itself as the command handler behind DebugCommandService. It then registers every debug command
 * once, using the "passtime" command as a marker. During play, F8 opens the window or collapses it
 * to its popup, but only while authoring is enabled. Each command is a lambda that calls game
 * services or Unity settings directly.
 */
using System;
using UnityEngine;
using IngameDebugConsole;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;
using Cysharp.Threading.Tasks;
using System.Threading;
using UnityEngine.Profiling;
using System.Linq;
using Yarn.Unity;
using DG.Tweening;
using FMODUnity;
using Undying.Actor;
using Undying.AI;
using Undying.Authoring;
using Undying.Buff;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Item;
using Undying.Service;
using Undying.UI;
using Undying.Weather;
using Undying.World;
using Undying.GameSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;

namespace Undying.GameSystem
{
    /// <summary>
    /// Instances are created as assets from the editor's Create menu, so the prefab and auto-load
    /// flag are set per asset.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Systems/ConsoleSystem")]
    public class ConsoleSystem : GameSystemBase,ICommandAddHandler
    {
        /// <summary>
        /// Console prefab; its root must carry a DebugLogManager and its hierarchy must contain
        /// DebugLogWindow/CommandInputField for FocusInputField to work.
        /// </summary>
        [SerializeField] private GameObject consolePrefab;
        /// <summary>
        /// When true, the console is created as soon as the system starts, instead of on the first
        /// F8 press.
        /// </summary>
        [SerializeField] private bool autoLoadConsole;

        /// <summary>
        /// Static, so every ConsoleSystem instance shares one console, and it survives until Reload
        /// clears it.
        /// </summary>
        private static DebugLogManager consoleInstance;
        /// <summary>
        /// Set once the command set is known to be registered in the console, either by this
        /// instance or by an earlier one.
        /// </summary>
        private bool hasAddCommand;
        /// <summary>
        /// Runs before the first scene loads on each play start. Static fields keep their values
        /// between play sessions when domain reload is disabled, so without this reset a stale
        /// Instance or destroyed console could carry over.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Reload()
        {
            Instance = null;
            consoleInstance = null;
        }
        /// <summary>
        /// The existing command is removed first, so registering the same name again replaces the
        /// earlier command instead of adding a second entry.
        /// </summary>
        private static void AddCommand(string command, string description, Action method)
        {
            DebugLogConsole.RemoveCommand(command);
            DebugLogConsole.AddCommand(command, description, method);
        }
        /// <summary>
        /// Explicit interface member for one-argument commands. It uses the same remove-then-add
        /// pattern so repeated registration replaces the old command.
        /// </summary>
        void ICommandAddHandler.AddCommand<T>(string command, string description, Action<T> method)
        {
            DebugLogConsole.RemoveCommand(command);
            DebugLogConsole.AddCommand<T>(command, description, method);
        }
        /// <summary>
        /// Two-argument registration; used for commands such as additem and setattribute.
        /// </summary>
        public void AddCommand<T1, T2>(string command, string description, Action<T1, T2> method)
        {
            DebugLogConsole.RemoveCommand(command);
            DebugLogConsole.AddCommand(command, description, method);
        }
        /// <summary>
        /// Three-argument registration, needed for setattribute (member type, attribute id, value).
        /// </summary>
        public void AddCommand<T1, T2, T3>(string command, string description, Action<T1, T2, T3> method)
        {
            DebugLogConsole.RemoveCommand(command);
            DebugLogConsole.AddCommand(command, description, method);
        }

        /// <summary>
        /// Set by the first instance to start and cleared by Reload; later instances leave it
        /// unchanged.
        /// </summary>
        public static ConsoleSystem Instance { get; private set; }
        /// <summary>
        /// Only the instance that becomes Instance installs the service hooks. Commands are
        /// registered after that, so DebugCommandService already has its handler when InitCommands
        /// calls it. The console is created last when autoLoadConsole is set.
        /// </summary>
        protected override void OnMonoStart()
        {
            if (Instance == null)
            {
                Instance = this;
                RegisterServiceImpl();
            }
            // "passtime" is the first command InitCommands registers. If it already has an
            // auto-complete entry, an earlier run has registered the command set, and registering
            // it again is skipped.
            hasAddCommand = DebugLogConsole.GetAutoCompleteCommand("passtime") != null;
            if (!hasAddCommand)
            {
                hasAddCommand = true;
                InitCommands();
            }
            if (autoLoadConsole)
            {
                EnsureConsoleExist();
            }
        }
        
        /// <summary>
        /// Polled every frame by the base class. Nothing happens unless authoring is enabled, so F8
        /// has no effect in normal play.
        /// </summary>
        protected override void OnUpdate()
        {
            if (AuthoringSystem.AuthoringEnable)
            {
                if (Input.GetKeyDown(KeyCode.F8))
                {
                    if (consoleInstance == null)
                    {
                        // The console is created lazily the first time F8 is pressed if
                        // autoLoadConsole did not create it earlier.
                        EnsureConsoleExist();
                    }
                    // A hidden window is opened and its input field focused. An open window is
                    // collapsed to the popup instead, so F8 works as a toggle.
                    if (consoleInstance.isLogWindowVisible == false)
                    {
                        consoleInstance.ShowLogWindow();
                        FocusInputField();
                    }
                    else
                    {
                        consoleInstance.ShowPopup();
                    }
                }
            }
        }
        /// <summary>
        /// Routes DebugCommandService registrations and its "is console open" query to this class.
        /// </summary>
        private void RegisterServiceImpl()
        {
            DebugCommandService.CommandAddHandler = this;
            DebugCommandService.CheckConsoleOpenedImpl = CheckConsoleOpened;
        }
        /// <summary>
        /// Checks the library's global DebugLogManager.instance rather than consoleInstance, so a
        /// console created elsewhere also counts as open.
        /// </summary>
        public static bool CheckConsoleOpened()
        {
            if (DebugLogManager.instance != null && DebugLogManager.instance.isLogWindowVisible)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Does nothing if no console manager exists yet; unlike the F8 path, it does not create
        /// one.
        /// </summary>
        public static void OpenConsole()
        {
            if (DebugLogManager.instance != null)
            {
                DebugLogManager.instance.ShowLogWindow();
            }
        }
        /// <summary>
        /// Registers every debug command through DebugCommandService. Commands with parameters are
        /// parsed by the console from the typed arguments, for example "additem Item_Food_Bread_T01
        /// 3". Each lambda runs when its command is entered, so it reads the current player, world
        /// and settings at that time.
        /// </summary>
        private void InitCommands()
        {
            //PassTime——小时
            DebugCommandService.AddCommand<uint>("passtime", "跳过指定时间（小时）", hour => TimeService.PassTime_Hour(hour));
            // Registers the same TimeService.PassTime_Hour call as passtime, under a separate
            // name.
            DebugCommandService.AddCommand<uint>("justpasstime", "仅仅跳过时间,不影响属性", hour => TimeService.PassTime_Hour(hour));
            //AddItem到当前角色
            DebugCommandService.AddCommand<string, int>("additem", "为主角背包增加为物品(物品Id,数量)", (itemId, count) =>
            {
                // The item is created by id and given to the main player. If no main player
                // exists, nothing happens.
                var itemProto = ItemService.GetItemPrototypeByItemId(itemId);
                IPlayer player = CharacterService.GetMainPlayer();
                if (player != null)
                {
                    // The success result is not used, so the command prints nothing whether or not
                    // the item fit.
                    if (!player.TryReceiveItem(ItemService.CreateItemInfo(itemId, count), out var _))
                    {
                    }
                }
            });
            // The base slot count is raised and the bag upgraded before any items are given, so
            // the larger capacity is in place when the items arrive.
            DebugCommandService.AddCommand("addres", "为主角背包增加一些资源以便推进进度", () =>
            {
                AnlingService.AddBaseSlotCount(150);
                // Each of the two guarded upgrades runs only while the bag level is below 3, so
                // the result is capped at 3. From level 1 two upgrades reach 3, from level 2 one
                // upgrade reaches 3, and at level 3 none run.
                if(InventoryService.GetBagLevel()<3)
                {
                    InventoryService.UpgradeBag();
                }
                if(InventoryService.GetBagLevel()<3)
                {
                    InventoryService.UpgradeBag();
                }
                
                IPlayer player = CharacterService.GetMainPlayer();
                
                // Pairs of item id and count; each pair becomes one CreateItemInfo call in the
                // loop below.
                var itemInfos = new (string, int)[]{("Item_Weapon_Melee_Crowbar_T01", 1),//撬棍
                    ("Item_Weapon_Range_Shotgun_T01", 2),//弹弓,霰弹枪
                    ("Item_Weapon_Melee_Axe_T01", 1),//杀五斧
                    ("Item_Weapon_Ammo_Shotgun_Bullet_T01", 50),//霰弹枪子弹
                    ("Item_Material_Charcoal_T01", 40),//木炭
                    ("Item_Material_Scrap_T01", 200),//废料
                    ("Item_Material_Wood_T01", 200),//木头
                    ("Item_Material_IronPlate_T01", 60),//钢板
                    ("Item_Material_Wooden_Plank_T01", 50),//木板
                    ("Item_Material_Mechanical_Suit_T01",20),//机械服
                    ("Item_Material_Gear_T01", 20),//齿轮
                    ("Item_Tools_Lockpick_T01", 3),};//铁丝
                if (player != null)
                {
                    // Items are given one pair at a time; a pair that does not fit is not retried.
                    for(int i=0;i<itemInfos.Length;i++)
                    {
                        if (!player.TryReceiveItem(ItemService.CreateItemInfo(itemInfos[i].Item1, itemInfos[i].Item2), out var _))
                        {
                        }
                    }
                }
            }); 
            // Adds 500 experience to each of the three abilities Research, Supervise and Search.
            DebugCommandService.AddCommand("addexp", "科迪增加经验", () =>
            {
                CodyService.ChangeCodyExp(BasicAbilityType.Research, 500);
                CodyService.ChangeCodyExp(BasicAbilityType.Supervise, 500);
                CodyService.ChangeCodyExp(BasicAbilityType.Search, 500);
            });

            DebugCommandService.AddCommand("unlocktutorials", "解锁所有教程", () =>
            {
                // Each tutorial id is added to the shared public save's review list, which makes
                // the tutorial available to review.
                PublicSave.Instance.AddReviewToturial("Tutorial_Stealth");
                PublicSave.Instance.AddReviewToturial("Tutorial_Storage");
                PublicSave.Instance.AddReviewToturial("Tutorial_Platform");
                PublicSave.Instance.AddReviewToturial("Tutorial_Virus");
                PublicSave.Instance.AddReviewToturial("Tutorial_Rainy");
                PublicSave.Instance.AddReviewToturial("Tutorial_SaveGame");
                PublicSave.Instance.AddReviewToturial("Tutorial_ElectricTutorial");
                PublicSave.Instance.AddReviewToturial("Tutorial_GeneratorTutorial");
                PublicSave.Instance.AddReviewToturial("Tutorial_LockTarget");
                PublicSave.Instance.AddReviewToturial("Tutorial_ZombieCrowd");
                PublicSave.Instance.AddReviewToturial("Tutorial_PoisonFog");
                PublicSave.Instance.AddReviewToturial("Tutorial_CodyCommand");
                PublicSave.Instance.AddReviewToturial("Tutorial_CodyHoleExplore");
                PublicSave.Instance.AddReviewToturial("Tutorial_CodySkill");
                PublicSave.Instance.AddReviewToturial("Tutorial_AnlingZTalk");
            });

            DebugCommandService.AddCommand("killallzombie", "杀死所有僵尸", () =>
            {
                // FindObjectsOfType only returns active objects, so disabled enemies and insects
                // are not hit.
                EnemyController[] enemies = GameObject.FindObjectsOfType<EnemyController>();
                foreach (EnemyController ec in enemies)
                {
                    // Each target gets its own 1000-damage hit with no source and distance
                    // limiting turned off, so range checks do not block it.
                    AttackDamage ad = new AttackDamage(null, Vector3.zero, 1000);
                    ad.DistanceLimit = false;
                    ad.SetAttackDamage(null, Vector3.zero, 1000, 99);
                    ec.OnDamage(ad);
                }
                // Insects are handled separately from EnemyController, with the same damage setup.
                InsectBehaviour[] insects = GameObject.FindObjectsOfType<InsectBehaviour>();
                foreach (InsectBehaviour ec in insects)
                {
                    AttackDamage ad = new AttackDamage(null, Vector3.zero, 1000);
                    ad.DistanceLimit = false;
                    ad.SetAttackDamage(null, Vector3.zero, 1000, 99);
                    ec.OnDamage(ad);
                }
            });
            DebugCommandService.AddCommand("killlockon", "杀死锁定目标", () =>
            {
                // The main player's current lock-on target is hit. If the target is not an
                // IAttackTarget, the cast gives null and nothing is damaged.
                var lockTarget = CharacterService.GetMainPlayer() as IFightable;
                var attackTarget = lockTarget.GetLockOnTarget() as IAttackTarget;
                if (attackTarget != null)
                {
                    // Unlike killallzombie, DistanceLimit is left at its default value here.
                    AttackDamage ad = new AttackDamage(null, Vector3.zero, 1000);
                    ad.SetAttackDamage(null, Vector3.zero, 1000, 99);
                    attackTarget.OnDamage(ad);
                }
            });
            // Adds direction information for the given location id; dis below does the same for
            // distance.
            DebugCommandService.AddCommand<string>("dir", "直接解锁一个方向信息", locationId =>
            {
                GameLocationService.AddInformation(locationId, LocationInformationType.Direction);
            });
            DebugCommandService.AddCommand<string>("dis", "直接解锁一个距离信息", locationId =>
            {
                GameLocationService.AddInformation(locationId, LocationInformationType.Distance);
            });
            DebugCommandService.AddCommand<string>("mapitem", "生成地图线索点", locationId =>
            {
                // The map clue prefab is loaded by asset path and placed one unit in front of the
                // main player.
                GameObject locationItem = UnityEngine.GameObject.Instantiate(SF.PureSingleton<SF.SAssetsManager>.Instance.Instantiate("Assets/_GameAssets/prefabs/map/LocationItem.prefab"));
                Transform tf=CharacterService.GetMainPlayer().GetTransform();

                locationItem.transform.position = tf.position + tf.forward;
                // The location id is passed through the object's behavior tree variable and also
                // bound as an unpicked LocationItem.
                locationItem.GetComponent<BehaviorDesigner.Runtime.BehaviorTree>().SetVariableValue("LocationId", locationId);
                locationItem.GetComponent<LocationItemBehaviour>().Bind(
                    new LocationItem()
                    {
                        picked = false,
                    });
            });
            // Forwards to UIService.PassAllCell with no arguments.
            DebugCommandService.AddCommand("showdungeon", "在大地图中显示所有dungeon地点", () => {
                UIService.PassAllCell();
            });
            // Adds notes for the first value entries of the plot database in database order, using
            // each plot id as both arguments.
            DebugCommandService.AddCommand<int>("unlockplot", "解锁指定个数的plot", value =>
            {
                var plotDatas = SingletonData.PlotDatabase.GetAllData();
                for(int i=0;i<value;i++)
                {
                    var id = plotDatas[i].GetId();
                    NoteBookSystem.Instance.AddNewNote(id, id);
                }
            });
            // The level is set straight to 3, endurance is set to the current maximum, and slots
            // are added until there are 20. Existing slots are kept and a car with more than 20
            // keeps them all.
            DebugCommandService.AddCommand("unlockcar", "升级汽车至满级", () =>
            {
                World.GameWorldBase.Instance.Car.level = 3;
                World.GameWorldBase.Instance.Car.endurance = PlayerCarService.GetMaxEndurance();
                int commonSlotCount = 20;//默认20格
                while (World.GameWorldBase.Instance.Car.slots.Count < commonSlotCount)
                {
                    World.GameWorldBase.Instance.Car.slots.Add(new ItemSlot());
                }
            });
            // Sets endurance to 1 so the next loss of endurance can trigger the car downgrade.
            DebugCommandService.AddCommand("clearcarendurance", "将车的耐久设置为1，测试车辆降级用", () =>
            {
                World.GameWorldBase.Instance.Car.endurance = 1;
            });
            DebugCommandService.AddCommand("disassemble", "升级回收台", () =>
            {
                // The platform is found by its GameObject name, so nothing happens if it is named
                // differently or inactive.
                var platformObject=GameObject.Find("disassemble_platform");
                if(platformObject!=null)
                {
                    var platform=platformObject.GetComponent<DisassemblePlatformBehaviour>();
                    var maxLevel=platform.GetMaxLevel();
                    // The loop count is fixed from the level before upgrading. At level 1 with a
                    // maximum of 4, Upgrade runs three times.
                    for(int i= platform.GetCurrentLevel(); i< maxLevel; i++)
                    {
                        platform.Upgrade();
                    }
                }
            });
            // Only weapons in the common inventory are enhanced; other item types and other
            // inventories are skipped.
            DebugCommandService.AddCommand("maxlevelweapon", "强化背包所有武器", () => {
                var ownList = InventoryService.CommonInventory.GetAllItem();
                foreach(var item in ownList)
                {
                    var proto=ItemService.GetItemPrototypeByItemId(item.itemId);
                    if (proto.BASETYPE == BaseType.Weapon)
                    {
                        // A buffer of five options is passed to the non-allocating lookup, which
                        // returns how many entries it filled; only those entries are read.
                        var enhanceOptions = new ItemEnhanceOption[5];
                        int results = SingletonData.ItemUpgradeDatabase.GetEnhanceOptionsNonAlloc(item.itemId, enhanceOptions);
                        for (int i = 0; i < results; i++)
                        {
                            var enhanceOption = enhanceOptions[i];
                            var curLevel = ItemService.GetItemEnhanceLevel(item, enhanceOption.Key);
                            // Each step raises the stored level by one, clamped to 0..MaxLevel.
                            // With a current level of 1 and a MaxLevel of 3, two steps run and
                            // store 2 and then 3.
                            for (int j = curLevel; j < enhanceOption.MaxLevel; j++)
                            {
                                if (item.TryGetMutablePropertyValue(enhanceOption.Key, out var defaultProperty))
                                {
                                    item.SetMutablePropertyValue(enhanceOption.Key, Mathf.Clamp(defaultProperty.AsInt() + 1, 0, enhanceOption.MaxLevel));
                                }
                                else
                                {
                                    item.SetMutablePropertyValue(enhanceOption.Key, 0);//无缺省值设置成0
                                }
                            }
                        }
                    }
                }
            });
            // The Global node's own state decides the toggle direction. Local is set to match
            // Global's new state, regardless of what Local was before.
            DebugCommandService.AddCommand("particle", "粒子系统开关", () => {
                var fXNode = GameObject.Find("------FX------");
                var global = fXNode != null ? fXNode.transform.Find("---Global---") : null;
                var local = fXNode != null ? fXNode.transform.Find("---Local---") : null;
                if (global!=null)
                {
                    if(global.gameObject.activeSelf)
                    {
                        global.gameObject.SetActive(false);
                        if(local!=null)
                        {
                            local.gameObject.SetActive(false);
                        }
                        UnityEngine.Debug.Log("关闭粒子");
                    }
                    else
                    {
                        global.gameObject.SetActive(true);
                        if (local != null)
                        {
                            local.gameObject.SetActive(true);
                        }
                        UnityEngine.Debug.Log("开启粒子");
                    }
                }
                else
                {
                    // Logged as an error when the FX root or its Global child is missing,
                    // including when only the root exists.
                    UnityEngine.Debug.LogError("找不到粒子节点 ------FX------");
                }
            });
            DebugCommandService.AddCommand("antialiasing", "抗锯齿开关", () => {
                // Changes the active URP asset's MSAA setting directly. Without a URP pipeline
                // asset, the command does nothing.
                var urpAsset=(GraphicsSettings.renderPipelineAsset as UniversalRenderPipelineAsset);

                if(urpAsset==null)
                {
                    return;
                }
                // Only switches between 8x and off; any other sample count, such as 2 or 4, is
                // left as it is.
                if(urpAsset.msaaSampleCount ==8)
                {
                    urpAsset.msaaSampleCount = 1;
                    UnityEngine.Debug.Log("抗锯齿 Disable");
                }else if(urpAsset.msaaSampleCount == 1)
                {
                    urpAsset.msaaSampleCount = 8;
                    UnityEngine.Debug.Log("抗锯齿 8x");
                }
            });
            DebugCommandService.AddCommand("postprocessing", "后处理开关", () => {
                if(Camera.main==null)
                {
                    return;
                }
                // Flips post-processing on the main camera's URP data. Without a main camera, the
                // command does nothing.
                var cameraData = Camera.main.GetComponent<UniversalAdditionalCameraData>();
                if(cameraData.renderPostProcessing)
                {
                    cameraData.renderPostProcessing = false;
                    UnityEngine.Debug.Log("后处理 关");
                }
                else
                {
                    cameraData.renderPostProcessing = true;
                    UnityEngine.Debug.Log("后处理 开");
                }
            });
            DebugCommandService.AddCommand("softshadow", "开关软阴影", () => {
                var urpAsset = (GraphicsSettings.renderPipelineAsset as UniversalRenderPipelineAsset);
                if(urpAsset==null)
                {
                    return;
                }
                // The current soft-shadow flag decides the direction. The command then switches
                // the whole quality level, with 0 treated as off and 1 as on, and applies
                // expensive changes immediately.
                if(urpAsset.supportsSoftShadows)//只能在startup时设置，运行时改没用
                {
                    QualitySettings.SetQualityLevel(0, true);
                    UnityEngine.Debug.Log("软阴影 关");
                }
                else
                {
                    QualitySettings.SetQualityLevel(1, true);
                    UnityEngine.Debug.Log("软阴影 开");
                }
            });
            // The weather name is parsed into WeatherStateType and applied to the current level.
            DebugCommandService.AddCommand<string>("weather", "控制当前场景天气",  rainStateStr=>
                    {
                        var curLevelId = LevelService.GetCurrentLevelId();
                        // The parse result is not checked. An unknown name leaves rainType as the
                        // enum's default value, and that value is applied, while the log still
                        // shows the typed text.
                        Enum.TryParse<WeatherStateType>(rainStateStr, out var rainType);
                        WeatherService.ForceSetLevelRainState(curLevelId, rainType);
                        Debug.Log("强制设置 Level:" + curLevelId + " 的天气为 " + rainStateStr);
                    });
            // Same as weather, but for a named level instead of the current one.
            DebugCommandService.AddCommand<string,string>("levelweather", "控制其他场景天气", (levelId,rainStateStr) =>
            {
                Enum.TryParse<WeatherStateType>(rainStateStr, out var rainType);
                WeatherService.ForceSetLevelRainState(levelId, rainType);
                Debug.Log("强制设置 Level:" + levelId + " 的天气为 " + rainStateStr);
            });
            // Accepts "Anling" or "Cody" (case-sensitive); "Cody" maps to MemberType.Character1.
            DebugCommandService.AddCommand<string,string,float>("setattribute", "设置角色属性", (memberType,attributeId,value) =>
            {
                IPlayer target=null;
                if(memberType == "Anling")
                {
                    target = CharacterService.GetByMemberType(MemberType.Anling);
                }
                if (memberType == "Cody")
                {
                    target = CharacterService.GetByMemberType(MemberType.Character1);
                }
                target.SetAttributeValue(attributeId, value);
            });
            // Only the exact lowercase "anling" selects Anling; any other role text prints Cody's
            // attribute.
            DebugCommandService.AddCommand<string,string>("printattribute", "打印角色属性", (role, attribute) =>
            {
                if(role == "anling")
                {
                    Debug.Log(CharacterService.GetAnling().GetAttributeValue(attribute));
                }
                else
                {
                    Debug.Log(CharacterService.GetCody().GetAttributeValue(attribute));
                }
            });
            DebugCommandService.AddCommand("codylearnall", "Cody学习", () => {
                CodyService.UnlockAndLearnAllSkills();
            });
            // Saves the current world under the typed save id; save below uses the auto-save path
            // instead.
            DebugCommandService.AddCommand<string>("saveas", "存档为", (saveId) => {
                SaveService.SaveCurrentWorld(saveId);
            });
            DebugCommandService.AddCommand("save", "存档", () =>
            {
                SaveService.AutoSave();
            });
            DebugCommandService.AddCommand("publicsave", "public存档", () =>
            {
                Save.PublicSaveService.Save();
            });
           
            // Swaps the main player between Anling and Character1; for any other type no switch
            // happens, but the message is still logged.
            DebugCommandService.AddCommand("switchcharacter", "切换角色", () => {
                var type = WorldService.GetMainPlayerType();
                if (type == MemberType.Anling)
                {
                    CharacterService.SwitchCharacter(MemberType.Character1);
                }
                else if (type == MemberType.Character1)
                {
                    CharacterService.SwitchCharacter(MemberType.Anling);
                }
                Debug.Log("角色切换成功,请重启");
            });
            // The item-grant shortcuts below each give one fixed item to the main player, and the
            // result of TryReceiveItem is not used.
            DebugCommandService.AddCommand("bread", "获得一个面包", () => {
                if(CharacterService.GetMainPlayer().TryReceiveItem(ItemService.CreateItemInfo("Item_Food_Bread_T01",1),out var _))
                {
                }
            });
            DebugCommandService.AddCommand("gas", "获得一个汽油", () => {
                if (CharacterService.GetMainPlayer().TryReceiveItem(ItemService.CreateItemInfo("Item_Material_Gasoline_T01", 1), out var _))
                {

                }
            });
            DebugCommandService.AddCommand("wood", "获得一个木头", () => {
                if (CharacterService.GetMainPlayer().TryReceiveItem(ItemService.CreateItemInfo("Item_Material_Wood_T01", 1), out var _))
                {

                }
            });
            DebugCommandService.AddCommand("water", "获得一瓶水", () => {
                if (CharacterService.GetMainPlayer().TryReceiveItem(ItemService.CreateItemInfo("Item_Food_Water_Potable_T01", 1), out var _))
                {

                }
            });
            DebugCommandService.AddCommand("metal", "获得一个铁板", () => {
                if (CharacterService.GetMainPlayer().TryReceiveItem(ItemService.CreateItemInfo("Item_Material_IronPlate_T01", 1), out var _))
                {

                }
            });
            // The sickness flag and blackboard flag are set and the character is switched before
            // the level is reloaded at SpawnPoint_1, so the reloaded level starts with this state
            // already in place.
            DebugCommandService.AddCommand("anlingsick", "Anling生病", () => {
                AnlingService.IsSickness = true;
                BlackboardService.SetBool("AnlingSicked", true);//跳过前置剧情
                CharacterService.SwitchCharacter(MemberType.Character1);
                string levelId = LevelService.GetCurrentLevelId();
                LevelService.GotoLevelFromSameLocation(levelId, "SpawnPoint_1", levelId, "SpawnPoint_1");
            });
            DebugCommandService.AddCommand("unlockbook", "解锁所有物品图鉴", () =>
            {
                // Marks every item id in the database as discovered in the item book.
                foreach (var id in ItemDatabase.ItemIds)
                {
                    InventoryService.TryDiscoverNewItem(id);
                }
            });
            DebugCommandService.AddCommand("togglecanvas", "开关Canvas", () =>
            {
                // Flips the cached UI canvas's enabled flag; the canvas object itself stays
                // active.
                var canvas = UIService.CanvasCache;
                canvas.enabled = !canvas.enabled;
            });
            DebugCommandService.AddCommand("togglelight", "开关额外光", () => {
                // Each light is flipped on its own, so lights that started on and off end up
                // reversed rather than all matching.
                var lightBehaviours=UnityEngine.GameObject.FindObjectsOfType<LightBehaviour>();
                foreach(var behaviour in lightBehaviours)
                {
                    behaviour.LightReference.enabled = !behaviour.LightReference.enabled;
                }
            });
            // The level indexes QualitySettings.names; a level at or past the number of names
            // throws with a message instead of being applied.
            DebugCommandService.AddCommand<int>("graphiclevel", "设置图像质量", (level) => {
                var names = QualitySettings.names;
                if(level< names.Length)
                {
                    QualitySettings.SetQualityLevel(level);
                    UnityEngine.Debug.Log("设置图像质量等级为" + names[level]);
                }
                else
                {
                    throw new Exception($"level:{level} 超出质量等级数量");
                }
            });
            DebugCommandService.AddCommand("toggleshadowstrength", "开关阴影强度", () => {
                // Directional lights are skipped. Strengths within 0.1 of 0 or 1 swap: 0.05
                // becomes 1 and 0.95 becomes 0, while 0.5 is not changed.
                foreach(var light in GameObject.FindObjectsOfType<Light>())
                {
                    if(light.type!= UnityEngine.LightType.Directional)
                    {
                        if (Mathf.Abs(light.shadowStrength - 0) < 0.1f)
                        {
                            light.shadowStrength = 1;
                        }
                        else if (Mathf.Abs(light.shadowStrength - 1) < 0.1f)
                        {
                            light.shadowStrength = 0;
                        }
                    } 
                }
            });
            DebugCommandService.AddCommand("togglevsync", "开关垂直同步", () => {
                // Only toggles between 0 and 1; a vSyncCount of 2 or more is left as it is.
                if(QualitySettings.vSyncCount==1)
                {
                    QualitySettings.vSyncCount = 0;
                    Debug.Log("关闭垂直同步");
                    return;
                }
                if (QualitySettings.vSyncCount == 0)
                {
                    QualitySettings.vSyncCount = 1;
                    Debug.Log("开启垂直同步");
                    return;
                }
            });
            DebugCommandService.AddCommand<int>("setframerate", "设置目标帧率", (value) => {
                // The old target frame rate is logged before the new value is assigned.
                Debug.Log(string.Format("目标帧率{0}->{1}", Application.targetFrameRate, value));
                Application.targetFrameRate = value;
            });
            // Only "720p", "1080", "2k" and "4k" are recognised, each switching to fullscreen at
            // that size. Note that the 1080 key has no "p". Any other text does nothing.
            DebugCommandService.AddCommand<string>("res", "设置分辨率", (targetResolution) => {
                switch (targetResolution)
                {
                    case "720p":
                        Screen.SetResolution(1280, 720, true);
                        Debug.Log("设置分辨率为1280x720");
                        break;
                    case "1080":
                        Screen.SetResolution(1920, 1080, true);
                        Debug.Log("设置分辨率为1920x1080");
                        break;
                    case "2k":
                        Screen.SetResolution(2560, 1440, true);
                        Debug.Log("设置分辨率为2560x1440");
                        break;
                    case "4k":
                        Screen.SetResolution(3840, 2160, true);
                        Debug.Log("设置分辨率为3840x2160");
                        break;
                    default:
                        break;
                }
            });
            // Locks HP on both the main player and the partner, each only if present.
            DebugCommandService.AddCommand("lockhp", "锁定HP", () => {
                var anlingPlayer = CharacterService.GetMainPlayer();
                if (anlingPlayer != null) 
                {
                    anlingPlayer.LockHP = true;
                }
                var codyPlayer = CharacterService.GetPartnerPlayer();
                if (codyPlayer != null)
                {
                    codyPlayer.LockHP = true;
                }
            });
            DebugCommandService.AddCommand<int>("setday", "设置天数", day => {
                // A negative day becomes a large unsigned value: -1 becomes 4294967295.
                TimeService.SetCurrentDay((uint)day);
            });
            DebugCommandService.AddCommand<string>("gotolevel", "切换关卡", (levelId) => {
                // Uses SpawnPoint_1 both as the exit point and the entry point in the target
                // level.
                LevelService.GotoLevelFromSameLocation(levelId, "SpawnPoint_1", levelId, "SpawnPoint_1");
            });
            DebugCommandService.AddCommand<string,string>("addbuff", "添加buff", (role,buffId) => {
                // The buff instance is fetched before the role check. A role other than the exact
                // "Anling" or "Cody" gives the buff to nobody.
                var buffInstance = CharacterBuffSystem.Instance.GetBuffInstance(buffId);
                if (role == "Anling")
                {
                    AnlingService.AddBuff(buffInstance);
                }
                else if (role == "Cody")
                {
                    CodyService.AddBuff(buffInstance);
                }
            });
            DebugCommandService.AddCommand<string,int>("addsymptom", "添加症状", (symptomId,level) => {
                // The integer is cast straight to SymptomLevelType, so it must match one of that
                // enum's underlying values.
                AnlingService.AddSymptom(symptomId, (SymptomLevelType)level);
            });
            DebugCommandService.AddCommand<string>("removesymptom", "移除症状", (symptomId) => {
                AnlingService.RemoveSymptom(AnlingService.GetSymptom(symptomId));
            });
            // Unlocks every location without the key-information prompts; unlockmapwithinfo below
            // unlocks them with prompts.
            DebugCommandService.AddCommand("unlockmap", "解锁地图", () =>
            {
                var allLocations=GameLocationService.GetAllLocations();
                GameLocationService.UnlockLocations(allLocations);
            });
            DebugCommandService.AddCommand<string>("unlocklocation", "解锁指定Location", (locationId) =>
            {
                GameLocationService.UnlockLocations(new[] { locationId });
            });
            DebugCommandService.AddCommand("unlockmapwithinfo", "解锁地图并允许弹出重要信息提示", () =>
            {
                GameLocationService.UnlockLocationsWithKeyInfo(GameLocationService.GetAllLocations());
            });
            DebugCommandService.AddCommand("graphicsapi", "查看图形API", () =>
            {
                Debug.Log(SystemInfo.graphicsDeviceVersion);
            });
            DebugCommandService.AddCommand("unlockendlessmode", "解锁无尽模式", () =>
            {
                Save.PublicSaveService.UnlockEndlessMode();
            });
            DebugCommandService.AddCommand("passhometask", "跳过家中新手任务", () =>
            {
                var questInstanceID = "QuestID_MainQuest";
                StorylineService.SetTaskState(questInstanceID, "TaskID_SceneBehavior_GameBeginning1L", QuestState.COMPLETED);
                StorylineService.SetTaskState(questInstanceID, "TaskID_SceneBehavior_GameBeginning2L", QuestState.COMPLETED);
                StorylineService.SetTaskState(questInstanceID, "TaskID_SceneBehavior_GameBeginningUnlock", QuestState.COMPLETED);
                StorylineService.SetTaskState(questInstanceID, "TaskID_SceneBehavior_GetKey", QuestState.COMPLETED);
            });
            DebugCommandService.AddCommand<string>("learnskill", "解锁技能", (skillId) =>
            {
                CodyService.LearnSkill(skillId);
            });
            // Runs the spawn without awaiting it; GlobalRuntime.Token cancels the wait for the
            // in-game state.
            DebugCommandService.AddCommand<int>("spawnitem", "随机生成Item",
                (count)=> SpawnAsync(count, GlobalRuntime.Token).Forget());

            DebugCommandService.AddCommand <string>("getsettingitem", "获取设定选项", (typeStr) => {
                // Unknown setting names are ignored and nothing is logged.
                if(Enum.TryParse<SettingType>(typeStr,out var setting))
                {
                    var settingItem = DifficultyService.GetSettingItem(setting);
                    Debug.Log("term:"+settingItem.term+",descriptionTerm:"+settingItem.descriptionTerm);
                    foreach (var setLevel in settingItem.levels)
                    {
                        Debug.Log(setLevel.ToString());
                    }
                }
            });
            DebugCommandService.AddCommand("getworldsetting", "获取设定", () => {
                var worldSetting = DifficultyService.GetSettingOfCurrentWorld();
                var specialInformationLevel = worldSetting.GetSettingValue(SettingType.Information);
                Debug.Log(worldSetting.ToString());
            });
            DebugCommandService.AddCommand<string>("getpresetworldsetting", "获取设定", (typeStr) => {
                // Information is set to 2 on the returned preset before it is printed.
                if (Enum.TryParse<DifficultyType>(typeStr, out var type))
                {
                    var worldSetting = DifficultyService.GetPresetWorldSetting(type);
                    worldSetting.SetSettingValue(SettingType.Information, 2);
                    Debug.Log(worldSetting.ToString());
                }
            });
            DebugCommandService.AddCommand("showdamage", "显示伤害", () => {
                DamageNumberService.ShowDamage = !DamageNumberService.ShowDamage;
            });
            DebugCommandService.AddCommand("cheatmode", "作弊模式", () => {
                GameSetting.CheatMode = true;
            });

            DebugCommandService.AddCommand("recordchaptersave", "记录章节存档", () => {
                Save.LoadSaveSystem.Instance.RecordChapterSave();
            });

            DebugCommandService.AddCommand("loadchaptersave", "载入章节存档", () => {
                Save.LoadSaveSystem.Instance.LoadChapterSave();
            });

            DebugCommandService.AddCommand("querycountdowntime", "查询理智线倒计时剩余时间", () => {
                (int days, int hour,int minute,int second) = TimeService.ConvertTicksToDateTime(CountdownService.GetCountdownRemainTime("AnlingChoiceHumanCountdown"));
                Debug.Log($"{days}天{hour}小时{minute}分{second}秒");
            });

            DebugCommandService.AddCommand<string>("anlingmakechoice", "Anling选择剧情分支", (choiceTypeStr) => {
                // Enum.Parse throws on an unknown choice name, unlike the TryParse used by the
                // weather and setting commands.
                var choiceType =(AnlingChoiceType)Enum.Parse(typeof(AnlingChoiceType), choiceTypeStr);
                Storyline.StorylineSystem.Instance.AnlingMakeChoice(choiceType);
            });
            DebugCommandService.AddCommand("codysick", "Cody生病", () => {
                // Cody's sickness is triggered by setting Health to 0.
                CodyService.SetAttributeValue("Health", 0);
            });
            DebugCommandService.AddCommand("codyleavehome", "Cody离家出走", () => {
                CodyService.LeaveHome(false);
            });
            DebugCommandService.AddCommand("codyreturn", "Cody从离家出走状态回来", () => {
                CodyService.Return();
            });
            DebugCommandService.AddCommand("acticescene", "显示当前激活的场景", () =>
            {
                Debug.Log(SceneManager.GetActiveScene().name);
            });
            DebugCommandService.AddCommand("lightmap", "列出当前Lightmap", () => {
                // Logs the lightmap count, then each entry's color texture name, or "null" when an
                // entry has no color texture.
                var lightmapDatas = LightmapSettings.lightmaps;
                Debug.Log("Lightmap数量:" + lightmapDatas.Length);
                for(int i=0;i< lightmapDatas.Length; i++)
                {
                    if (lightmapDatas[i].lightmapColor != null)
                    {
                        Debug.Log($"Lightmap{i} :  {lightmapDatas[i].lightmapColor.name}");
                    }
                    else
                    {
                        Debug.Log($"Lightmap{i} :  null");
                    }
                }
            });
            DebugCommandService.AddCommand("enablelightmapdebug", "开启LightmapDebug", () => {
                // Turns on the global LIGHTMAP_DEBUG shader keyword for every shader that has it;
                // disablelightmapdebug turns it off.
                Shader.EnableKeyword("LIGHTMAP_DEBUG");
            });
            DebugCommandService.AddCommand("disablelightmapdebug", "关闭LightmapDebug", () => {
                Shader.DisableKeyword("LIGHTMAP_DEBUG");
            });
            DebugCommandService.AddCommand<string>("addblueprint", "添加蓝图", (blueprintId) => {
                CraftService.AddBlueprint(blueprintId);
            });
            DebugCommandService.AddCommand("refreshdungeon", "刷新副本", () => {
                DungeonService.ForceRefreshDungeon();
            });
            // Sets a global scale on character move speed.
            DebugCommandService.AddCommand<float>("movespeedscale", "设置移动速度", value =>
            {
                CharacterService.MoveSpeedScale = value;
            });
            DebugCommandService.AddCommand("togglegizmos", "开关gizmos", () => {
                SearchTarget.GizmosEnable = !SearchTarget.GizmosEnable;
            });
            DebugCommandService.AddCommand("qualitysetting", "画质设定", () => {
                // Reads the pipeline set for the current quality level, not the global
                // GraphicsSettings asset used by antialiasing and softshadow.
                var asset = QualitySettings.renderPipeline as UniversalRenderPipelineAsset;
                Debug.Log("当前渲染管线:" + asset);
                Debug.Log($"分辨率:{Screen.width}x{Screen.height}");
                Debug.Log($"msaaSampleCount:{asset.msaaSampleCount}");
                Debug.Log($"supportsCameraDepthTexture:{asset.supportsCameraDepthTexture}");
                Debug.Log($"supportsCameraOpaqueTexture:{asset.supportsCameraOpaqueTexture}");
                Debug.Log($"supportsHDR:{asset.supportsHDR}");
                Debug.Log($"supportsDynamicBatching:{asset.supportsDynamicBatching}");
                Debug.Log($"supportsMixedLighting:{asset.supportsMixedLighting}");
                Debug.Log($"supportsTerrainHoles:{asset.supportsTerrainHoles}");
                Debug.Log("fsr:" + asset.amdFSR);
                Debug.Log($"renderScale:{asset.renderScale}");
                Debug.Log($"mainLightRenderingMode:{asset.mainLightRenderingMode}");
                Debug.Log($"mainLightShadowmapResolution:{asset.mainLightShadowmapResolution}");
                Debug.Log($"additionalLightsRenderingMode:{asset.additionalLightsRenderingMode}");
                Debug.Log($"additionalLightsShadowmapResolution:{asset.additionalLightsShadowmapResolution}");
                Debug.Log($"shadowDistance:{asset.shadowDistance}");
                Debug.Log($"shadowCascadeCount:{asset.shadowCascadeCount}");
                Debug.Log($"supportsSoftShadows:{asset.supportsSoftShadows}");
                Debug.Log($"useSRPBatcher:{asset.useSRPBatcher}");
            });
            DebugCommandService.AddCommand("clearach", "清理成就", () => {
                AchievementService.Platform_Achievement_AllClear();
            });
            DebugCommandService.AddCommand("test", "自动切换场景测试卡死bug", () =>
            {
                // Instantiates the scene-switch test prefab through Addressables. The returned
                // handle is not kept.
                UnityEngine.AddressableAssets.Addressables.InstantiateAsync("Assets/_GameAssets/Groups/DefaultLocalGroup/SwitchLevelTest.prefab");
            });
            DebugCommandService.AddCommand("printcurrentselection", "打印当前UI选择物体", () => {
                Debug.Log(EventSystem.current.currentSelectedGameObject);
            });
            DebugCommandService.AddCommand("inherittest", "继承测试", () => {
                // Starts a new story game with mode id "auto" and the current world passed in.
                GameBoot.GameNewBoot(GameModeType.Story, default, "auto", World.GameWorldBase.Instance);
            });
        }
        /// <summary>
        /// The explicit interface version forwards to the private static overload, which removes
        /// any existing command first.
        /// </summary>
        void ICommandAddHandler.AddCommand(string command, string description, Action method)
        {
            AddCommand(command, description, method);
        }
        /// <summary>
        /// Unlike the interface version, this public static overload adds the command without first
        /// removing one of the same name.
        /// </summary>
        public static void AddCommand<T>(string command, string description, Action<T> method)
        {
            DebugLogConsole.AddCommand(command, description, method);
        }
        /// <summary>
        /// Waits four frames before focusing the input field, after ShowLogWindow has run. Because
        /// the method is async void, OnUpdate continues at once and does not wait for it.
        /// </summary>
        private async void FocusInputField()
        {
            //因为log菜单刚激活时，对应物体的scale值是0，获取焦点会报错。需要等待物体生效之后再获取焦点
            for (int i = 0; i < 4; i++)
            {
                await Task.Yield();
            }
            // The input field is found by hierarchy path under the console root, so renaming those
            // prefab objects breaks the lookup.
            var inputField = consoleInstance.transform.Find("DebugLogWindow/CommandInputField").GetComponent<InputField>();
            // The field is selected in the EventSystem and activated, so typing goes straight into
            // the command line.
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(inputField.gameObject);
            inputField.ActivateInputField();
        }

        /// <summary>
        /// Creates the console at the scene root only when none exists; otherwise the existing
        /// instance is kept.
        /// </summary>
        private void EnsureConsoleExist()
        {
            if (consoleInstance == null)
            {
                consoleInstance = GameObject.Instantiate(consolePrefab, null).GetComponent<DebugLogManager>();
            }
        }

        /// <summary>
        /// Drops spawnCount random items around the main player, spread over frames so a large
        /// count does not stall a single frame.
        /// </summary>
        static async UniTaskVoid SpawnAsync(int spawnCount, CancellationToken token)
        {
            // Waits until the game state is InGame; cancelling the token ends the wait before any
            // item is dropped.
            await UniTask.WaitUntil(() => GameStateService.CurrentGameState == GameState.InGame,cancellationToken:token);
            var idList = ItemDatabase.ItemIds;
            int counter = 0;
            int currentCount = 0;
            float spawnRadius = 10;
            int countPerFrame = 20;
            // The spawn centre is read once, so moving during spawning does not move the drop
            // area.
            Vector3 spawnCenter = CharacterService.GetMainPlayer().Position;
            for (int i = 0; i < spawnCount; i++)
            {
                // Random.Range with integer bounds excludes the upper bound, so every index from 0
                // to Length-1 can be picked. Each drop is one item placed at a random point within
                // 10 units.
                ItemService.DropItemAtCircleRandom(ItemService.CreateItemInfo(idList[UnityEngine.Random.Range(0, idList.Length)], 1), spawnCenter, spawnRadius, true);
                currentCount++;
                counter++;
                // Yields after every 20 drops. For 50 drops, it logs counts 20 and 40 and yields
                // twice, and the last 10 drops run in the final frame without a log.
                if (counter >= countPerFrame)
                {
                    counter = 0;
                    Debug.Log(string.Format("Current Count:{0}", currentCount));
                    await UniTask.Yield();
                }
            }
        }
    }
}
