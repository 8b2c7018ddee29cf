/*
 * Drives the main character's aim stance through animator layers 1 and 2. Layer 1 carries the
 * lower-body "aim" pose and layer 2 the bring-out and aim clips, while the "atk_charge" float
 * follows charge progress. On enter with weapon data, the layer-1 target weight becomes 1 and the
 * weapon's bring-out clip cross-fades in. Each logic tick then eases layer 1 toward its target,
 * feeds charge, shows non-sword weapons and times how long aim input has been released. Exit
 * resets both layers, the user's toughness and the aim-head time.
 */
using Undying.HFSM;
using UnityEngine;

namespace Undying
{
    public class AnlingAimState : GeneralState
    {
        [SerializeField]
        AnlingMainCharacterController user;

        [Header("Animation")]
        string _animNameBringOut;
        string _animNameAttack;

        /// <summary>
        /// Accumulates fixedDeltaTime while aim input is released; only OnStateEnter clears it.
        /// </summary>
        float _notHoldTimer;
        /// <summary>
        /// Weight that OnUpdateBotBody moves layer 1 toward; BotBodySetting writes 0 or 1 here.
        /// </summary>
        float _targetValue;

        const int UpperLayerIndex = 2;

        Animator AnimaController => user.AnimatorProxy.animator;
        /// <summary>
        /// True once more than 0.2 has accumulated; for example, 13 ticks at a 0.02 fixed step give
        /// 0.26.
        /// </summary>
        public bool NotHoldOverTime => _notHoldTimer > 0.2f;
        protected override void OnStateEnter(StateBase<string> state)
        {
            base.OnStateEnter(state);

            // Without weapon data the timer is not reset and neither the leg pose nor the
            // bring-out clip starts, yet OnStateExit still resets both layers.
            if (user.GetWeaponData() == null)
            {
                return;
            }

            _notHoldTimer = 0;
            AimSetting(true);
            AnimationBringOut();
        }

        protected override void OnLogic(StateBase<string> state)
        {
            base.OnLogic(state);
            OnUpdateBotBody();
            OnUpdate_ChargeAnim();

            IAimTarget lockedOnTarget = user.GetLockOnTarget();
            if (lockedOnTarget != null)
            {
                Vector3 predictLocked = lockedOnTarget.GetAimBodyPosition;
                float distance = Vector3.Distance(new Vector3(predictLocked.x, 0, predictLocked.z), new Vector3(user.transform.position.x, 0, user.transform.position.z));
                float angleRad = Mathf.Atan((1.2f - (predictLocked.y - user.transform.position.y)) / distance);
                float result = Mathf.Clamp01(1 - angleRad);
            }


            WeaponData weaponData = user.GetWeaponData();
            // Sword-type weapons are left alone. Other types get their melee and ranged weapons
            // shown, each only after the state timer passes 0.1, with RequestVisible repeated
            // every tick.
            if (weaponData != null && weaponData.AnimaType != WeaponAnimaType.Sword)
            {
                if (user.MeleeWeapon != null && user.MeleeWeapon.VisibleWhenAttack && State.timer.Elapsed > 0.1)
                {
                    user.MeleeWeapon.RequestVisible();
                }

                if (user.RangeWeapon != null && user.RangeWeapon.VisibleWhenAttack && State.timer.Elapsed > 0.1)
                {
                    user.RangeWeapon.RequestVisible();
                }
            }

            // The fixed step is added whatever the real tick length, so the timer counts ticks
            // times fixedDeltaTime.
            if (!PlayerInputSystem.Instance.Aim)
            {
                _notHoldTimer += Time.fixedDeltaTime;
            }
            
        }

        protected override void OnStateExit(StateBase<string> state)
        {
            base.OnStateExit(state);

            // Exit order: avoidance off, leg layer cleared at once, toughness and aim-head time
            // reset, then layer 2 fades to "None" over 0.1.
            AvoidenceWeightTable.EnableStateAvoidence(false, user);
            AimSetting(false);

            user.ToughValue = 0;
            user.ClearAimHeadTime();
            AnimaController.CrossFade("None",0.1f,2);
        }

