/*
 * Designer-made data asset describing one kind of enemy: its type, prefab and controller ids,
 * stats, model, material set, animator choice, health bar size and an extra sound prefab.
 * EnemyTemplateHelper reads these to spawn and assemble an enemy. GetMaterial picks a material
 * name and records its index, and NoBloodTexture later reads the texture at that same index, so
 * the two must be called in that order.
 */
using Undying;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Serialization;

namespace Undying
{
    [CreateAssetMenu(menuName = "Data/EnemyTemplate")]
    public class EnemyTemplate : ScriptableObject
    {
        public enum EnemyAnimType
        {
            Animator_Enemy_Zombie_Default,
            Animator_Enemy_Zombie_Giant,
            Animator_Enemy_Human_Default,
        }

        public enum ModelGenerateType
        {
            First,
            Random,
            Special,
            None
        }

        public enum HpBarType
        {
            Normal,
            Long,
            Mid,
            Short,
        }

        /// <summary>
        /// FormerlySerializedAs keeps values saved under the older field names when assets load.
        /// </summary>
        [FormerlySerializedAs("folderName"), FormerlySerializedAs("_folderName")] [SerializeField]
        private EnemyType enemyType;

        [FormerlySerializedAs("_modelGenerateType")] [SerializeField]
        private ModelGenerateType modelGenerateType;

        [FormerlySerializedAs("_controllerId")] [SerializeField]
        private string controllerId;

        [FormerlySerializedAs("_enemyData")] [SerializeField]
        private EnemyData enemyData;

        [FormerlySerializedAs("_zombieSoundAI")] [SerializeField]
        private GameObject zombieSoundAI;

        /// <summary>
        /// When set, and the current level has poison fog, the assembled enemy gets the mad visual.
        /// </summary>
        [SerializeField] private bool poisonFogZombie;

        public HpBarType hpBarType = HpBarType.Normal;

        [SerializeField]
        private AppearanceConfigAsset appearanceConfig;

        /// <summary>
        /// 外形
        /// </summary>
        [FormerlySerializedAs("_modelId")] [SerializeField]
        private string modelId;

        /// <summary>
        /// Material names that GetMaterial chooses from, according to modelGenerateType.
        /// </summary>
        [FormerlySerializedAs("_modelMatGroup")] [SerializeField]
        private string[] modelMatGroup;

        [FormerlySerializedAs("_matIndex")] [SerializeField]
        private int matIndex = 0;

        /// <summary>
        /// Replacement textures for when blood is disabled, indexed in step with modelMatGroup.
        /// </summary>
        [SerializeField]
        private Texture[] noBloodTexture;


        [FormerlySerializedAs("_UseEnemyPath")] [SerializeField]
        private bool useEnemyPath = true;

        [FormerlySerializedAs("_animType")] [SerializeField]
        private EnemyAnimType animType;


        [FormerlySerializedAs("_gpuFlag"), HideInInspector]
        public bool gpuFlag = true;


        [FormerlySerializedAs("_prefabId"), SerializeField, HideInInspector]
        private string prefabId;

        /// <summary>
        /// Index of the last material picked. It is stored on the asset itself, so every spawn from
        /// this template shares and overwrites it.
        /// </summary>
        private int _textureIndex = 0;

        public EnemyData EnemyData => enemyData;

        public string PrefabId => prefabId;

        public string ControllerId => controllerId;

        public EnemyType EnemyType => enemyType;

        public string ModelId => modelId;

        public bool UseEnemyPath => useEnemyPath;

        public EnemyAnimType AnimType => animType;

        public GameObject ZombieSoundAI => zombieSoundAI;

        public bool IsPoisonFogZombie => poisonFogZombie;

        public AppearanceConfigAsset AppearanceConfig => appearanceConfig;

        /// <summary>
        /// First takes index 0; Random takes a uniform index in [0, Length), since the integer
        /// Range excludes its maximum; Special takes the configured matIndex. None returns null and
        /// leaves the stored index unchanged. An empty or too-short array throws on indexing.
        /// </summary>
        public string GetMaterial()
        {
            switch (modelGenerateType)
            {
                case ModelGenerateType.First:
                    _textureIndex = 0;
                    return modelMatGroup[0];
                case ModelGenerateType.Random:
                    var index = UnityEngine.Random.Range(0, modelMatGroup.Length);
                    _textureIndex = index;
                    return modelMatGroup[index];
                case ModelGenerateType.Special:
                    _textureIndex = matIndex;
                    return modelMatGroup[matIndex];
                case ModelGenerateType.None:
                    break;
            }

            return null;
        }

        /// <summary>
        /// Returns null when there are no textures or the stored index is outside the array, for
        /// example index 2 with only two textures.
        /// </summary>
        public Texture NoBloodTexture
        {
            get
            {
                if (noBloodTexture == null)
                {
                    return null;
                }

                if (_textureIndex < 0 || _textureIndex >= noBloodTexture.Length)
                {
                    return null;
                }

                return noBloodTexture[_textureIndex];
            }
        }
    }
}
