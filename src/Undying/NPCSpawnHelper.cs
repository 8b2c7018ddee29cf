/*
 * Builds NPC game objects from three instantiated pieces: a root prefab, a controller prefab and a
 * skin model, each found by an id under fixed asset paths. Empty ids fall back to defaults for the
 * root, the controller and the animator controller. There are two entry points, one driven by an
 * NPCTemplate and one by NpcCharacteristics, and each hands its pieces to the matching Assemble
 * overload. Assemble parents the skin and controller under the root, copies data into the
 * NPCController, binds an NPCActor, attaches a search-target controller and calls Initialize last.
 * Every asset load blocks on WaitForCompletion, so all of this runs synchronously.
 */
using System;
using System.Linq;
using SF;
using Undying.Item;
using Undying.World;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Undying
{
    /// <summary>
    /// NPC 生成器
    /// </summary>
    public static class NPCSpawnHelper
    {
        #region 预制体创建
        /// <summary>
        /// Used by CreatePrefab when the id is null or empty, and passed directly by the
        /// characteristics CreateNPC.
        /// </summary>
        private const string default_prefab = "npc_prefab";
        /// <summary>
        /// Fallback controller id for CreateController, also passed directly by the characteristics
        /// CreateNPC.
        /// </summary>
        private const string default_controller_prefab = "npc_controller";
        /// <summary>
        /// Fallback animator controller id; the characteristics Assemble always uses it, the
        /// template Assemble only when its id is empty.
        /// </summary>
        private const string default_anim_controller_prefab = "Animator_NPC_Adult";
        /// <summary>
        /// 创建NPC预制体
        /// </summary>
        /// <param name="prefabId"></param>
        public static GameObject CreatePrefab(string prefabId)
        {
            // A null or empty id falls back to the default root prefab, so a path is always built
            // from some id.
            if (string.IsNullOrEmpty(prefabId))
                prefabId = default_prefab;
            string path = $"Assets/_GameAssets/Groups/Character_NPC/Common_NPCComp/{prefabId}.prefab";
            
            return SAssetsManager.Instance.Instantiate(path);
        }
        public static GameObject CreateController(string controllerId)
        {
            if (string.IsNullOrEmpty(controllerId))
                controllerId = default_controller_prefab;
            // Controller prefabs sit one folder above the common components that CreatePrefab
            // loads from.
            string path = $"Assets/_GameAssets/Groups/Character_NPC/{controllerId}.prefab";
            return SAssetsManager.Instance.Instantiate(path);
        }
        /// <summary>
        /// Unlike the other creators, this one has no default id, so the caller must supply the
        /// skin id.
        /// </summary>
        public static GameObject CreateFbxModel(string modelId)
        {
            string path = $"Assets/_GameAssets/Groups/Character_NPC/Skins/{modelId}.prefab";
            return SAssetsManager.Instance.Instantiate(path);
        }
        public static RuntimeAnimatorController CreateAnimatorSrc(string animaId)
        {
            if (string.IsNullOrEmpty(animaId))
                animaId = default_anim_controller_prefab;
            string path = $"Assets/_GameAssets/Groups/Character_NPC/{animaId}.controller";
            // Blocks until the addressable load finishes, so the returned controller can be
            // assigned immediately.
            return SAssetsManager.Instance.LoadAsset<RuntimeAnimatorController>(path).WaitForCompletion();
        }
        /// <summary>
        /// Instantiates the search-target prefab, places it at the controller's origin as a child,
        /// and stores it on the controller before initialising it with the controller's transform
        /// as an NPC user.
        /// </summary>
        private static void CreateSearchTargetCrtl(NPCController ctrl)
        {
            
            var searchTargetCtrlObj = SAssetsManager.Instance.Instantiate("SearchTargetController.prefab");
            var searchTargetCtrl = searchTargetCtrlObj.GetComponent<SearchTargetController>();
            searchTargetCtrl.transform.SetParent(ctrl.transform);
            searchTargetCtrl.transform.localPosition = Vector3.zero;
            ctrl.searchTargetCtrl = searchTargetCtrl;
            searchTargetCtrl.InitSearchTargets(ctrl.transform, SearchDetectorUserType.NPC);
        }
        
        #endregion
        #region 通用模板系统（推荐）
        /// <summary>
        /// 使用预定义的NPC模板创建NPC
        /// </summary>
        /// <param name="template">NPC模板</param>
        /// <param name="npcActor">NPC Actor引用</param>
        /// <param name="parent">父对象</param>
        /// <returns>创建的NPC GameObject</returns>
        public static GameObject CreateNPC(
            NPCTemplate template,
            NPCActor npcActor,
            Transform parent)
        {
            var prefabName = template._prefabId;
            var controllerId = template._controllerId;
            var modelId = template._modelId;
            var gameObject = CreatePrefab(prefabName);
            // Only the root prefab is null-checked; when it fails, null is returned before
            // anything is parented or assembled.
            if (gameObject == null)
            {
                Debug.LogError("无法创建NPC Prefab,_prefabId:" + prefabName);
                return null;
            }
            gameObject.name = "NPC_" + template.npcName;
            gameObject.transform.SetParentAndReset(parent);
            var controllerObj = CreateController(controllerId);
            var skin = CreateFbxModel(modelId);
            // Gender is read from the skin before Assemble reparents it, and it is passed with the
            // two voices into SetupActor.
            var gender = GetGenderTypeFromSkin(skin);
            Assemble(template, gameObject, controllerObj, skin);
            string deadVoice = GetDeadVoiceFromSkin(skin);
            string hurtVoice = GetHurtVoiceFromSkin(skin);
            // The caller's actor is filled from the template, gender and voices, and is then bound
            // to the controller on the next lines.
            template.SetupActor(npcActor, gender, deadVoice, hurtVoice);
            var ctrl = controllerObj.GetComponent<NPCController>();
            ctrl.Bind(npcActor);
            // The portrait key uses the last underscore-separated part of the npc id; for an id
            // "a_b_12" the key is Head.spriteatlas[Dialog_12_Normal], and an id with no underscore
            // is used whole.
            string[] parts = template._npcId.Split('_');
            string roleSpriteName= "Head.spriteatlas[Dialog_" + parts.Last() + "_Normal]";
            var roleSprite = SF.PureSingleton<SF.SAssetsManager>.Instance.LoadAsset<Sprite>(roleSpriteName).WaitForCompletion();
            ctrl.RoleSprite = roleSprite;
            return gameObject;
        }
        /// <summary>
        ///     获取性别譬如， 男人女人应该是MaleNPC，FemaleNPC就可以了
        /// </summary>
        /// <param name="model"></param>
        public static GenderType GetGenderTypeFromSkin(GameObject model)
        {
            // A skin without a GenderInfo component counts as GenderType.Default.
            if (model.TryGetComponent(out GenderInfo genderInfo))
                return genderInfo.Gender;
            else
                return GenderType.Default;
        }

        public static string GetDeadVoiceFromSkin(GameObject model)
        {
            // Both voice getters read the same NpcDeadAudio component; a skin without it gets the
            // male died event.
            if(model.TryGetComponent(out global::NpcDeadAudio npcDeadAudio))
                return npcDeadAudio.NpcDeadAudioId;
            else
                return "event:/VO/NPC/Male/Male_Died";
        }

        public static string GetHurtVoiceFromSkin(GameObject model)
        {
            // Falls back to the male hurt event when the skin has no NpcDeadAudio component.
            if(model.TryGetComponent(out global::NpcDeadAudio npcDeadAudio))
                return npcDeadAudio.NpcHurtAudioId;
            else
                return "event:/VO/NPC/Male/Male_Hurt";
        }
        /// <summary>
        /// 创建特征化的NPC
        /// </summary>
        public static GameObject CreateNPC(NpcCharacteristics characteristics, NPCActor npcActor, Transform parent, GameObject root = null,
            GameObject controllerObj = null, GameObject model = null)
        {
            // Root, controller and model may each be passed in prebuilt. Only the null ones are
            // instantiated here: the root and controller from the defaults, the model from the
            // skin id. A random name joins the prefix and base terms, so prefix "Old" with base
            // "Tom" gives NPC_OldTom.
            if (root == null)
                root = CreatePrefab(default_prefab);
            
            //名字
            if (characteristics.isRandomName)
                root.name = "NPC_" + characteristics.preNameTerm + characteristics.baseNameTerm;
            else
                root.name = "NPC_" + characteristics.nameTerm;


            // The root is parented under parent before the controller and skin are attached to it.
            root.transform.SetParentAndReset(parent);

            //控制器
            if (controllerObj == null)
                controllerObj = CreateController(default_controller_prefab);

            if (model == null)
                model = CreateFbxModel(characteristics.skinId);

            Assemble(characteristics, npcActor, root, controllerObj, model);

            // Weapon drop settings come from the "Wild"/"default" dungeon config and are written
            // after Assemble, including its Initialize call, has run.
            DungeonWeaponDrop dungeonWeaponDrop = SingletonData.DungeonResourceConfigDatabase.GetDungeonWeaponDropConfig("Wild", "default");
            NPCController weaponDropper = controllerObj.GetComponent<NPCController>();
            weaponDropper.WeaponDropProbability = dungeonWeaponDrop.HumanWeaponDropRate;
            // The endurance range holds the config's minimum and maximum durability; for example,
            // 20 and 60 give (20, 60).
            weaponDropper.WeaponDropEnduranceRange = new UnityEngine.Vector2Int(dungeonWeaponDrop.DurableMin, dungeonWeaponDrop.DurableMax);
            return root;
        }
        #endregion


        #region 模板装配系统
        /// <summary>
        /// 装配NPC - 使用预定义模板
        /// </summary>
        /// <param name="template">NPC生成模板</param>
        /// <param name="parent">父对象</param>
        /// <param name="controller">控制器对象</param>
        /// <param name="skin">皮肤模型对象</param>
        public static void Assemble(NPCTemplate template, GameObject parent, GameObject controller, GameObject skin)
        {
            string npcId = template._npcId;
            // An npc id absent from the world's npc table gets a fresh save built from the
            // template, so the controller is still bound before Initialize; a caller with an actor
            // of its own binds that one afterwards.
            NPCActor npcActor = GameWorldBase.Instance.npcTable.npsList.FirstOrDefault(x=>x.NpcId == template._npcId)
                ?? template.GetNpcInitSave();
            // The tag is added only when the template has one.
            if(template._npcTag)
                parent.GetComponent<UnityAtomsCustom.AtomicTags>().AddTag(template._npcTag);
            #region 读取npc基础数据

            //加载EnemyData
            EnemyData enemyData = template._enemyData;

            //绑定Enemy到父对象
            Enemy enemy = parent.GetComponent<Enemy>();
            // The same EnemyData goes to the Enemy component here and to the controller through
            // SetEnemyData below.
            enemy.enemyData = enemyData;

            //获取模型参数
            UnityEngine.Vector3 skinOffset = template._modelOffset;
            string animControllerId = template._animControllerId;

            //配置皮肤模型 - 调整位置和动画控制器
            skin.transform.SetParent(parent.transform);
            // The skin sits at the template's model offset with an identity local rotation.
            skin.transform.localPosition = skinOffset;
            skin.transform.localRotation = UnityEngine.Quaternion.identity;

            UnityEngine.Animator animator = skin.GetComponent<UnityEngine.Animator>();
            // Skins without an Animator get no controller; an empty animator id is mapped to the
            // default by CreateAnimatorSrc.
            if (animator != null)
                animator.runtimeAnimatorController = CreateAnimatorSrc(animControllerId);
            controller.transform.SetParentAndReset(parent.transform);

            NPCController ctrl = controller.GetComponent<NPCController>();
            var npcMaxHp = template._npcMaxHp;
            // Max HP is scaled by the zombie HP multiplier and truncated toward zero; for example,
            // 101 × 1.5 = 151.5 becomes 151.
            ctrl._npcMaxHp = (int)(npcMaxHp * ZombieService.GetHpMultiplier());
            ctrl.EnemyParent = enemy;
            ctrl.ModelTransform = skin.transform;
            // Renderer arrays are gathered from the skin and its active children only after the
            // skin has been parented.
            ctrl.skinnedMeshRenderers = ctrl.ModelTransform.GetComponentsInChildren<SkinnedMeshRenderer>();
            ctrl.meshRenderers = ctrl.ModelTransform.GetComponentsInChildren<MeshRenderer>();
            ctrl.SetEnemyData(enemyData);
            #endregion
            #region NPC扩展数据
            string nameTerm = template._npcName;
            float escapePercentage = template._escapePercentage;
            var orginalScale = template._movementData;
            bool cantMove = template._cantMove;
            bool godNpc = template._godNpc;
            string weaponId = template._weaponId;
            // ToArray gives the controller its own array rather than the template's collection.
            var tradeInfos = template._tradeInfos.ToArray();
            var enemyBodyType = template._enemyBodyType;
            string dropCheckTaskId = template._dropCheckTaskId;
            var dropItems = template._dropItems;
            var talkDef = template._npcTalkDef;
            var demandItemType = template.demandItemType;
            var worthDelta = template._playerTradeWorthDelta;
            var attackDefs = template._attackDef;

            global::YarnProgram yarnProgram = null;
            // The Yarn program is loaded only when the reference has a valid runtime key;
            // otherwise the controller gets null.
            if (template._yarnProgramRef.RuntimeKeyIsValid())
            {
                yarnProgram = LoadAsset<global::YarnProgram>(template._yarnProgramRef);
            }
            string startNode = template._yarnStartNode;
            bool dropWeaponWhenDead = template.dropWeaponWhenDead;

            ctrl.NameTerm = nameTerm;
            ctrl.EscapePercentage = escapePercentage;
            ctrl._movementData = orginalScale;
            ctrl._cantMove = cantMove;
            ctrl._godNpc = godNpc;
            ctrl.WeaponId = weaponId;
            ctrl._tradeInfos = tradeInfos;
            ctrl._enemyBodyType = enemyBodyType;
            ctrl._dropCheckTaskId = dropCheckTaskId;
            ctrl._dropItems = dropItems;
            ctrl.NpcTalkDef = talkDef;
            ctrl._yarnProgram = yarnProgram;
            ctrl._yarnStartNode = startNode;
            ctrl.DemandItemType = demandItemType;
            ctrl.PlayerTradeWorthDelta = worthDelta;
            ctrl.AttackDef = attackDefs;
            ctrl.DropWeaponWhenDead = dropWeaponWhenDead;
            ctrl.MaxBagCellCount = template.MaxBagCellCount;
            // Friendship data is looked up by npc id. When it is found, the controller gets a new
            // FriendshipLink holding the same linked NPCs and relationship values; when it is not,
            // the controller's existing value is left untouched.
            FriendshipLink friendshipLink = SingletonData.NpcFriendshipLinkDatabase.GetFriendshipLinkData(npcId);
            if (friendshipLink != null)
            {
                ctrl.FriendshipLink = new FriendshipLink
                {
                    linkedNPCs = friendshipLink.linkedNPCs,
                    _linkNpcRelationship = friendshipLink._linkNpcRelationship
                };
            }
            var npcZombieTemplate = template._npcZombieTemplate;
            bool npcFogZombieTemplate = template.npcFogZombieTemplate != null;
            // Either a zombie template or a fog zombie template makes the NPC become a zombie
            // after death.
            ctrl.BecomeZombieAfterDeath = npcZombieTemplate != null || npcFogZombieTemplate;
            var dailyBehavior = template._npcBehavior;
            ctrl.DailyBehavior = dailyBehavior;
            #endregion
            
            // Binding, search-target setup and Initialize come last, after every field above is
            // set.
            ctrl.Bind(npcActor);
            CreateSearchTargetCrtl(ctrl);
            ctrl.Initialize();
        }
        /// <summary>
        /// Loads an addressable synchronously and registers its handle with GameAssetService for
        /// automatic release.
        /// </summary>
        private static T LoadAsset<T>(AssetReference assetRef)
        {
            var handle = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<T>(assetRef);
            GameAssetService.RegisterAutoReleaseHandle(handle);
            return handle.WaitForCompletion();
        }
        #endregion
        /// <summary>
        /// 特征化的NPC，NPC携带武器类型，是WPC但没有武器。
        /// </summary>
        public static void Assemble(NpcCharacteristics characteristics, NPCActor npcActor, GameObject parent, GameObject controller,
            GameObject skin)
        {
            // Throws when the weapon id has no related info, because both the enemy data and the
            // attacks come from it.
            WeaponRelatedInfo weaponRelatedInfo = SingletonData.NpcWeaponRelatedInfoDatabase.GetWeaponRelatedInfoData(characteristics.weaponId);
            if (weaponRelatedInfo == null)
            {
                throw new Exception("无法找到NPC武器数据，weaponId:" + characteristics.weaponId);
            }

            int hp = characteristics.maxHp;
            // Characteristic NPCs always use the default animator controller and a zero model
            // offset.
            string animControllerId = default_anim_controller_prefab;
            EnemyData enemyData = weaponRelatedInfo.enemyData;

            Enemy enemy = parent.GetComponent<Enemy>();
            enemy.enemyData = enemyData;

            UnityEngine.Vector3 skinOffset = UnityEngine.Vector3.zero;
            //配置皮肤模型 - 调整位置和动画控制器
            skin.transform.SetParent(parent.transform);
            skin.transform.localPosition = skinOffset;
            skin.transform.localRotation = UnityEngine.Quaternion.identity;

            UnityEngine.Animator animator = skin.GetComponent<UnityEngine.Animator>();
            if (animator != null)
                animator.runtimeAnimatorController = CreateAnimatorSrc(animControllerId);
            controller.transform.SetParentAndReset(parent.transform);

            NPCController ctrl = controller.GetComponent<NPCController>();
            // Uses the same HP scaling as the template path, applied to the characteristic's max
            // HP.
            ctrl._npcMaxHp = (int)(hp * ZombieService.GetHpMultiplier());
            ctrl.EnemyParent = enemy;
            ctrl.ModelTransform = skin.transform;
            ctrl.skinnedMeshRenderers = ctrl.ModelTransform.GetComponentsInChildren<SkinnedMeshRenderer>();
            ctrl.meshRenderers = ctrl.ModelTransform.GetComponentsInChildren<MeshRenderer>();
            ctrl.SetEnemyData(enemyData);

            bool isRandomName = characteristics.isRandomName;
            string preNameTerm = characteristics.preNameTerm;
            string baseNameTerm = characteristics.baseNameTerm;
            string nameTerm = characteristics.nameTerm;
            int escapePercentage = 0;
            
            // Fixed movement data and a zero escape percentage replace the per-template values;
            // the move and god flags below stay false.
            UnityEngine.Vector3 orginalScale = new UnityEngine.Vector3(1.6f, 360f, 10f);
            bool cantMove = false;
            bool godNpc = false;
            string weaponId = characteristics.weaponId;
            NPCData_Trade[] tradeInfos = null;
            // Without a trade config id, the controller gets null trade infos rather than an empty
            // array.
            if (!string.IsNullOrEmpty(characteristics.tradeConfigId))
                tradeInfos = SingletonData.NpcTradeConfigDatabase.GetTradeConfigData(characteristics.tradeConfigId).configs;
            EnemyBodyType enemyBodyType = EnemyBodyType.NormalMale;
            string dropCheckTaskId = string.Empty;
            global::ItemDescription[] dropItems = System.Array.Empty<global::ItemDescription>();
            // An empty talk config id leaves talkConfig null, which in turn makes the Yarn
            // program, start node and talk definition below null too.
            NpcTalkConfig talkConfig = string.IsNullOrEmpty(characteristics.talkConfigId) ? null : SingletonData.NpcTalkConfigDatabase.GetNpcTalkConfigData(characteristics.talkConfigId);
            BaseType demandItemType = characteristics.demandItemType;
            // A fixed player trade worth delta shared by all characteristic NPCs.
            float worthDelta = 0.8f;
            EnemyAttackDef[] attackDefs = weaponRelatedInfo.attackDefs;
            global::YarnProgram yarnProgram = talkConfig == null ? null : LoadAsset<global::YarnProgram>(talkConfig.yarnProgramRef);
            string startNode = talkConfig == null ? null : talkConfig.startNode;
            ctrl.IsRandomName = isRandomName;
            ctrl.PreNameTerm = preNameTerm;
            ctrl.BaseNameTerm = baseNameTerm;
            ctrl.NameTerm = nameTerm;
            ctrl.EscapePercentage = escapePercentage;
            ctrl._movementData = orginalScale;
            ctrl._cantMove = cantMove;
            ctrl._godNpc = godNpc;
            ctrl.WeaponId = weaponId;
            ctrl._tradeInfos = tradeInfos;
            ctrl._enemyBodyType = enemyBodyType;
            ctrl._dropCheckTaskId = dropCheckTaskId;
            ctrl._dropItems = dropItems;
            ctrl.NpcTalkDef = talkConfig == null ? null : talkConfig.talkDef;
            ctrl._yarnProgram = yarnProgram;
            ctrl._yarnStartNode = startNode;
            ctrl.DemandItemType = demandItemType;
            ctrl.PlayerTradeWorthDelta = worthDelta;
            ctrl.AttackDef = attackDefs;
            // Characteristic NPCs always drop their weapon and never turn into zombies.
            ctrl.DropWeaponWhenDead = true;
            ctrl.BecomeZombieAfterDeath = false;
            // Daily behaviour is the shared default from SingletonData.
            NPCData_Behavior dailyBehavior = SingletonData.DefaultNPCBehavior;
            ctrl.DailyBehavior = dailyBehavior;

            ctrl.Bind(npcActor);
            CreateSearchTargetCrtl(ctrl);
            ctrl.Initialize();
        }
    }
}