        /// <summary>
        /// With false, ExitLegAnimation runs with its defaults, which play "None" on layer 1 and
        /// drop its weight to 0 at once instead of easing.
        /// </summary>
        void AimSetting(bool isEnter)
        {
            if (isEnter)
            {
                EnterLegAnimation();
            }
            else
            {
                ExitLegAnimation();
            }

        }

        void EnterLegAnimation()
        {
            BotBodySetting(1);
            // Skips the cross-fade when layer 1 is already in "aim", so re-entry does not restart
            // the pose; the weight still eases in from its current value.
            if (!AnimaController.GetCurrentAnimatorStateInfo(1).IsName("aim"))
            {
                PlayAnimationLayer("aim", 1);
            }
        }
        /// <summary>
        /// nonAnim true cuts layer 1 instantly; nonAnim false with force zeroes both weight and
        /// target; nonAnim false without force only sets the target to 0, so OnUpdateBotBody fades
        /// it out.
        /// </summary>
        void ExitLegAnimation(bool nonAnim = true, bool force = false)
        {
            if (nonAnim)
            {
                AnimaController.Play("None", 1);
                SetUnderBodyWeight(1, 0);
            }
            else
            {
                if (force)
                {
                    SetUnderBodyWeight(1, 0);
                    _targetValue = 0;
                }
                else
                {
                    BotBodySetting(0);
                }
            }
        }

        void AnimationBringOut()
        {
            if (user.GetWeaponData() == null)
            {
                return;
            }

            WeaponData data = user.GetWeaponData();
            AnimaController.SetFloat("atk_weaponTakeOut", user.WeaponSpeed);

            // The clip name comes from the weapon's animation type, e.g. "AimBringOut_Sword" for
            // WeaponAnimaType.Sword.
            string animName = $"AimBringOut_{data.AnimaType}";
            AnimaController.CrossFade(animName, 0.1f, UpperLayerIndex);
        }

        void OnUpdateBotBody()
        {
            float currentValue = AnimaController.GetLayerWeight(1);
            // Moves at most 0.1 per call, so going from 0 to 1 takes ten logic ticks.
            float newValue = Mathf.MoveTowards(currentValue, _targetValue, 0.1f);
            AnimaController.SetLayerWeight(1, newValue);
        }

        void BotBodySetting(int toValue)
        {
            _targetValue = toValue;
        }

        void OnUpdate_ChargeAnim()
        {
            float chageProgress = user.ChargeProgress;
            SetAnimPara("atk_charge", chageProgress);
        }

        void PlayAnimationLayer(string anima, int layer, float crossTime = 0.1f, bool forceGetAnim = true)
        {
            if (forceGetAnim)
            {
                anima = user.GetAnimName(anima); //取得該武器相對應的動畫名稱。
            }
            AnimaController.CrossFade(anima, crossTime, layer);
        }

        void SetUnderBodyWeight(int layer, float weight)
        {
            AnimaController.SetLayerWeight(layer, weight);
        }
        void SetAnimPara(string paraName, float para)
        {
            AnimaController.SetFloat(paraName, para);
        }

        /// <summary>
        /// Plays instantly on layer 2 with no blend. ChargeProgress below 1 picks the plain clip
        /// and otherwise the charged one, so Sword at 1 gives "Aim_Sword_Charged".
        /// </summary>
        public void ForceSwitchAimAnimation(WeaponAnimaType animaType)
        {
            string targetAnimName;
            if (user.ChargeProgress < 1)
            {
                targetAnimName = $"Aim_{animaType}";
                AnimaController.Play(targetAnimName, 2);
            }
            else
            {
                targetAnimName = $"Aim_{animaType}_Charged";
                AnimaController.Play(targetAnimName, 2);
            }
        }
    }
}
