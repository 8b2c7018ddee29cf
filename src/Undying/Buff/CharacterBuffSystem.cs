/*
 * Advances buffs on the two player characters and on any registered owners, removes expired ones,
 * and derives the damage, attack and hunger/thirst limit numbers that other code reads from those
 * buffs. OnLoad publishes the instance and wires private methods into delegate slots on
 * AnlingService, BuffService, CodyService and CodyAffectionEventService, so the rest of the game
 * reaches this logic through those services. Each sixty-tick update first prunes owners that no
 * longer exist. It then runs every buff of anling, cody and the registered owners through the
 * serialized handler array, drops finished buffs with handler and UI notices, and recomputes
 * attribute upper limits. The add and remove paths also notify each non-null handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Sirenix.OdinInspector;
using UnityEngine;
using Object = UnityEngine.Object;
using SF;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.GameSystem;
using Undying.Service;
using Undying.UI;
using Undying.World;
using UnityAtoms;
using UnityAtoms.BaseAtoms;
using UnityEngine.Serialization;

namespace Undying.Buff
{
    /// <summary>
    /// Created as an asset from the editor menu; the serialized fields below are tuning values and
    /// references set on that asset.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Systems/Character/CharacterEffectBuffSystem")]
    public class CharacterBuffSystem : GameSystemBase
    {
        /// <summary>
        /// Assigned in OnLoad and null before it; because it is static, the most recently loaded
        /// asset wins.
        /// </summary>
        public static CharacterBuffSystem Instance;

        /// <summary>
        /// Extra owners registered through BuffService; anling and cody are not stored here but are
        /// yielded directly by GetBuffOwners.
        /// </summary>
        private readonly List<IBuffOwner> _buffOwners       = new();
        /// <summary>
        /// Scratch set reused each tick so owners can be collected while iterating _buffOwners and
        /// removed afterwards without modifying the list mid-iteration.
        /// </summary>
        private readonly HashSet<IBuffOwner> _buffOwnersToRemove = new();

        /// <summary>
        /// Looked up by GetBuffInstance; an id it does not know makes that method throw.
        /// </summary>
        [SerializeField]
        private CharacterBuffDatabase buffDatabase;

        /// <summary>
        /// Handlers driven on every update, add and remove; null entries are skipped everywhere.
        /// FormerlySerializedAs keeps values saved under the older field name.
        /// </summary>
        [FormerlySerializedAs("gameTimeHandles")]
        [SerializeField]
        private BuffHandlerBase[] buffHandles;

        /// <summary>
        /// Returned unchanged through BuffService.GetPoisonDamagePercentOfWeaponImpl.
        /// </summary>
        [SerializeField]
        private float poisonDamagePercentOfWeapon = 0.1f;

        /// <summary>
        /// Caps the hit-stacked bonus in GetCauseDamageAdjustPercent, e.g. 30 hits at 0.1 each give
        /// 3, clamped to 2.
        /// </summary>
        [SerializeField]
        private float increaseAttackPowerWhenBeHitMaxPercent = 2f;

        /// <summary>
        /// Added once per IncreaseDamageBuff, so two such buffs add it twice.
        /// </summary>
        [SerializeField]
        private FloatReference increaseDamageRate;

        /// <summary>
        /// Subtracted once per ReduceAttackPowerWhenWeak buff, only while anling is weak.
        /// </summary>
        [SerializeField]
        private FloatReference reduceAttackPowerPercentWhenWeak;

        /// <summary>
        /// Added to the damage-taken reduction for each ReduceDamageReceivedWhenWeak buff while
        /// weak, before the defense-rate scaling.
        /// </summary>
        [SerializeField]
        private FloatReference reduceDamageReceivedPercentWhenWeak;

        /// <summary>
        /// Subtracted once at the end of GetCauseDamageAdjustPercent whenever anling is weak, with
        /// or without any buff.
        /// </summary>
        [SerializeField]
        private FloatReference weakReduceAttackPowerRate;

        /// <summary>
        /// Only antidote buffs whose source is one of these ids show an expiry notice; other
        /// antidote sources expire silently.
        /// </summary>
        private string[] _antidoteItems = {
            "Item_Medicine_Antidote_Potable_T01",
            "Item_Medicine_Antidote_Potable_T02",
            "Item_Medicine_Antidote_Potable_T03",
            "Item_Medicine_Antidote_Potable_T04",
            "Item_Medicine_Antidote_Potable_T05"
        };

        /// <summary>
        /// The instance and service delegates must be in place before any service call reaches this
        /// system.
        /// </summary>
        protected override void OnLoad()
        {
            Instance = this;
            RegisterServiceImpl();
        }

        /// <summary>
        /// Only registered owners are cleared; Instance and the service delegates keep pointing at
        /// this asset.
        /// </summary>
        protected override void OnUnload()
        {
            _buffOwners.Clear();
        }

        protected override void OnUpdatePerSixtyTick()
        {
            // The sixty-tick cadence matches the fixed delta of 60 that UpdateCommon passes to
            // each buff.
            UpdateCommon(buffHandles);
        }

        private void UpdateCommon(BuffHandlerBase[] handles)
        {
            // While TimeService reports time passing, nothing advances or expires and limits are
            // not refreshed.
            if (TimeService.CheckIsPassingTime()) return;

            // Pruning first keeps owners destroyed since the last tick out of this tick's
            // handling.
            RemoveNotExistBuffOwner();

            foreach (var buffOwner in GetBuffOwners())
            {
                // The delta is fixed at 60 ticks to match the caller's cadence.
                HandleBuffs(buffOwner, 60, handles);
            }

            // Runs after expiry so a hunger or thirst limit buff removed this tick stops counting
            // immediately.
            RefreshAttributeUpperLimit();
        }

        /// <summary>
        /// Two-phase removal: collect non-existent owners into the set, then remove them, since
        /// removing inside the first loop would break the enumeration.
        /// </summary>
        private void RemoveNotExistBuffOwner()
        {
            foreach (var buffOwner in _buffOwners)
            {
                if (!buffOwner.IsExist()) _buffOwnersToRemove.Add(buffOwner);
            }

            if (_buffOwners.Count > 0)
            {
                foreach (var needRemoveItem in _buffOwnersToRemove)
                {
                    _buffOwners.Remove(needRemoveItem);
                }

                _buffOwnersToRemove.Clear();
            }
        }

        private IEnumerable<IBuffOwner> GetBuffOwners()
        {
            // Either character may be null; HandleBuffs returns at once for anything that is not
            // an ICharacterBuffOwner, null included.
            yield return GameWorldBase.Instance.anling;
            yield return GameWorldBase.Instance.cody;
            foreach (var buffOwner in _buffOwners)
            {
                yield return buffOwner;
            }
        }

        /// <summary>
        /// Walks the list backwards so RemoveAt never shifts an entry still to be visited; with
        /// three buffs, removing index 2 leaves 0 and 1 in place.
        /// </summary>
        private void HandleBuffs(IBuffOwner buffOwner, int delta, BuffHandlerBase[] handles)
        {
            if (buffOwner is not ICharacterBuffOwner buffCharacter) return;
            for (var index = buffCharacter.Buffs.Count - 1; index >= 0; index--)
            {
                // Entries that are not CharacterBuffBase are neither updated nor expired here.
                if (buffCharacter.Buffs[index] is not CharacterBuffBase buff) continue;
                UpdateBuff(buffOwner, buff, delta, handles);
                // End is checked after the update, so a buff that runs out during this tick is
                // removed in the same tick.
                if (buff.IsReachEnd())
                {
                    buffCharacter.Buffs.RemoveAt(index);
                    // Handlers are told after the buff has already left the list.
                    foreach (var handler in handles)
                    {
                        if (handler == null) continue;
                        handler.OnRemoveBuff(buffOwner, buff);
                    }

                    // Expired Cody effect-book buffs show a notice with the effect's icon;
                    // WaitForCompletion blocks the update until the sprite is loaded.
                    if (buffOwner is Cody && buff.BuffSourceType == BuffSourceType.CodyEffectBook)
                    {
                        var effect = CodyService.ConvertFullEffectIdToEffectInstance(buff.BuffSource);
                        if (effect != null)
                        {
                            // 加载资源
                            var atlasPath = $"BookEffectsIcon/BookEffects.spriteatlas[{effect.IconName}]";
                            var iconSprite = SF.PureSingleton<SAssetsManager>.Instance.LoadAsset<Sprite>(atlasPath)
                                                .WaitForCompletion();
                            UIService.ShowInformWithSprite("SofaGameBuff_Expired", new[] { effect.Name }, iconSprite);
                        }
                    }
                    else if (buffOwner is PlayerCharacter player && buff.BuffSourceType == BuffSourceType.Antidote)
                    {
                        // For a player, only the listed antidote ids produce a notice naming the
                        // item and the character.
                        var antidoteId = buff.BuffSource;
                        if (_antidoteItems.Contains(antidoteId))
                        {
                            UIService.ShowInform("AntidotePotableExpired", new[]
                                                                               {
                                                                                   ItemService.GetItemName(buff.BuffSource),
                                                                                   CharacterService.GetCharacterName(player.MemberType)
                                                                               });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calling this again simply overwrites each delegate with the same methods of this
        /// instance.
        /// </summary>
        private void RegisterServiceImpl()
        {
            AnlingService.GetBuffImpl                   = GetAnlingBuff;
            AnlingService.GetBuffsImpl                  = GetAnlingBuffs;
            AnlingService.AddBuffImpl                   = AddAnlingBuff;
            AnlingService.RemoveBuffImpl                = RemoveAnlingBuff;
            AnlingService.RemoveBuffFromWorldImpl       = RemoveAnlingBuffFromWorld;
            AnlingService.RemoveBuffByBuffIdImpl        = RemoveAnlingBuffByBuffId;
            AnlingService.GetDamageTakenAdjustPercentImpl = GetDamageTakenAdjustPercent;
            AnlingService.GetDamageTakenAdjustValueImpl   = GetDamageTakenAdjustValue;
            AnlingService.GetCauseDamageAdjustPercentImpl = GetCauseDamageAdjustPercent;
            AnlingService.GetCauseDamageAdjustValueImpl   = GetCauseDamageAdjustValue;
            AnlingService.RefreshAttributeUpperLimitImpl  = RefreshAttributeUpperLimit;
            AnlingService.GetBuffCountImpl                = GetBuffCount;
            AnlingService.GetBuffByTypeImpl               = GetAnlingBuffByType;

            // 玩家Buff服务
            BuffService.GetBuffInstanceImpl           = GetBuffInstance;
            BuffService.RegisterBuffOwnerImpl         = RegisterBuffOwner;
            BuffService.UnregisterBuffOwnerImpl       = UnregisterBuffOwner;
            BuffService.GetPoisonDamagePercentOfWeaponImpl = GetPoisonDamagePercentOfWeapon;

            BuffService.AddCharacterBuffImpl = AddCharacterBuff;
            BuffService.RemoveCharacterBuffImpl = RemoveCharacterBuff;
            BuffService.RemoveCharacterBuffByBuffIdImpl = RemoveCharacterBuffByBuffId;

            // 子夜服务
            CodyService.GetBuffImpl               = GetCodyBuff;
            CodyService.GetBuffsImpl              = GetCodyBuffs;
            CodyService.RemoveBuffImpl            = RemoveCodyBuff;
            CodyService.RemoveBuffByBuffIdImpl    = RemoveCodyBuffByBuffId;
            CodyService.AddCodyBuffImpl           = AddCodyBuff;
            CodyService.GetBuffByTypeImpl         = GetCodyBuffByType;

            // 子夜事件
            CodyAffectionEventService.GetAffectionEventOptionReduceCountImpl = GetAffectionEventOptionReduceCount;
        }

        /// <summary>
        /// Throws rather than returning null, so callers never receive a null buff from this path.
        /// </summary>
        public CharacterBuffBase GetBuffInstance(string buffId)
        {
            var buff = buffDatabase.GetBuff(buffId);

            if (buff == null)
            {
                throw new Exception($"无法找到Buff {buffId}");
            }

            return buff;
        }

        /// <summary>
        /// The list allows duplicates: an owner registered twice is handled twice per tick, and one
        /// UnregisterBuffOwner call removes a single entry.
        /// </summary>
        private void RegisterBuffOwner(IBuffOwner buffOwner)
        {
            _buffOwners.Add(buffOwner);
        }

        private void UnregisterBuffOwner(IBuffOwner buffOwner)
        {
            _buffOwners.Remove(buffOwner);
        }

        private float GetPoisonDamagePercentOfWeapon()
        {
            return poisonDamagePercentOfWeapon;
        }

        /// <summary>
        /// Negative deltas are ignored, so the uint cast below only ever sees zero or positive
        /// values.
        /// </summary>
        private void UpdateBuff(IBuffOwner buffOwner, CharacterBuffBase buff, int ticks, BuffHandlerBase[] handles)
        {
            if (ticks < 0) return;
            foreach (var handle in handles)
            {
                if (handle == null) continue;
                handle.BuffUpdate(buffOwner, buff, (uint)ticks);
            }
        }

        #region Anling

        /// <summary>
        /// Returns the first CharacterBuffBase whose id matches, or null when anling, its list or a
        /// match is missing.
        /// </summary>
        private CharacterBuffBase GetAnlingBuff(string buffId)
        {
            var buffList = GameWorldBase.Instance.anling?.Buffs;

            if (buffList == null) return null;

            foreach (var buff in buffList)
            {
                if (buff is not CharacterBuffBase c) continue;
                if (buff.GetBuffId() != buffId) continue;
                return c;
            }

            return null;
        }

        /// <summary>
        /// A null buffId returns every CharacterBuffBase on the character; a new array is built on
        /// each call, and it is empty when the list is null.
        /// </summary>
        public static CharacterBuffBase[] GetPlayerCharacterBuffs(PlayerCharacter playerCharacter, string buffId = null)
        {
            var buffList = playerCharacter.Buffs;

            if (buffList == null) return Array.Empty<CharacterBuffBase>();

            List<CharacterBuffBase> result = new List<CharacterBuffBase>();
            foreach (var buff in buffList)
            {
                if (buff is not CharacterBuffBase c) continue;
                if (buffId != null && buff.GetBuffId() != buffId) continue;
                result.Add(c);
            }

            return result.ToArray();
        }

        private CharacterBuffBase[] GetAnlingBuffs(string buffId)
        {
            return GetPlayerCharacterBuffs(GameWorldBase.Instance.anling, buffId);
        }

        /// <summary>
        /// Compares exact runtime types, so a subclass of the requested type does not match.
        /// </summary>
        private CharacterBuffBase GetCodyBuffByType(Type type)
        {
            foreach (var buff in GameWorldBase.Instance.cody.Buffs)
            {
                if (buff is not CharacterBuffBase c) continue;
                if (buff.GetType() != type) continue;
                return c;
            }

            return null;
        }

        private CharacterBuffBase GetCodyBuff(string buffId)
        {
            if (GameWorldBase.Instance == null) return null;
            return GameWorldBase.Instance.cody.GetBuff(buffId);
        }

        private CharacterBuffBase[] GetCodyBuffs(string buffId)
        {
            return GetPlayerCharacterBuffs(GameWorldBase.Instance.cody, buffId);
        }

        /// <summary>
        /// Handlers are called whether or not the list held the buff; a buff that is not
        /// CharacterBuffBase reaches them as null.
        /// </summary>
        private void RemoveCharacterBuff(PlayerCharacter playerCharacter, ICharacterBuff buff)
        {
            var buffList = playerCharacter.Buffs;
            if (buffList == null) return;
            buffList.Remove(buff);
            foreach (var handler in buffHandles)
            {
                if (handler == null) continue;
                handler.OnRemoveBuff(playerCharacter, buff as CharacterBuffBase);
            }
        }

        private void RemoveCodyBuff(ICharacterBuff buff)
        {
            RemoveCharacterBuff(GameWorldBase.Instance.cody, buff);
        }

        private void RemoveCodyBuffByBuffId(string buffId)
        {
            var playerCharacter = GameWorldBase.Instance.cody;
            RemoveCharacterBuffByBuffId(playerCharacter, buffId);
        }

        /// <summary>
        /// Handlers run only for CharacterBuffBase buffs, but the character found by member type is
        /// told about every added buff; nothing prevents adding the same buff twice.
        /// </summary>
        private void AddCharacterBuff(PlayerCharacter character, ICharacterBuff buff)
        {
            character.Buffs.Add(buff);
            if (buff is CharacterBuffBase buffBase)
            {
                foreach (var handler in buffHandles)
                {
                    if (handler == null) continue;
                    handler.OnAddBuff(character, buffBase);
                }
            }

            CharacterService.GetByMemberType(character.MemberType)?.OnAddBuff(buff);
        }

        private void AddAnlingBuff(ICharacterBuff buff)
        {
            AddCharacterBuff(GameWorldBase.Instance.anling, buff);
        }

        private void AddCodyBuff(ICharacterBuff buff)
        {
            AddCharacterBuff(GameWorldBase.Instance.cody, buff);
        }

        /// <summary>
        /// Both limits start at 100, and then every limit buff adds or subtracts its value. One
        /// ReduceHungerUpperLimitBuff of 30 and one IncreaseHungerUpperLimitBuff of 10 give hunger
        /// 80.
        /// </summary>
        private void RefreshAttributeUpperLimit()
        {
            var player = CharacterService.GetAnling();
            var isMad = player is IAnling { IsMad: true };
            var hungerUpperLimit = 100;
            var thirstyUpperLimit = 100;

            foreach (var buff in GameWorldBase.Instance.anling.Buffs)
            {
                if (buff is ReduceHungerUpperLimitBuff b1)
                {
                    hungerUpperLimit -= b1.value;
                }

                if (buff is ReduceThirstyUpperLimitBuff b2)
                {
                    thirstyUpperLimit -= b2.value;
                }

                if (buff is IncreaseHungerUpperLimitBuff b3)
                {
                    hungerUpperLimit += b3.value;
                }

                if (buff is IncreaseThirstyUpperLimitBuff b4)
                {
                    thirstyUpperLimit += b4.value;
                }
            }

            // A second pass lets the mad cap override whatever the first pass summed.
            foreach (var buff in GameWorldBase.Instance.anling.Buffs)
            {
                // 当发狂症状的buff产生时，饥饿和口渴值上限需要设置为这个数值，且此buff优先
                // 而且，随后加上的IncreaseHungerUpperLimitBuff没有意义了
                // 此处理，为了保证此buff优先
                if (isMad && buff.GetBuffId() == "ReduceHungerThirstyUpperLimitWhenMad")
                {
                    // When hunger exceeds the cap, both limits are set to it, even a lower thirst:
                    // hunger 80, thirst 30 and cap 50 give 50 for both.
                    var upperLimitCap = AnlingService.GetSymptomConfigFloat(((CharacterBuffBase)buff).BuffSource, "饥饿和口渴上限");

                    if (hungerUpperLimit > upperLimitCap)
                    {
                        hungerUpperLimit  = (int)upperLimitCap;
                        thirstyUpperLimit = (int)upperLimitCap;
                    }
                }
            }

            // The floor of 20 is applied after the mad cap, so a cap below 20 still ends at 20.
            if (hungerUpperLimit < 20)
            {
                hungerUpperLimit = 20;
            }

            if (thirstyUpperLimit < 20)
            {
                thirstyUpperLimit = 20;
            }

            // Both ranges start at 0; afterwards the player, if present, is asked to refresh its
            // HP range.
            AnlingService.SetAttributeRange("Hunger", new Vector2(0, hungerUpperLimit));
            AnlingService.SetAttributeRange("Thirsty", new Vector2(0, thirstyUpperLimit));
            player?.RefreshHpRange();
        }

        /// <summary>
        /// Counts by id alone, so buffs of any class share the count.
        /// </summary>
        private int GetBuffCount(string buffId)
        {
            var count = 0;
            foreach (var buff in GameWorldBase.Instance.anling.Buffs)
            {
                if (buff.GetBuffId() == buffId) count++;
            }

            return count;
        }

        /// <summary>
        /// Matches the exact type; a matching buff that is not CharacterBuffBase yields null
        /// because of the as cast.
        /// </summary>
        private CharacterBuffBase GetAnlingBuffByType(Type type)
        {
            foreach (var buff in GameWorldBase.Instance.anling.Buffs)
            {
                if (buff.GetType() == type) return buff as CharacterBuffBase;
            }

            return null;
        }

        private void RemoveAnlingBuff(ICharacterBuff buff)
        {
            RemoveAnlingBuffFromWorld(GameWorldBase.Instance, buff);
        }

        private void RemoveAnlingBuffFromWorld(IWorld world, ICharacterBuff buff)
        {
            // A world that is not a GameWorldBase, or one whose anling or buff list is null,
            // leaves everything unchanged.
            if (world is not GameWorldBase gameWorldBase) return;
            var buffList = gameWorldBase.anling?.Buffs;
            if (buffList == null) return;
            buffList.Remove(buff);
            foreach (var handler in buffHandles)
            {
                if (handler == null) continue;
                handler.OnRemoveBuff(gameWorldBase.anling, buff as CharacterBuffBase);
            }
        }

        private void RemoveAnlingBuffByBuffId(string buffId)
        {
            var playerCharacter = GameWorldBase.Instance.anling;
            RemoveCharacterBuffByBuffId(playerCharacter, buffId);
        }

        /// <summary>
        /// Iterates a copy because RemoveCharacterBuff edits the live list; every matching buff is
        /// removed, each with its own handler notification.
        /// </summary>
        private void RemoveCharacterBuffByBuffId(PlayerCharacter playerCharacter, string buffId)
        {
            var buffList = playerCharacter.Buffs;
            if (buffList == null) return;

            foreach (var buff in buffList.ToArray())
            {
                if (buff.GetBuffId() != buffId) continue;
                RemoveCharacterBuff(playerCharacter, buff);
            }
        }

        /// <summary>
        /// 受到的伤害调整，有正负
        /// </summary>
        /// <returns></returns>
        private float GetDamageTakenAdjustValue()
        {
            // The result is minus the total reduction: the symptom-removal part is capped at 40,
            // then ReduceDamageTakenValueBuff values are added uncapped, and the sum is scaled by
            // the defense rate. Five removals at 10 give 50, capped to 40; plus a value of 5 gives
            // 45; at rate 0.5 this yields -22.5.
            var result = 0f;
            var damageReducePercent = 0f;
            var damageDefenseEffectRate = GetDamageDefenseEffectRate();
            var damageReduceValue = 0f;

            foreach (var buff in GameWorldBase.Instance.anling.Buffs)
            {
                var buffSource = ((CharacterBuffBase)buff).BuffSource;
                if (buff is ReduceDamageTakenWhenRemoveSymptomBuff b)
                {
                    // 每次移除症状降低受到的伤害值
                    var reducePerRemovedSymptom = AnlingService.GetSymptomConfigFloat(buffSource, "每次移除症状降低受到的伤害值");
                    // 减伤总值不能超过40
                    damageReduceValue += b.removeCount * reducePerRemovedSymptom;
                }
            }

            // The cap of 40 applies only to the symptom-removal part.
            if (damageReduceValue > 40f)
            {
                damageReduceValue = 40;
            }

            damageReducePercent += damageReduceValue;
            foreach (var buff in GameWorldBase.Instance.anling.Buffs)
            {
                if (buff is ReduceDamageTakenValueBuff b)
                {
                    damageReducePercent += b.value;
                }
            }

            result -= damageReducePercent * damageDefenseEffectRate;
            return result;
        }

        private int GetCountSymptomForDamageTakenPercent()
        {
            // Counts only Symptom effects whose buff has not been removed.
            var symptomCount = GameWorldBase.Instance.anling.Effects.Count(x => x is Symptom { buffRemoved: false });

            return symptomCount;
        }

        /// <summary>
        /// 受到的伤害调整百分比
        /// </summary>
        /// <returns></returns>
        private float GetDamageTakenAdjustPercent()
        {
            // Increases are added straight to the result, while reductions are summed, scaled by
            // the defense rate and then subtracted. A rate 0.2 increase plus 3 symptoms at 0.05
            // gives 0.35; a 0.3 reduction at rate 1 leaves 0.05.
            var result = 0f;
            var symptomCount = GetCountSymptomForDamageTakenPercent();
            var damageReducePercent = 0f;
            foreach (var buff in GameWorldBase.Instance.anling.Buffs)
            {
                var buffSource = ((CharacterBuffBase)buff).BuffSource;
                if (buff is IncreaseDamageReceivedBuff b)
                {
                    result += b.rate;
                }

                if (buff.GetBuffId() == "IncreaseDamageTakenPerSymptom")
                {
                    var percentPerSymptom = AnlingService.GetSymptomConfigFloat(buffSource, "每个症状增加的受到伤害百分比");
                    result += percentPerSymptom * symptomCount;
                }

                // Anling is fetched again for each buff, and the sneaking and weak checks use its
                // current state.
                var anling = CharacterService.GetAnling();
                if (anling is { IsSneaking: true })
                {
                    if (buff is ReduceDamageReceivedWhenSneakingBuff b1)
                    {
                        damageReducePercent += b1.damageReduceRate;
                    }
                }
                if (anling is { IsWeak: true } && buff.GetBuffId() == "ReduceDamageReceivedWhenWeak")
                {
                    damageReducePercent += reduceDamageReceivedPercentWhenWeak;
                }

                if (buff is ReduceDamageTakenPercentBuff b2)
                {
                    damageReducePercent += b2.value;
                }

                if(buff.GetBuffId() == "ReduceDamageTakenPercentPerWillSymptom")
                {
                    var count = AnlingService.GetCurrenAvailableSymptomCountByCategory(SymptomCategoryType.意志);
                    var percentPerWillSymptom = AnlingService.GetSymptomConfigFloat(buffSource, "每个意志症状降低受到伤害百分比");
                    damageReducePercent += count * percentPerWillSymptom;
                }
            }
            // 每天降低的受到伤害百分比
            var passDayPercent = 0f;
            foreach (var buff in GameWorldBase.Instance.anling.Buffs)
            {
                var buffSource = ((CharacterBuffBase)buff).BuffSource;
                if (buff is IncreaseDamageDefensePerDay b1)
                {
                    var percentPerDay = AnlingService.GetSymptomConfigFloat(buffSource, "每天降低的受到伤害百分比");
                    passDayPercent += b1.passedDay * percentPerDay;
                }
            }

            // Only the per-day part is capped at 0.5; the other reductions are added without a
            // cap.
            if (passDayPercent > 0.5f)
            {
                passDayPercent = 0.5f;
            }

            damageReducePercent += passDayPercent;
            var damageDefenseEffectRate = GetDamageDefenseEffectRate();
            result -= damageReducePercent * damageDefenseEffectRate;
            return result;
        }

        /// <summary>
        /// 伤害减免效果的效率，发狂时按症状配置降低，最低为0
        /// </summary>
        /// <returns></returns>
        private static float GetDamageDefenseEffectRate()
        {
            // Only ReduceDamageDefenseEffect buffs lower the rate, and only while mad; two such
            // buffs at 0.6 each give 1 - 1.2 = -0.2, which is clamped to 0.
            var damageDefenseEffectRate = 1f;
            var isMad = CharacterService.GetAnling() is IAnling { IsMad: true };
            foreach (var buff in GameWorldBase.Instance.anling.Buffs)
            {
                if (buff.GetBuffId() == "ReduceDamageDefenseEffect")
                {
                    if (isMad)
                    {
                        var buffSource = ((CharacterBuffBase)buff).BuffSource;
                        // 伤害减免效果效率降低百分比
                        var multiplyValue = AnlingService.GetSymptomConfigFloat(buffSource, "伤害减免效果效率降低百分比");

                        damageDefenseEffectRate -= multiplyValue;
                    }
                }
            }

            if (damageDefenseEffectRate < 0f)
            {
                damageDefenseEffectRate = 0f;
            }

            return damageDefenseEffectRate;
        }

        /// <summary>
        /// 造成的伤害调整值
        /// </summary>
        /// <returns></returns>
        private float GetCauseDamageAdjustValue()
        {
            // Flat attack bonus summed from three sources with no cap: symptom-gain stacks times
            // value, current symptom count times the configured power, and fixed-value buffs.
            var result = 0f;

            foreach (var buff in GameWorldBase.Instance.anling.Buffs)
            {
                var baseBuff = (IBuff)buff;
                var buffSource = ((CharacterBuffBase)baseBuff).BuffSource;
                if (buff is IncreaseAttackPowerValueWhenGetSymptomBuff symptomBuff)
                {
                    result += symptomBuff.getSymptomCount * symptomBuff.value;
                }

                // 查找id是否为IncreaseAttackPowerValuePerSymptom的buff
                if (baseBuff.GetBuffId() == "IncreaseAttackPowerValuePerSymptom")
                {
                    var powerPerSymptom = AnlingService.GetSymptomConfigFloat(buffSource, "每个症状提升的攻击力");
                    var symptomCount = AnlingService.GetCurrentAvailableSymptomCount();
                    result += symptomCount * powerPerSymptom;
                }

                if (buff is IncreaseAttackPowerValueBuff b2)
                {
                    result += b2.value;
                }
            }

            return result;
        }

        /// <summary>
        /// 造成的伤害调整百分比，包含：增加伤害百分比，增加攻击力百分比，减少造成的伤害百分比
        /// </summary>
        /// <returns></returns>
        private float GetCauseDamageAdjustPercent()
        {
            // Adds and subtracts fractions across every anling buff, then applies the weak
            // penalty. Occupied bag slots are counted once from the common inventory, and the
            // count stays 0 when that inventory is missing.
            var causeDamagePercent = 0f;
            var anling = CharacterService.GetAnling();
            var isWeak = anling is { IsWeak: true };
            var isMad = anling is IAnling { IsMad: true };
            var bagUseCount = 0;
            var inventory = InventoryService.CommonInventory;
            if (inventory != null)
            {
                bagUseCount = inventory.GetAllSlots().Count(x => !x.IsEmpty());
            }

            var symptomCount = AnlingService.GetCurrentAvailableSymptomCount();
            var berserkSymptomCount = AnlingService.GetCurrenAvailableSymptomCountByCategory(SymptomCategoryType.狂化);

            foreach (var buff in GameWorldBase.Instance.anling.Buffs)
            {
                var id = buff.GetBuffId();
                var buffSource = ((CharacterBuffBase)buff).BuffSource;

                if (buff is ReduceDamageBuff b4)
                {
                    var percent = b4.percent;
                    causeDamagePercent -= percent;
                }

                if (buff is IncreaseDamageBuff)
                {
                    causeDamagePercent += increaseDamageRate;
                }

                if (buff is IncreaseAttackPowerPercentBuff b2)
                {
                    causeDamagePercent += b2.value;
                }

                if (isWeak)
                {
                    if (id == "ReduceAttackPowerWhenWeak")
                    {
                        causeDamagePercent -= reduceAttackPowerPercentWhenWeak.Value;
                    }
                }

                if (isMad)
                {
                    if (id == "IncreaseAttackPowerWhenMad")
                    {
                        // This value is read under the fixed source "RemnantsOfHumanity" rather
                        // than the buff's own source.
                        var madPercent = (float)AnlingService.GetSymptomConfigValue("RemnantsOfHumanity", "发狂提高的攻击力百分比");
                        causeDamagePercent += madPercent;
                    }

                    if (id == "ReduceAttackPowerPercentWhenMad")
                    {
                        var reducePercent = AnlingService.GetSymptomConfigFloat(buffSource, "攻击力降低百分比");

                        causeDamagePercent -= reducePercent;
                    }
                }

                if (id == "ReduceAttackPowerPerOccupiedBagSlot")
                {
                    var percentPerUsedSlot = AnlingService.GetSymptomConfigFloat(buffSource, "每个被占用的格子攻击力下降百分比");
                    var maxStack = AnlingService.GetSymptomConfigInt(buffSource, "最大叠加层数");
                    // Occupied slots are clamped to the configured maximum stack; 12 used slots, a
                    // maximum of 10 and 0.02 per slot subtract 0.2.
                    causeDamagePercent -= Mathf.Clamp(bagUseCount, 0, maxStack) * percentPerUsedSlot;
                }

                if (id == "IncreaseAttackPowerPercentPerSymptom")
                {
                    var percentPerSymptom = AnlingService.GetSymptomConfigFloat(buffSource, "每个症状提高攻击力百分比");
                    causeDamagePercent += symptomCount * percentPerSymptom;
                }

                if (buff is IncreaseAttackPowerWhenBeHitBuff b1)
                {
                    var percentVal = AnlingService.GetSymptomConfigFloat(buffSource, "每次被攻击提升的攻击力百分比");
                    // Each hit buff adds at most the serialized maximum; 25 hits at 0.1 would give
                    // 2.5 and are held at 2.
                    causeDamagePercent += Mathf.Min(increaseAttackPowerWhenBeHitMaxPercent, b1.BeHitCount * percentVal);
                }

                if (id == "IncreaseAttackPowerPercentPerBerserkSymptom")
                {
                    var percentPerBerserkSymptom = AnlingService.GetSymptomConfigFloat(buffSource, "每个狂化症状提升的攻击力百分比");
                    causeDamagePercent += berserkSymptomCount * percentPerBerserkSymptom;
                }
            }

            // This applies in addition to the ReduceAttackPowerWhenWeak buff penalty, so a weak
            // anling with that buff loses both.
            if (anling.IsWeak)
            {
                causeDamagePercent -= weakReduceAttackPowerRate;
            }

            return causeDamagePercent;
        }

        private int GetAffectionEventOptionReduceCount()
        {
            // Sums, per matching buff, the option reduction configured for that buff's source
            // level, each value rounded to the nearest integer before adding.
            var result = 0;
            foreach (var buff in GameWorldBase.Instance.anling.Buffs)
            {
                if (buff.GetBuffId() == "ReduceAffectionEventOption")
                {
                    if (buff is ICharacterBuff characterBuff)
                    {
                        var buffSource = characterBuff.BuffSource;
                        var level = AnlingService.GetBuffSourceLevel(characterBuff);
                        var reducedOptionCount = AnlingService.GetSymptomLevelConfigFloat(buffSource, "减少回答选项数量", level);
                        result += Mathf.RoundToInt(reducedOptionCount);
                    }
                }
            }

            return result;
        }

        #endregion
    }
}
