/*
 * Drives a stationary sniper that, once an event flag is set, looks for the two player characters,
 * locks onto the nearer visible one and fires after its aim line has stayed on a hittable target
 * long enough. LateUpdate runs a gated pipeline each frame: the flag, the reload timer, the search
 * cooldown, target acquisition, then an aim check. The aim check chooses between shaking around
 * the target, following a moving target, or wandering around the last blocked point. All of this
 * works through shared fields (endPos_Real, endTrans_Ideal, lastCanSeeTrans and the timers), which
 * PrepareNextShoot resets after each shot or lost target. The shot goes through Bullet.Shot, and
 * hits come back through the DetectorUser callbacks.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ludiq;
using UnityEngine;
using Undying.Service;
using Undying.Utils;

namespace Undying
{
    public class SniperControllerInEvent : MonoBehaviour, DetectorUser, IAttacker, ISearchTargetUserProvider
    {
        #region Trans
        /// <summary>
        /// Origin of every ray and of the shot; the line renderer's first point is taken from it
        /// only once, in Start.
        /// </summary>
        [SerializeField] private Transform startTrans;
        /// <summary>
        /// Ideal aim point: GetTarget parents it under the chosen target's neck bone, and
        /// PrepareNextShoot puts it back under the sniper.
        /// </summary>
        [SerializeField] private Transform endTrans_Ideal; 
        /// <summary>
        /// Marks where the aim was last blocked or landed on a destroyable actor; while it is
        /// parented under another object, LateUpdate shakes the aim around it instead of aiming at
        /// the target.
        /// </summary>
        [SerializeField] private Transform lastCanSeeTrans;
        #endregion
        #region Setting
        [Header("Setting")]
        [SerializeField] private float maxAimErrorRadius = 0.14f;

        /// <summary>
        /// Distance from the base point inside which the shake is unbiased; beyond it, each drifted
        /// axis is pulled back toward the base.
        /// </summary>
        [SerializeField] private float aimErrorRadius = 0.07f;

        /// <summary>
        /// Floor of the probability of stepping back toward the base once an axis has drifted past
        /// aimErrorRadius; see CalculateShakePos.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float accuracy = 0.7f;

        /// <summary>
        /// Random per-axis step size for each new shake point, with x as the minimum and y as the
        /// maximum.
        /// </summary>
        [SerializeField] private Vector2 shakeIntensity_Range = new Vector2(0.03f, 0.05f);

        /// <summary>
        /// Base damage for hits reported through DetectorUser.OnRaycastHit; FireSniperRifle passes
        /// its own value to Bullet.Shot.
        /// </summary>
        [SerializeField] private float damage = 0f;

        [SerializeField] private float pushBackForce = 10f;
        #endregion
        #region Temp
        private SniperTarget curTarget;
        private Vector3 endPos_Real;
        private Vector3 preStillPos_Ideal;
        private Vector3 followTargetPos;
        private Vector3 shakePos;
        /// <summary>
        /// Length of every raycast, and distance of the fallback line end when a ray hits nothing.
        /// </summary>
        private float maxDistance = 99f;

        private bool hasTarget;

        /// <summary>
        /// Seconds between target searches; also the delay before the aim line reappears after a
        /// reset.
        /// </summary>
        [SerializeField] private float searchCD = 1f;

        private float searchCD_Temp = 1f;

        /// <summary>
        /// Seconds the aim may stay blocked before the sniper drops the current target and resets.
        /// </summary>
        private const float concentrationCD = 3f;
        private float concentrationCD_Temp = concentrationCD;

        /// <summary>
        /// Seconds each shake movement lasts before a new shake point is chosen.
        /// </summary>
        [SerializeField] private float breathCD = 0.6f;

        private float breathCD_Temp = 0f;

        /// <summary>
        /// Interval at which FollowAim re-targets a moving character.
        /// </summary>
        [SerializeField] private float calFollowTargetCD = 0.25f;

        private float calFollowTargetCD_Temp = 0.25f;

        /// <summary>
        /// PrepareNextShoot and FollowAim overwrite this with a speed computed from distance.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float followSpeed = 0.4f;

        private bool isTargetStill;
        private float shakeSpeed;
        private Vector3 shakeDir;

        /// <summary>
        /// Shots per clip; after the last one, CheckReClipCD pauses the sniper for reClipCD seconds
        /// and then refills.
        /// </summary>
        [SerializeField] private int clipSize = 3;

        private int bulletInClip = 3;

        [SerializeField] private float reClipCD = concentrationCD;

        private float reClipCD_Temp = concentrationCD;
        #endregion
        #region Offset
        /// <summary>
        /// World-space lift added to the neck position for the visibility ray and the
        /// behind-destroyable ray.
        /// </summary>
        private Vector3 anling_Offset_World = new Vector3(0f, 0.1f, 0f);
        /// <summary>
        /// Local offset added to endTrans_Ideal after it is parented to the neck bone.
        /// </summary>
        private Vector3 anling_Offset_Local = new Vector3(-0.1f, 0f, 0f);
        private Vector3 cody_Offset_World = new Vector3(0f, 0.1f, 0f);
        private Vector3 cody_Offset_Local = new Vector3(-0.1f, 0f, 0f);
        #endregion
        #region For LineRender
        [SerializeField] private LineRenderer lineRender;

        /// <summary>
        /// Growth per second of the width multiplier while the aim is valid; with the defaults (1
        /// to 5 at 2 per second), the sniper fires after about two seconds of valid aim.
        /// </summary>
        [SerializeField] private float speed = 2f;

        /// <summary>
        /// Width multiplier at which the sniper fires; the rendered width is 0.01 times the
        /// multiplier.
        /// </summary>
        [SerializeField] private float maxWidth = 5f;

        float lineMulti = 1f;
        #endregion
        #region Layer
        /// <summary>
        /// hitLayers gates the aim and shake rays, checkLayers the visibility rays, and actorLayer
        /// the behind-destroyable ray.
        /// </summary>
        [SerializeField] private LayerMask hitLayers;
        [SerializeField] private LayerMask checkLayers;
        [SerializeField] private LayerMask characterLayer;
        [SerializeField] private LayerMask actorLayer;
        #endregion
        #region ISearchTargetUserProvider
        public SearchTargetUser GetSearchTargetUser()
        {
            return null;
        }
        #endregion
        #region IAttacker
        public AttackerType GetAttackerType => AttackerType.ENEMY;
        public void OnPreAttackHit(PreAttackHitInfo preAttackHitInfo) { }
        public void HandleAttack(IAttackDamage attackDamage) { }
        public Transform GetTransform()
        {
            return this.transform;
        }
        public GameObject Entity => this.gameObject;
        public string GetAttackerId => this.gameObject.name;
        #endregion
        private List<SniperTarget> targets = new List<SniperTarget>();
        /// <summary>
        /// Order matters: the layer index must be set before any ray check, and PrepareNextShoot
        /// puts every aim field and the hidden line into their idle values before the first
        /// LateUpdate.
        /// </summary>
        private void Start()
        {
            // Stored as a layer index rather than a bit mask, so it can be compared directly with
            // GameObject.layer; this replaces the serialized value.
            characterLayer = LayerMask.NameToLayer("Character");
            lineRender.SetPosition(0, startTrans.transform.position);
            // Asynchronous: it returns at its first await while no Anling exists and finishes on a
            // later frame.
            SetCustomDetectForSniper();
            PrepareNextShoot();
        }
        /// <summary>
        /// Each gate returns early, so later steps run only once the earlier conditions hold; valid
        /// aim refills the concentration timer, blocked aim spends it, and a full-width line fires.
        /// </summary>
        private void LateUpdate()
        {
            //V2 改为触发后才激活
            if(!CheckHasTriggered())
            {
                return;
            }

            if (CheckReClipCD())
            {
                return;
            }

            if (CheckSearchCD())
            {
                return;
            }

            if (!CheckHasTarget())
            {
                return;
            }

            CheckTargetStill();

            if(CheckShootValid())
            {
                // A marker attached elsewhere means the ray just hit a destroyable actor, so the
                // aim shakes around that point rather than the character.
                if (lastCanSeeTrans.parent != this.transform)
                {
                    ShakeAim(false);
                }
                else
                {
                    // A still target gets a breathing shake around the ideal point; a moving one
                    // gets a smoothed follow.
                    if (isTargetStill)
                    {
                        ShakeAim(true);
                    }
                    else
                    {
                        FollowAim();
                    }
                }

                RefreshAimLineRender();

                concentrationCD_Temp = concentrationCD;
            }
            else
            {
                // After concentrationCD seconds of blocked aim (3 by default), the sniper drops
                // the target and restarts the search.
                if (concentrationCD_Temp <= 0f)
                {
                    PrepareNextShoot();
                    return;
                }
                concentrationCD_Temp -= Time.deltaTime;
                // While blocked, the aim wanders around the last blocked point.
                ShakeAim(false);
                return;
            }

            // Exact comparison works because RefreshAimLineRender clamps the multiplier to
            // maxWidth, so it equals maxWidth exactly once it has grown past it.
            if (lineMulti == maxWidth)
            {
                FireSniperRifle();

                PrepareNextShoot();
            }
        }

        
        /// <summary>
        /// Reads the event flag; a missing entry counts as not triggered.
        /// </summary>
        private bool CheckHasTriggered()
        {
            var hasTriggered = DataRootInEvent.Instance.GetData("FlagData", "isFirstTriggered");
            return hasTriggered != null && hasTriggered.ConvertTo<bool>();
        }

        /// <summary>
        /// Returns true while reloading. On the frame the timer runs out, the clip is refilled, the
        /// timer is reset, and false lets the same frame go on. Example: with clipSize 3 and
        /// reClipCD 3, three shots are followed by about three seconds of pause.
        /// </summary>
        private bool CheckReClipCD()
        {
            if (bulletInClip <= 0)
            {
                if (reClipCD_Temp <= 0f)
                {
                    bulletInClip = clipSize;

                    reClipCD_Temp = reClipCD;

                    return false;
                }

                reClipCD_Temp -= Time.deltaTime;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true while the search cooldown runs, holding the line at base width. On the
        /// frame the cooldown reaches zero, the line is re-enabled but the method still returns
        /// true, so the search itself starts on the next frame.
        /// </summary>
        private bool CheckSearchCD()
        {
            if (searchCD_Temp > 0f)
            {
                searchCD_Temp -= Time.deltaTime;
                lineMulti = 1f;
                if (searchCD_Temp <= 0f)
                {
                    lineRender.enabled = true;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Searches only when no target is held; a failed search restarts the cooldown, so the
        /// visibility raycasts run at most once per searchCD seconds.
        /// </summary>
        private bool CheckHasTarget()
        {
            if (!hasTarget)
            {
                if (!CheckCanSeeTarget() || !GetTarget())
                {
                    searchCD_Temp = searchCD;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Compares the character's root position between frames with exact equality, so any
        /// movement at all counts as moving. Leaving stillness clears the shake state, so the next
        /// ShakeAim picks a fresh shake point at once.
        /// </summary>
        private bool CheckTargetStill()
        {
            var _targetPosition = curTarget.type == "Anling"
                ? CharacterService.GetAnling().GetTransform().position
                : CharacterService.GetCody().GetTransform().position;

            if (isTargetStill)
            {
                if (Vector3.Distance(preStillPos_Ideal, _targetPosition) > 0f)
                {
                    isTargetStill = false;
                    breathCD_Temp = 0f;
                    shakeDir = Vector3.zero;
                    shakeSpeed = 0f;
                }

            }
            else
            {
                if (Vector3.Distance(preStillPos_Ideal, _targetPosition) == 0f)
                {
                    isTargetStill = true;
                }
            }

            // Stored on every call, so the next frame compares against this frame's position.
            preStillPos_Ideal = _targetPosition;

            return isTargetStill;
        }

        /// <summary>
        /// Rebuilds the candidate list from scratch. A character counts as seen only when the first
        /// checkLayers collider along the ray to its neck is on the character layer. Anling is
        /// tested and added first, so on equal scores GetTarget keeps Anling.
        /// </summary>
        private bool CheckCanSeeTarget()
        {
            var _hasDetected = false;
            targets?.Clear();

            Vector3 direction;
            // The bone path under each character depends on the player mode.
            bool isMotherMode = WorldService.GetMainPlayerType() == MemberType.Mother;

            //Anling
            var anling = CharacterService.GetAnling();
            if (anling != null)
            {
                var anling_ModelPath = isMotherMode ? "hero_mother/Bip001/Bip001 Pelvis/Bip001 Spine/Bip001 Spine1/Bip001 Spine2/Bip001 Neck" :
                    "Bip001/Bip001 Pelvis/Bip001 Spine/Bip001 Spine1/Bip001 Spine2/Bip001 Neck";
                var anling_Model_Trans = anling.GetTransform().Find(anling_ModelPath);

                direction = (anling_Model_Trans.transform.position + anling_Offset_World - startTrans.transform.position).normalized;

                if (Physics.Raycast(new Ray(startTrans.position, direction), out RaycastHit hit, maxDistance, checkLayers))
                {
                    if (hit.collider.gameObject.layer == characterLayer)
                    {
                        SniperTarget target = null;
                        if (targets == null)
                        {
                            targets = new List<SniperTarget>();
                        }
                        foreach (var t in targets)
                        {
                            if (t.type == "Anling")
                            {
                                target = t;
                                break;
                            }
                        }
                        if (target != null)
                        {
                            target.isBehindDestroyable = CheckTargetBehindDestroyable(anling_Model_Trans, true);
                        }
                        else
                        {
                            targets.Add(new SniperTarget
                            {
                                type = "Anling",
                                model = anling_Model_Trans.gameObject,
                                isBehindDestroyable = CheckTargetBehindDestroyable(anling_Model_Trans, true)
                            });
                        }

                        _hasDetected = true;
                    }
                }
            }

            //Cody
            var cody = CharacterService.GetCody();
            if (cody != null)
            {
                var cody_ModelPath = isMotherMode ? "Prefab_Character_Player_Cody_Body/Bip001/Bip001 Pelvis/Bip001 Spine/Bip001 Spine1/Bip001 Spine2/Bip001 Neck" :
                    "Bip001/Bip001 Pelvis/Bip001 Spine/Bip001 Spine1/Bip001 Spine2/Bip001 Neck";
                var cody_Model_Trans = cody.GetTransform().Find(cody_ModelPath);

                direction = (cody_Model_Trans.transform.position + cody_Offset_World - startTrans.transform.position).normalized;

                if (Physics.Raycast(new Ray(startTrans.position, direction), out RaycastHit hit, maxDistance, checkLayers))
                {
                    if (hit.collider.gameObject.layer == characterLayer)
                    {
                        SniperTarget target = null;
                        if (targets == null)
                        {
                            targets = new List<SniperTarget>();
                        }
                        foreach (var t in targets)
                        {
                            if (t.type == "Cody")
                            {
                                target = t;
                                break;
                            }
                        }
                        if (target != null)
                        {
                            target.isBehindDestroyable = CheckTargetBehindDestroyable(cody_Model_Trans, false);
                        }
                        else
                        {
                            targets.Add(new SniperTarget
                            {
                                type = "Cody",
                                model = cody_Model_Trans.gameObject,
                                isBehindDestroyable = CheckTargetBehindDestroyable(cody_Model_Trans, false)
                            });
                        }

                        _hasDetected = true;
                    }
                }
            }

            return _hasDetected;
        }

        /// <summary>
        /// True when the first actorLayer collider along the ray to the neck carries an
        /// AttackDetector.
        /// </summary>
        private bool CheckTargetBehindDestroyable(Transform modelTrans, bool isAnling)
        {
            bool isDestroyable = false;
            var offset = isAnling? anling_Offset_World : cody_Offset_World;
            var direction = (modelTrans.position + offset - startTrans.transform.position).normalized;

            if (Physics.Raycast(new Ray(startTrans.position, direction), out RaycastHit hit, maxDistance, actorLayer))
            {
                // The debug line stays visible in the Scene view for a long time.
                Debug.DrawLine(startTrans.position, hit.point, Color.red, 10000f);
                if(hit.collider.gameObject.GetComponent<AttackDetector>() != null)
                {
                    isDestroyable = true;
                }
            }

            return isDestroyable;
        }

        /// <summary>
        /// The aim is valid when the first hitLayers collider along the ray to the ideal point is a
        /// character, or an Actor-layer object with an AttackDetector. The method also moves
        /// lastCanSeeTrans. It goes onto a valid actor or any blocker at the hit point, but only
        /// while it is still under the sniper, so the first contact point is kept. It returns to
        /// the sniper when the character itself is hit.
        /// </summary>
        private bool CheckShootValid()
        {
            bool validToHit = false;

            // Fallback for a ray that hits nothing: the marker is then attached to the ideal
            // point's own object.
            var didHitObject = endTrans_Ideal.gameObject;
            var direction = (endTrans_Ideal.transform.position - startTrans.transform.position).normalized;

            if (Physics.Raycast(new Ray(startTrans.position, direction), out RaycastHit hit, maxDistance, hitLayers))
            {
                didHitObject = hit.collider.gameObject;

                if (didHitObject.layer == characterLayer)
                {
                    validToHit = true;
                }
                if(didHitObject.layer == LayerMask.NameToLayer("Actor") && didHitObject.GetComponent<AttackDetector>() != null)
                {
                    validToHit = true;
                }
            }
            if (validToHit)
            {
                if (didHitObject.layer == LayerMask.NameToLayer("Actor"))
                {
                    if (lastCanSeeTrans.parent == this.transform)
                    {
                        lastCanSeeTrans.SetParentAndReset(didHitObject.transform);
                        lastCanSeeTrans.position = hit.point;
                    }
                }
                else
                {
                    if(lastCanSeeTrans.parent != this.transform)
                    {
                        lastCanSeeTrans.SetParentAndReset(this.transform);
                    }
                }
                return true;
            }
            else
            {
                if (lastCanSeeTrans.parent == this.transform)
                {
                    lastCanSeeTrans.SetParentAndReset(didHitObject.transform);
                    lastCanSeeTrans.position = hit.point;
                }
                return false;
            }
        }

        /// <summary>
        /// Picks the lowest score, where the score is the distance from the muzzle to the neck,
        /// plus 5 when a destroyable stands in front. Example: Anling at 12 behind a destroyable
        /// scores 17 and Cody at 15 in the open scores 15, so Cody is chosen.
        /// </summary>
        private bool GetTarget()
        {
            var nearestDistance = float.MaxValue;
            float distance;
            string targetType= string.Empty;
            curTarget = null;

            foreach (var target in targets)
            {
                distance = Vector3.Distance(target.model.transform.position, startTrans.position);
                if(target.isBehindDestroyable)
                {
                    distance += 5f;
                }
                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    targetType = target.type;
                    curTarget = target;
                }
            }

            if (curTarget == null)
            {
                return false;
            }

            // Attaches the ideal point to the neck so it follows the animation, then shifts it by
            // the per-character local offset.
            endTrans_Ideal.SetParentAndReset(curTarget.model.transform);

            switch (targetType)
            {
                case "Anling":
                    endTrans_Ideal.transform.localPosition += anling_Offset_Local;
                    // Seeds stillness tracking with the root position, so CheckTargetStill
                    // compares like with like.
                    preStillPos_Ideal = CharacterService.GetAnling().GetTransform().position;

                    break;
                case "Cody":
                    endTrans_Ideal.transform.localPosition += cody_Offset_Local;
                    preStillPos_Ideal = CharacterService.GetCody().GetTransform().position;

                    break;
                default:
                    break;
            }

            hasTarget = true;

            // The drawn aim starts exactly on the ideal point and drifts from there.
            endPos_Real = endTrans_Ideal.position;

            return true;
        }

        /// <summary>
        /// Chooses the next shake point per axis relative to basePos, and sets shakeDir and
        /// shakeSpeed so that endPos_Real reaches it in breathCD seconds.
        /// </summary>
        private Vector3 CalculateShakePos(Vector3 basePos)
        {
            // Inside aimErrorRadius, each axis steps randomly up or down from the current aim by a
            // value drawn from shakeIntensity_Range.
            if (Vector3.Distance(endPos_Real, basePos) <= aimErrorRadius)
            {
                for (int i = 0; i < 3; i++)
                {
                    var shakeIntensity = Random.Range(shakeIntensity_Range.x, shakeIntensity_Range.y);
                    shakePos[i] = endPos_Real[i] + (Random.Range(0, 2) == 1 ? shakeIntensity : -shakeIntensity);

                    // Clamp: on each axis, the shake point stays within maxAimErrorRadius of
                    // basePos.
                    if (Mathf.Abs(shakePos[i] - basePos[i]) > maxAimErrorRadius)
                    {
                        shakePos[i] = basePos[i] + (shakePos[i] > basePos[i] ? maxAimErrorRadius : -maxAimErrorRadius);
                    }
                }
            }
            else
            {
                // Outside the radius, an axis that has drifted too far steps back toward basePos
                // with probability maxRadius.
                for (int i = 0; i < 3; i++)
                {
                    var shakeIntensity = Random.Range(shakeIntensity_Range.x, shakeIntensity_Range.y);
                    if (Mathf.Abs(endPos_Real[i] - basePos[i]) > aimErrorRadius)
                    {
                        // Example with the defaults: an axis 0.105 off gives (0.105 - 0.07) /
                        // (0.14 - 0.07) * 0.3 + 0.7 = 0.85; at 0.14 or more it reaches 1, so the
                        // step always goes back.
                        var maxRadius = (Mathf.Abs(endPos_Real[i] - basePos[i]) - aimErrorRadius) / (maxAimErrorRadius - aimErrorRadius) * (1f - accuracy) + accuracy;
                        // True when the aim sits on the positive side of basePos, so stepping back
                        // means subtracting.
                        var isRightSide = endPos_Real[i] - basePos[i] > 0 ? true : false;
                        shakePos[i] = endPos_Real[i] + 
                            (Random.Range(0f, 1f) <= maxRadius ? 
                            (isRightSide ? -shakeIntensity : shakeIntensity) :
                            (isRightSide ? shakeIntensity : -shakeIntensity));
                    }
                    else
                    {
                        shakePos[i] = endPos_Real[i] + (Random.Range(0, 2) == 1 ? shakeIntensity : -shakeIntensity);
                    }

                    if (Mathf.Abs(shakePos[i] - basePos[i]) > maxAimErrorRadius)
                    {
                        shakePos[i] = basePos[i] + (shakePos[i] > basePos[i] ? maxAimErrorRadius : -maxAimErrorRadius);
                    }
                }
            }

            shakeDir = (shakePos - endPos_Real).normalized;
            // Example: a shake point 0.06 away with breathCD 0.6 gives 0.1 units per second.
            shakeSpeed = Vector3.Distance(shakePos, endPos_Real) / breathCD;

            return shakePos;
        }

        /// <summary>
        /// isAimAtTarget picks the base point: the ideal point on the target, or the last blocked
        /// point.
        /// </summary>
        private void ShakeAim(bool isAimAtTarget = true)
        {
            // A new shake point is chosen only when the previous breath has run out; in between,
            // endPos_Real moves linearly toward it.
            if (breathCD_Temp <= 0f)
            {
                CalculateShakePos(isAimAtTarget ? endTrans_Ideal.position : lastCanSeeTrans.position);

                breathCD_Temp = breathCD;
            }
            breathCD_Temp -= Time.deltaTime;

            endPos_Real += shakeDir * shakeSpeed * Time.deltaTime;

            if (isAimAtTarget)      //如果是瞄准玩家，直接起点与endPos_Real进行连线
            {
                lineRender.SetPosition(1, endPos_Real);

                return;
            }

            //否则，起点与endPos_Real沿此方向做射线检测
            var direction = (endPos_Real - startTrans.position).normalized;

            // Without a target, the line ends where the ray actually stops, or maxDistance away
            // when it hits nothing.
            if (Physics.Raycast(new Ray(startTrans.position, direction), out RaycastHit hit, maxDistance, hitLayers))
            {
                var hitPoint = hit.point;

                lineRender.SetPosition(1, hitPoint);
            }
            else
            {
                var rayEndPoint = startTrans.transform.position + (direction * maxDistance);

                lineRender.SetPosition(1, rayEndPoint);
            }
        }

        /// <summary>
        /// Every calFollowTargetCD seconds, re-aims at a point raised 0.25 along the model's up and
        /// 0.25 world up from the ideal point, with a speed chosen to cover the gap in that
        /// interval. Example: a 0.1 gap with the default 0.25 s interval gives 0.4 units per
        /// second.
        /// </summary>
        private void FollowAim()
        {
            if (calFollowTargetCD_Temp <= 0f)
            {
                followTargetPos = endTrans_Ideal.position + 0.25f * curTarget.model.transform.up + 0.25f * Vector3.up;

                followSpeed = Vector3.Distance(followTargetPos, endPos_Real) / calFollowTargetCD;

                calFollowTargetCD_Temp = calFollowTargetCD;
            }
            calFollowTargetCD_Temp -= Time.deltaTime;

            endPos_Real += (followTargetPos - endPos_Real).normalized * followSpeed * Time.deltaTime;

            lineRender.SetPosition(1, endPos_Real);
        }

        /// <summary>
        /// Grows the width multiplier while the aim is valid; blocked frames do not shrink it, and
        /// only searching or PrepareNextShoot resets it.
        /// </summary>
        private void RefreshAimLineRender()
        {
            lineMulti += Time.deltaTime * speed;

            lineMulti = Mathf.Clamp(lineMulti, 1f, maxWidth);

            // The rendered width ranges from 0.01 to 0.01 times maxWidth.
            lineRender.widthMultiplier = 0.01f * lineMulti;
        }

        /// <summary>
        /// Returns every aim field to idle. The ideal point and the marker go back under the sniper
        /// and the line is hidden at base width. The timers are set so the next shake and follow
        /// steps compute at once, and the search cooldown starts over.
        /// </summary>
        private void PrepareNextShoot()
        {
            endTrans_Ideal.SetParentAndReset(this.transform);
            preStillPos_Ideal = endTrans_Ideal.position;
            endPos_Real = endTrans_Ideal.position;
            curTarget = null;
            hasTarget = false;
            searchCD_Temp = searchCD;
            lineMulti = 1f;
            lineRender.enabled = false;
            lineRender.SetPosition(1, endTrans_Ideal.position);
            lastCanSeeTrans.SetParentAndReset(this.transform);
            isTargetStill = false;
            breathCD_Temp = 0f;
            shakeDir = Vector3.zero;
            shakeSpeed = 0f;
            calFollowTargetCD_Temp = 0f;
            followTargetPos = endTrans_Ideal.position;
            followSpeed = 0f;
            concentrationCD_Temp = concentrationCD;
        }

        /// <summary>
        /// Waits frame by frame until Anling exists. It then reparents each character's hurt box
        /// and identify object from DataRootInEvent onto the neck bone with fixed local transforms,
        /// so they move with the bone the sniper aims at. Cody is handled only if he is already
        /// present at that point.
        /// </summary>
        private async void SetCustomDetectForSniper()
        {
            while (CharacterService.GetAnling() == null)
            {
                await Task.Yield();
            }
            bool isMotherMode = WorldService.GetMainPlayerType() == MemberType.Mother;

            var anling = CharacterService.GetAnling();
            if (anling != null)
            {
                var anling_ModelPath = isMotherMode ? "hero_mother/Bip001/Bip001 Pelvis/Bip001 Spine/Bip001 Spine1/Bip001 Spine2/Bip001 Neck" :
                    "Bip001/Bip001 Pelvis/Bip001 Spine/Bip001 Spine1/Bip001 Spine2/Bip001 Neck";
                var anling_Model_Trans = anling.GetTransform().Find(anling_ModelPath);

                // The hurt box name depends on the player mode.
                var anling_HurtboxRot = anling.GetTransform().Find(isMotherMode?"PlayerAT(Clone)": "HurtBox");
                anling_HurtboxRot.SetParentAndReset(anling_Model_Trans);
                anling_HurtboxRot.localPosition = isMotherMode? new Vector3(0.430f, 0.025f, 0.007f) : new Vector3(1.121f, 0.727f, 0.302f);
                anling_HurtboxRot.localEulerAngles = isMotherMode? new Vector3(172.727f, -1.384f, 86.777f) : new Vector3(172.617f, -17.335f, 65.634f);

                var cube_Anling = (DataRootInEvent.Instance.GetData("OthersData", "PlayerIdentify_Anling") as GameObject).transform;
                cube_Anling.SetParentAndReset(anling_Model_Trans);
                cube_Anling.localPosition = isMotherMode? new Vector3(1.154f, 0.043f, 0f) : new Vector3(0.985f, 0.576f, 0f);
                cube_Anling.localEulerAngles = isMotherMode ? new Vector3(0f, 0f, 92.222f) : new Vector3(0f, 0f, 118.133f);
            }

            var cody = CharacterService.GetCody();
            if (cody != null)
            {
                var cody_ModelPath = isMotherMode ? "Prefab_Character_Player_Cody_Body/Bip001/Bip001 Pelvis/Bip001 Spine/Bip001 Spine1/Bip001 Spine2/Bip001 Neck" :
                    "Bip001/Bip001 Pelvis/Bip001 Spine/Bip001 Spine1/Bip001 Spine2/Bip001 Neck";
                var cody_Model_Trans = cody.GetTransform().Find(cody_ModelPath);

                var cody_HurtboxRot = cody.GetTransform().Find(isMotherMode ? "PlayerAT" : "HurtBox");
                cody_HurtboxRot.SetParentAndReset(cody_Model_Trans);
                cody_HurtboxRot.localPosition = isMotherMode? new Vector3(0.514f, 0.111f, 0.017f) : new Vector3(0.724f, 0f, 0.022f);
                cody_HurtboxRot.localEulerAngles = new Vector3(180f, -1.384f, 86.777f);
                cody_HurtboxRot.localScale = new Vector3(1.000f, 0.600f, 1.000f);

                var cube_Cody = (DataRootInEvent.Instance.GetData("OthersData", "PlayerIdentify_Cody") as GameObject).transform;
                cube_Cody.SetParentAndReset(cody_Model_Trans);
                cube_Cody.localPosition = new Vector3(0.533f, 0.125f, -0.018f);
                cube_Cody.localEulerAngles = new Vector3(0f, 0f, 92.222f);
                cube_Cody.localScale = new Vector3(1.000f, 0.600f, 1.000f);
            }
        }

        /// <summary>
        /// Shoots toward the line's current end point, so the shot follows the drawn aim, shake
        /// included, rather than the ideal point.
        /// </summary>
        private void FireSniperRifle()
        {
            var direction = (lineRender.GetPosition(1) - startTrans.transform.position).normalized;

            // This local value is what the bullet carries; the damage field is used only in
            // OnRaycastHit.
            var damage = 99f;
            var rowBulletType = "type_gun";

            Bullet.Shot(this, "enemy_detector", startTrans.position, direction, damage, rowBulletType);

            Sound.SoundPlayer.PlayOneShot("event:/SFX/Weapons/Guns/Rifle Shoot", curTarget.model.transform.position);

            // When this reaches zero, CheckReClipCD starts the reload pause.
            bulletInClip--;
        }

        #region Detector

        void DetectorUser.OnAttack(IHurtBox hurtBox)
        {
        }

        /// <summary>
        /// The damage is the damage field scaled by ZombieService's multiplier. It is applied only
        /// when the hurt box owner is an IAttackTarget, with push-back and a blunt hit effect at
        /// the hit point.
        /// </summary>
        void DetectorUser.OnRaycastHit(IHurtBox hurtBox, RaycastHit info)
        {
            AttackDamage aDamage = new AttackDamage(this, info.point, damage * ZombieService.GetDamageMultiplier());
            if (hurtBox.Owner is IAttackTarget target)
            {
                aDamage.SetAttackDamage(this, info.point, damage * ZombieService.GetDamageMultiplier(), pushBackForce);
                aDamage.SetSubInfo(AttackEffectType.BLUNT, info.point, info.normal, target.Entity.transform);
                target.OnDamage(aDamage);
            }
        }
        #endregion
        /// <summary>
        /// Candidate built by CheckCanSeeTarget: type is "Anling" or "Cody", model is the neck bone
        /// object, and isBehindDestroyable adds GetTarget's penalty.
        /// </summary>
        private class SniperTarget
        {
            public string type;
            public GameObject model;
            public bool isBehindDestroyable;

        }
    }
}
