/*
 * Exposes a player car's engine part as a target for interaction, repair and upgrade, and forwards
 * each action to the PlayerCarBehaviour assigned in the inspector. Level and endurance come from
 * that behaviour or from its Actor (a PlayerCar). The material lists are per-level inspector
 * arrays indexed by the car's current level. A repair ends in car.Fix and an upgrade in
 * car.Upgrade, while removing a fix or downgrading either does nothing or throws
 * NotSupportedException.
 */
using System.Linq;
using Undying.Actor;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class CarEngineBehaviour : MonoBehaviour, Interaction.IInteractTarget, IFixableObjectBehaviour, IUpgradable, IProgressReader, IStudyTarget
    {
        [SerializeField] private PlayerCarBehaviour car;
        public bool Available => true;

        public float InteractDistance => 10;
        public int Priority => 0;
        [SerializeField]
        private string titleTerm = "车斗";

        public string GetDialogTitle()
        {
            return LanguageService.GetTranslation(titleTerm);
        }

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        /// <summary>
        /// Never yields a target: it sets the out value to default, which is null under the class
        /// constraint, and returns false.
        /// </summary>
        public bool TryCast<T>(out T target) where T : class
        {
            target = default;
            return false;
        }

        /// <summary>
        /// Counts as repaired only when the actor's endurance equals the maximum exactly, so any
        /// lower value reports the engine as still needing a fix.
        /// </summary>
        public bool HasFixed => CarActor.endurance == car.GetMaxEndurance();
        public bool CanRemoveFix => false;
        public ItemMaterial[] RemoveFixOutput => new ItemMaterial[] { };
        public string FixInteractId => "InteractData_Repair_PlayerCar";
        public void Downgrade()
        {
            
        } 

        public ItemMaterial[] GetDowngradeMaterials()
        {
            throw new System.NotSupportedException();
        }

        public string ActorName => gameObject.name;
        public bool GetUpgradeInteractNameTermByInteractId => false;
        public string UpgradeInteractNameTerm => "UI/Op/Upgrade";
        /// <summary>
        /// Starting and dropping use the same instance key and event path, so a later call with
        /// play false stops the sound that an earlier true call started; progress is passed through
        /// to the sound service.
        /// </summary>
        public void PlayUpgradeSound(bool play, Vector3 pos, int progress = 0)
        {
            if (play)
                SoundService.PlaySFXInstance("CarEngine", "event:/SFXV2/CharPlayerInteract/CarUpgrade", pos, progress);
            else
                SoundService.DropSFXInstance("CarEngine", "event:/SFXV2/CharPlayerInteract/CarUpgrade");
        }

        public string RemoveFixInteractId => string.Empty;

        public void OnFixed()
        {
            car.Fix();
        }

        public void OnRemoveFix()
        {
        }

        public bool GetFixInteractNameTermByInteractId => false;
        public string FixInteractNameTerm => "Fix";
        public bool PopupWindow => false;
        public GameObject Entity => gameObject;
        public Transform Anchor => transform;

        public string UpgradeWindowTitleTerm => titleTerm;

        public ItemMaterial[] ItemRequirement
        {
            get
            {
                var mats = GetFixMaterials(GetCurrentLevel());
                // Fraction of endurance that is missing: with a maximum of 100 and a current value
                // of 75 this is 0.25, and at full endurance it is 0.
                var percent = 1f - ((float)car.GetCurrentEndurance() / (float)car.GetMaxEndurance());
                // Each fix material count is scaled by that fraction and rounded up, so a count of
                // 10 at 0.25 needs ceil(2.5) = 3, and any damage above zero asks for at least 1 of
                // every material with a positive count.
                return mats.Select(x => new ItemMaterial(x.ItemId, Mathf.CeilToInt((float) x.Count * percent))).ToArray();
            }
        }

        public GameObject GameObject => gameObject;
        public bool CanDowngrade => false;
        [SerializeField]
        private UpgradeMaterial[] upgradeMaterials;
        public string UpgradeInteractId => "InteractData_Upgrade_Plat_Disassemble";

        private PlayerCar CarActor => car.Actor;
        [SerializeField]
        private UpgradeMaterial[] fixMaterials;

        public int GetCurrentLevel()
        {
            return CarActor.level;
        }

        public int GetMaxLevel()
        {
            return car.GetMaxLevel();
        }

        public void Upgrade()
        {
            car.Upgrade();
        }

        /// <summary>
        /// Takes the entry at the current level index, so the inspector array must hold an element
        /// at that index or the lookup throws IndexOutOfRangeException.
        /// </summary>
        public ItemMaterial[] GetUpgradeMaterials()
        {
            var level = GetCurrentLevel();
            return upgradeMaterials[level].materials;
        }

        /// <summary>
        /// Uses the same per-level indexing as the upgrade list, but the caller picks the level;
        /// ItemRequirement passes the current one.
        /// </summary>
        public ItemMaterial[] GetFixMaterials(int level)
        {
            return fixMaterials[level].materials;
        }

        public string GetUpgradeDataId() => string.Empty;

        public (string, string) GetUpgradeInfoText()
        {
            throw new System.NotSupportedException();
        }

        [System.Serializable]
        public class UpgradeMaterial
        {
            public ItemMaterial[] materials;
        }

        public float _Progress { get; set; }
        public Transform StudyAnchor => transform;
    }
}
