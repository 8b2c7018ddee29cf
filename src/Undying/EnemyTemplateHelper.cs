/*
 * Builds a spawned enemy from an EnemyTemplate by loading Addressables content synchronously.
 * SpawnEnemy instantiates three pieces: the body prefab at the spawn pose, the skin model with its
 * material and animator controller, and the controller prefab. Assemble then parents the
 * controller and skin under the body, applies stats, attaches a health bar, sets voice ids and
 * initializes the controller. Skin content comes either from the template's appearance config or
 * from addresses derived from its enemy type, material group and anim type. Material and animator
 * handles are registered with GameAssetService for automatic release.
 */
using System;
using SF;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Undying
{
    public static class EnemyTemplateHelper
    {
        /// <summary>
        /// Shader property id resolved once; CreateMaterial sets the no-blood texture through it.
        /// </summary>
        private static readonly int MainTexture = Shader.PropertyToID("_Base_Texture");

        private const string PrefabPath = "Assets/_GameAssets/character/enemy/";

        private const string default_enemy_prefab = "zombie_prefab.prefab";

        private const string default_controller_prefab = "Controller_Enemy_Zombie_Default";

        private const string default_anim_controller_prefab = "zombieAnimator.controller";

        /// <summary>
        /// Null or empty prefab ids fall back to the default zombie prefab. The id is appended
        /// as-is to the enemy folder, so it carries its own extension, as the default does.
        /// </summary>
        private static GameObject InstantiateEnemyGameObject(string prefabId, Vector3 pos, Quaternion rotation)
        {
            if (string.IsNullOrEmpty(prefabId))
            {
                prefabId = default_enemy_prefab;
            }

            var address = PrefabPath + prefabId;
            return Addressables
                .InstantiateAsync(address, pos, rotation)
                .WaitForCompletion();
        }

        /// <summary>
        /// Null or empty ids fall back to the default controller. Unlike the body id, this one gets
        /// .prefab appended and sits in a fixed controller folder.
        /// </summary>
        private static GameObject InstantiateController(string controllerId)
        {
            if (string.IsNullOrEmpty(controllerId))
            {
                controllerId = default_controller_prefab;
            }

            var address = $"Assets/_GameAssets/Groups/Character_Zombie/controller/enemy_controller/{controllerId}.prefab";

            return Addressables
                .InstantiateAsync(address, instantiateInWorldSpace: false)
                .WaitForCompletion();
        }

        /// <summary>
        /// Instantiates the skin at an address, blocks until it exists, then applies the material
        /// and animator through ConfigSkin; the out handle is not registered for release here.
        /// </summary>
        private static GameObject GetSkinAndAsyncOperationHandle(string address, Material mat,
            RuntimeAnimatorController animatorController, out AsyncOperationHandle<GameObject> handle)
        {
            handle = Addressables.InstantiateAsync(address, instantiateInWorldSpace: false);
            //不需要释放，目前内部存有骨骼动画信息

            var modelGo = handle.WaitForCompletion();
            ConfigSkin(modelGo, mat, animatorController);
            return modelGo;
        }

        private static GameObject GetSkinAndAsyncOperationHandle(AssetReference assetReference,
            out AsyncOperationHandle<GameObject> handle)
        {
            handle = Addressables.InstantiateAsync(assetReference);
            return handle.WaitForCompletion();
        }

        /// <summary>
        /// Sets the material on the first SkinnedMeshRenderer in the model's children only when
        /// both exist, and zeroes the local position. It then assigns the controller to an Animator
        /// on the root, if there is one, even when that controller is null.
        /// </summary>
        private static void ConfigSkin(GameObject modelGo, Material mat, RuntimeAnimatorController animatorController)
        {
            var skin = modelGo.transform;
            if (skin != null)
            {
                var skinRender = skin.GetComponentInChildren<SkinnedMeshRenderer>();
                if (skinRender != null && mat != null)
                {
                    skinRender.material = mat;
                }

                skin.localPosition = Vector3.zero;
                var skinAnimator = skin.GetComponent<Animator>();
                if (skinAnimator != null)
                {
                    skinAnimator.runtimeAnimatorController = animatorController;
                }
            }
        }

        /// <summary>
        /// Loads a material by address and blocks until it is ready; the handle goes back to the
        /// caller to register.
        /// </summary>
        private static Material GetMaterialAdnAsyncOperationHandle(string address,
            out AsyncOperationHandle<Material> handle)
        {
            handle = Addressables.LoadAssetAsync<Material>(address);
            //不需要释放Material
            return handle.WaitForCompletion();
        }

        /// <summary>
        /// Same load keyed by an AssetReference, with the material read from handle.Result after
        /// waiting.
        /// </summary>
        private static Material GetMaterialAndAsyncOperationHandle(AssetReference assetReference,
            out AsyncOperationHandle<Material> handle)
        {
            handle = Addressables.LoadAssetAsync<Material>(assetReference);
            handle.WaitForCompletion();
            return handle.Result;
        }

        /// <summary>
        /// Returns the loaded material unchanged unless blood is disabled in the game settings and
        /// a no-blood texture exists. In that case it returns an instantiated copy with its base
        /// texture swapped, so the loaded material asset itself is not modified.
        /// </summary>
        private static Material CreateMaterial(Material original, Texture noBloodTexture)
        {
            var mat = original;
            if (!SingletonData.GameSetting._enableBlood && noBloodTexture != null)
            {
                var instancedMat = UnityEngine.Object.Instantiate(original);
                instancedMat.SetTexture(MainTexture, noBloodTexture);
                mat = instancedMat;
            }

            return mat;
        }

        private static RuntimeAnimatorController GetAnimatorAndAsyncOperationHandle(string address,
            out AsyncOperationHandle<RuntimeAnimatorController> handle)
        {
            handle = Addressables.LoadAssetAsync<RuntimeAnimatorController>(address);

            //不需要释放RuntimeAnimatorController
            return handle.WaitForCompletion();
        }

        /// <summary>
        /// Returns the load handle without waiting on it or registering it for release, leaving
        /// both to the caller.
        /// </summary>
        private static AsyncOperationHandle<RuntimeAnimatorController> CreateAnimatorByAssetReference(
            AssetReference assetReference)
        {
            var handle = Addressables.LoadAssetAsync<RuntimeAnimatorController>(assetReference);
            return handle;
        }

        /// <summary>
        /// Copies the template's data onto the body's Enemy component and scales max HP by the
        /// zombie HP multiplier, with the int cast dropping the fraction: 90 × 1.15 = 103.5 becomes
        /// 103. Current HP starts full.
        /// </summary>
        private static void ApplyData(GameObject enemy, EnemyTemplate template)
        {
            var realEnemy = enemy.GetComponent<Enemy>();
            var data = template.EnemyData;
            realEnemy.enemyData = data;
            realEnemy.MaxHp = (int)(data._maxHp * ZombieService.GetHpMultiplier());
            realEnemy.Hp = realEnemy.MaxHp;
        }

        /// <summary>
        /// The three pieces are created in this order and each load blocks; if any comes back null,
        /// Assemble returns without wiring them.
        /// </summary>
        public static GameObject SpawnEnemy(EnemyTemplate template, Vector3 pos, Quaternion rotation)
        {
            var enemy = InstantiateEnemyGameObject(template.PrefabId, pos, rotation);
            var skin = InstantiateSkin(template);
            var controller = InstantiateController(template.ControllerId);
            Assemble(template, enemy, controller, skin);
            return enemy;
        }

        private static GameObject InstantiateSkin(EnemyTemplate template)
        {
            GameObject modelGo;
            if (template.AppearanceConfig != null)
            {
                // Appearance path: the config supplies model and material references and the
                // animator comes from its own reference. The material is applied without the
                // no-blood swap that CreateMaterial does on the other path.
                var (assetReference, materialRef) = template.AppearanceConfig.GetAppearance();
                var mat =
                    GetMaterialAndAsyncOperationHandle(materialRef, out AsyncOperationHandle<Material> materialHandle);

                GameAssetService.RegisterAutoReleaseHandle(materialHandle);
                var animator =
                    LoadAsset<RuntimeAnimatorController>(template.AppearanceConfig.AnimatorControllerRef);
                modelGo = GetSkinAndAsyncOperationHandle(assetReference, out AsyncOperationHandle<GameObject> handle);
                ConfigSkin(modelGo, mat, animator);
            }
            else
            {
                // GetMatAddress is evaluated before template.NoBloodTexture because C# evaluates
                // arguments left to right. That call runs GetMaterial and sets the texture index,
                // so the no-blood texture matches the chosen material.
                var mat = CreateMaterial(GetMaterialAdnAsyncOperationHandle(GetMatAddress(template),
                    out AsyncOperationHandle<Material> matHandle), template.NoBloodTexture);

                GameAssetService.RegisterAutoReleaseHandle(matHandle);
                var controller = GetAnimatorAndAsyncOperationHandle(GetAnimatorControllerAddress(template),
                        out var controllerHandle)
                    ;
                GameAssetService.RegisterAutoReleaseHandle(controllerHandle);

                modelGo = GetSkinAndAsyncOperationHandle(GetModelAddress(template), mat, controller,
                    out AsyncOperationHandle<GameObject> gameObjectHandle);
            }

            return modelGo;
        }

        /// <summary>
        /// Generic load that registers its handle for automatic release before blocking on the
        /// result.
        /// </summary>
        private static T LoadAsset<T>(AssetReference assetReference)
        {
            var handle = Addressables.LoadAssetAsync<T>(assetReference);
            GameAssetService.RegisterAutoReleaseHandle(handle);
            return handle.WaitForCompletion();
        }

        /// <summary>
        /// The material folder depends on the enemy type, Zombie or NPC, and any other type throws
        /// ArgumentOutOfRangeException. A Random template calls GetMaterial here, so each call may
        /// pick a new material and overwrite the stored texture index.
        /// </summary>
        private static string GetMatAddress(EnemyTemplate template)
        {
            var address = string.Empty;
            switch (template.EnemyType)
            {
                case EnemyType.Zombie:
                    address =
                        $"Assets/_GameAssets/Groups/Character_Zombie_Art/material/{template.GetMaterial()}.mat";
                    break;
                case EnemyType.NPC:
                    address =
                        $"Assets/_GameAssets/Groups/Character_NPC_Art/material/{template.GetMaterial()}.mat";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return address;
        }

        /// <summary>
        /// Zombies load from the Prefabs folder and NPCs from Skins; other types throw.
        /// </summary>
        private static string GetModelAddress(EnemyTemplate template)
        {
            string address;
            var modelId = template.ModelId;
            switch (template.EnemyType)
            {
                case EnemyType.Zombie:
                    address =
                        $"Assets/_GameAssets/Groups/Character_Zombie/Prefabs/{modelId}.prefab";
                    break;
                case EnemyType.NPC:
                    address =
                        $"Assets/_GameAssets/Groups/Character_NPC/Skins/{modelId}.prefab";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return address;
        }

        /// <summary>
        /// Maps each animator enum value to a fixed controller path; the giant value uses
        /// FatZombieAnimator, and unlisted values throw.
        /// </summary>
        private static string GetAnimatorControllerAddress(EnemyTemplate template)
        {
            switch (template.AnimType)
            {
                case EnemyTemplate.EnemyAnimType.Animator_Enemy_Zombie_Default:
                    return "Assets/_GameAssets/Groups/Character_Zombie/Animator_Enemy_Zombie_Default.controller";
                case EnemyTemplate.EnemyAnimType.Animator_Enemy_Zombie_Giant:
                    return "Assets/_GameAssets/Groups/Character_Zombie/FatZombieAnimator.controller";
                case EnemyTemplate.EnemyAnimType.Animator_Enemy_Human_Default:
                    return "Assets/_GameAssets/Groups/Character_NPC/Animator_Enemy_Human_Default.controller";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }


        /// <summary>
        /// Wires the pieces into one enemy. Initialize runs last, after the controller has its
        /// health bar, model transform, mad state and voice ids. A null input makes it return
        /// before touching anything.
        /// </summary>
        public static void
            Assemble(EnemyTemplate template, GameObject parent, GameObject controller,
                GameObject skin)
        {
            if (parent == null || skin == null || controller == null)
            {
                return;
            }

            ApplyData(parent, template);

            controller.transform.SetParent(parent.transform);
            controller.transform.localPosition = Vector3.zero;
            controller.transform.localRotation = Quaternion.identity;

            var enemyController = controller.GetComponent<EnemyController>();

            GameObject hpBar = null;
            // Each bar size maps to its own prefab from PrefabFactoryConfig, instantiated under
            // the controller's transform in local space with its handle tracked; an unknown size
            // throws.
            switch (template.hpBarType)
            {
                case EnemyTemplate.HpBarType.Normal:
                    hpBar = Addressables.InstantiateAsync(PrefabFactoryConfig.Instance.hpBarPrefab,
                        enemyController.transform, false, true).WaitForCompletion();
                    break;
                case EnemyTemplate.HpBarType.Long:
                    hpBar = Addressables.InstantiateAsync(PrefabFactoryConfig.Instance.hpBarLongPrefab,
                        enemyController.transform, false, true).WaitForCompletion();
                    break;
                case EnemyTemplate.HpBarType.Mid:
                    hpBar = Addressables.InstantiateAsync(PrefabFactoryConfig.Instance.hpBarMidPrefab,
                        enemyController.transform, false, true).WaitForCompletion();
                    break;
                case EnemyTemplate.HpBarType.Short:
                    hpBar = Addressables.InstantiateAsync(PrefabFactoryConfig.Instance.hpBarShortPrefab,
                        enemyController.transform, false, true).WaitForCompletion();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // A failed bar instance only logs an error naming the template, and assembly continues
            // without a bar.
            if (hpBar)
            {
                enemyController.SetHpBar(hpBar.GetComponent<ProgressBarUI>());
            }
            else
            {
                Debug.LogError("无法创建HpBar,TemplateId:" + template.name);
            }

            enemyController.ModelTransform = skin.transform;

            if (controller.TryGetComponent<EnemyController>(out var zombieController))
            {
                // The mad visual needs both the template's poison-fog flag and poison fog in the
                // current level.
                var addMadVisual = template.IsPoisonFogZombie && PoisonFogService.CheckCurrentLevelHasPoisonFog();
                zombieController.SetIsMad(addMadVisual);
            }

            // Voice ids come from an NpcDeadAudio component on the skin root, otherwise from fixed
            // male NPC event paths.
            enemyController.enemyDeadVoiceId = GetDeadVoiceId(skin);
            enemyController.enemyHurtVoiceId = GetHurtVoiceId(skin);

            skin.transform.SetParent(parent.transform);
            skin.transform.localPosition = Vector3.zero;
            skin.transform.localRotation = Quaternion.identity;

            // An optional sound prefab is instantiated under the body and moved to the last
            // sibling position.
            if (template.ZombieSoundAI != null)
            {
                var go = SUtils.InstantiatePrefab(template.ZombieSoundAI, parent.transform, true);
                go.transform.SetAsLastSibling();
            }

            enemyController.Initialize();
        }

        private static string GetDeadVoiceId(GameObject skin)
        {
            if (skin.TryGetComponent<NpcDeadAudio>(out var npcDeadAudio))
            {
                return npcDeadAudio.NpcDeadAudioId;
            }

            return "event:/VO/NPC/Male/Male_Died";
        }

        private static string GetHurtVoiceId(GameObject skin)
        {
            if (skin.TryGetComponent<NpcDeadAudio>(out var npcDeadAudio))
            {
                return npcDeadAudio.NpcHurtAudioId;
            }

            return "event:/VO/NPC/Male/Male_Hurt";
        }
    }
}
