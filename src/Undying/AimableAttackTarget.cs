/*
 * A destructible, manually aimable target with its own hit points and a floating health bar. Start
 * fills hp from maxHp and attaches a bar from the prefab factory 1.5 units above the object.
 * OnDamage lowers hp, clamped at zero, then either fires the destroyed event or plays the hit
 * effect, and refreshes the bar in both cases. Being aimed shows the bar, and each aimed update
 * keeps it alive. Destructed, CanBeAttack and Aimable all derive from hp being exactly zero, so
 * the target stops being attackable and aimable the moment it dies.
 */
using UnityEngine;
using UnityEngine.Events;
using Undying.GameCharacter.Player;
using Undying.Service;
using Undying.Actor;

namespace Undying
{
    public class AimableAttackTarget : MonoBehaviour, IAttackTarget, IExistable, IAimTarget, IDestructible, IHurtBoxOwner,
        ICustomizeAttackedSound
    {
        [SerializeField] private ProgressBarUI hpProgressBar;
        [SerializeField] protected int maxHp = 100;

        [Header("受击声音被检测范围")]
        [SerializeField] private float soundRadius = 3.0f;
        [Header("受击声音")] [SerializeField] private string soundEventName;

        private SearchTargetController searchTargetController;

        [Header("InteractEffect")]
        [SerializeField]
        private Undying.Actor.InteractEffectCtrl interactEffectCtrl;

        [SerializeField] private UnityEvent onDestroyed;
        public float hp;

        public string SoundEventName => soundEventName;

        /// <summary>
        /// Created lazily on first access as a sound target at the current position with
        /// soundRadius, with hatred turned off. Later reads reuse the same controller, so its
        /// position is wherever the object stood at that first access.
        /// </summary>
        public SearchTargetController SearchTargetController {
            get {
                if (searchTargetController == null) {
                    searchTargetController = GameSpawn.CreateSoundTarget_AppointSearchType(soundRadius, transform.position,
                        transform,
                        SearchDetectorUserType.Unknown);
                    searchTargetController.EnableHatred(false);
                }

                return searchTargetController;
            }
        }

        public Transform HeadTransform => this.transform;

        public Transform FootTransform => this.transform;
        public AttackTargetType AttackTargetType => AttackTargetType.Destructible;
        public int HitCostEndurance => 1;

        public GameObject Entity => gameObject;

        public Vector3 Position => transform.position;

        public bool CanBeAttack => !Destructed;

        public float DestroyExp => 0f;
        public bool CanBeAttackWhenDestructed => false;

        public void OnDamage(IAttackDamage attackDamage) {
            DamageService.CommonOnDamage(attackDamage);

            float damageValue = attackDamage.DamageValue;
            var attacker = attackDamage.Attacker;

            // Clamping makes the equality test below exact: hp 30 hit for 50 becomes 0 rather than
            // -20, so the destroyed branch runs.
            this.hp = Mathf.Max(hp - damageValue, 0);
            if (hp == 0) {
                onDestroyed?.Invoke();

                // Only a kill by a player reports the destructible battle interaction, tagged with
                // that player's member type.
                if (attacker is IPlayer player) {
                    EventService.TriggerInteract("InteractData_Battle_Destructible", player.GetMemberType().ToString());
                }
            } else {
                InteractEffect_OnHit();
            }

            ShowHpBar();
        }


        public Vector3 GetAimHeadPosition => transform.position;
        public Vector3 GetAimBodyPosition => transform.position;
        public Vector3 GetAimTrianglePosition =>
            GetAimHeadPosition + new Vector3(0, 0.5f, 0);
        public Transform Transform => transform;
        public int AimPriority => 0;

        public void OnBeAimed() {
            ShowHpBar();
        }

        public void OnAimedUpdate() {
            // Called every aimed frame, so the bar's remaining lifetime keeps being reset to 0.1
            // and the bar stays up only while aim is held.
            hpProgressBar.SetRemainLifeTime(0.1f);
        }

        public void OnBeAimedCancel() {
        }

        public bool Aimable => !Destructed;
        public bool ManualAimEnable => true;
        public bool AutoAimEnable => false;
        public bool Destructed => GetHp() == 0;
        public bool IsActive => true;
        public IAttackTarget AttackTarget => this;

        private void Start() {
            hp = maxHp;
            hpProgressBar = PrefabFactory.GetHpBar().GetComponent<ProgressBarUI>();
            var hpTran = hpProgressBar.transform;
            hpTran.SetParentAndReset(transform);
            hpTran.localPosition = new Vector3(0, 1.5f, 0);
            // GetHp and GetMaxHp both return float, so the ratio is a float division: 100 of 100
            // gives 1.0 and 50 of 100 gives 0.5.
            hpProgressBar.SetValueWithoutAnimation(GetHp() / GetMaxHp());
        }


        private void ShowHpBar() {
            hpProgressBar.SetValueAndShow(GetHp() / GetMaxHp());
        }

        private void HideHpBar() {
            hpProgressBar.Hide();
        }

        private float GetHp() {
            return hp;
        }

        private float GetMaxHp() {
            return maxHp;
        }

        private void InteractEffect_OnHit() {
            if (interactEffectCtrl == null) {
                UnityEngine.Debug.Log(gameObject.name + ",Did not Assign Interact Effect Ctrl");
                return;
            }

            interactEffectCtrl.PlayInteractEffect(InteractEffectType.OnHit);
        }
    }
}
