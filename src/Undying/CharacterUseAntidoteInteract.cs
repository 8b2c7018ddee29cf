/*
 * Decides whether the configured party member may take one of several antidote items and then
 * applies its effect. CheckInteract filters by item id and the character's state and builds the
 * menu label. OnInteract starts UseAsync, either directly followed by a use animation or through
 * the zombie partner's TryInject callback. UseAsync consumes one item and applies a timed buff per
 * item id, adding a new buff or extending an existing one through AddBuffOrExtendBuffTime. It then
 * adds an HP-limit buff and heals fully. The T02 item first waits for a decline effect to be
 * chosen and is only consumed once a Decline is returned.
 */
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.GameCharacter.Player;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using Undying.World;
using UnityEngine;

namespace Undying
{
    public class CharacterUseAntidoteInteract : ItemInteractBase
    {
        /// <summary>
        /// Party member that this component targets; both CheckInteract and OnInteract resolve the
        /// character from it on each call.
        /// </summary>
        [SerializeField] MemberType characterType;

        public override (bool, string) CheckInteract(ItemReference itemRef)
        {
            var player = CharacterService.GetByMemberType(characterType);
            var mainPlayer = CharacterService.GetMainPlayer();
            // Only the target player is null-checked; mainPlayer is used only in the T02 branch,
            // where a null value simply fails the ICody test.
            if (player is null) return (false, string.Empty);
            if (!player.CanUseItem) return (false, string.Empty);
            string action = Language.GetTheTranslation("UI/Inventory/Use");
            // Any item id not listed here is rejected by the default case, so a new antidote needs
            // a case here as well as in UseAsync.
            switch (itemRef.ItemId)
            {
                case "Item_Medicine_PoisonAntidote_T01":
                case "Item_Medicine_Antidote_Potable_T03":
                case "Item_Medicine_Antidote_Potable_T04":
                case "Item_Medicine_Antidote_Potable_T05":
                {
                    break;
                }
                // The weak-state antidote is refused while the player is already weak.
                case "Item_Medicine_Antidote_Potable_T01":
                {
                    if (player.IsWeak)
                        return (false, string.Empty);
                    break;
                }
                case "Item_Medicine_Antidote_Potable_T02":
                {
                    // For an Anling target, T02 is allowed only when she is not mad and the global
                    // night-mad state is nightMad. For any other target, it is refused when the
                    // main player is a Cody and allowed otherwise.
                    if (player is IAnling anling)
                    {
                        if (anling.IsMad) return (false, string.Empty);
                        if (!AnlingService.GetNightMadState().Equals(NightMadStateType.nightMad)) return (false, string.Empty);
                        break;
                    }

                    if (mainPlayer is ICody)
                        return (false, string.Empty);
                    break;
                }
                default:
                    return (false, string.Empty);
            }



            // Label is the translated member-type name, a space, and the translated "use" verb.
            return (true, $"{Language.GetTheTranslation(characterType.ToString())} {action}");
        }

        public override (bool, bool) OnInteract(ItemReference itemRef)
        {
            var player = CharacterService.GetByMemberType(characterType);
            string itemId = itemRef.ItemId;
            ItemInfo itemInfo = ItemService.CreateItemInfo(itemId, 1);

            // T02 requires at least one Decline on the world's anling, counting active and paused
            // effects. With neither, a tip is shown and the item is reported as not consumed.
            if (itemId == "Item_Medicine_Antidote_Potable_T02")
            {
                if (GameWorldBase.Instance.anling.Effects.Count(x => x is Decline) == 0
                    && GameWorldBase.Instance.anling.PausedEffects.Count(x => x.effect is Decline) == 0)
                {
                    UIService.ShowHudTip(LanguageService.GetTranslation("UI/Warning/NoDecline"));
                    return (true, false);
                }
            }
            // For the zombie partner, UseAsync runs only from TryInject's callback, and no use
            // animation is started here. The call reports consumed whatever TryInject does.
            if (player is AnlingZombiePartnerController anlingZombie)
            {
                anlingZombie.TryInject(itemInfo, () =>
                {
                    UseAsync(player, itemRef, gameObject.GetCancellationTokenOnDestroy()).Forget();
                });
                return (true, true);
            }

            // UseAsync runs synchronously until its first await, and only T02 awaits. For every
            // other item, the buffs are therefore applied before the animation call. The destroy
            // token cancels a pending T02 selection if this GameObject is destroyed.
            UseAsync(player, itemRef, gameObject.GetCancellationTokenOnDestroy()).Forget();
            player.InvokeUseItemAnimation(itemId);
            return (true, true);
        }

        async UniTask UseAsync(IPlayer player, ItemReference itemRef, CancellationToken token)
        {
            // An invalid reference is ignored, so no count change, buff or heal happens.
            if (!itemRef.IsValid())
                return;

            string itemId = itemRef.ItemId;

            // T02 is skipped here because it is decremented only after a decline has been chosen.
            if(itemId != "Item_Medicine_Antidote_Potable_T02")
                itemRef.ChangeCount(-1);

            var config = SingletonData.MedicineAntidoteConfigAsset;
            switch (itemId)
            {
                case "Item_Medicine_PoisonAntidote_T01":
                    {
                        player.AddBuff(BuffService.GetBuffInstance("AntiPoisonFog"));
                        break;
                    }
                case "Item_Medicine_Antidote_Potable_T01":
                    {
                        // Config values are in hours and buff times in seconds; for example,
                        // WeakTimeHour 2 gives 7200.
                        int duration = config.WeakTimeHour * 3600;
                        AddBuffOrExtendBuffTime(player, "ZombieWeakBuff", duration, itemId);
                        break;
                    }
                case "Item_Medicine_Antidote_Potable_T02":
                {
                    int pauseHour = config.PauseDeclineTimeHour;
                    // If the selection yields no Decline, the method returns here, skipping the
                    // item consumption, the HP-limit buff, the heal and the event.
                    Decline targetDecline = await WaitSelectDelcineAsync(pauseHour, token);
                    if (targetDecline is null)
                        return;
                    itemRef.ChangeCount(-1);
                    AnlingService.PauseDecline(targetDecline, 3600 * pauseHour);
                    break;
                }
                case "Item_Medicine_Antidote_Potable_T03":
                    {
                        int duration = 3600 * config.IncreaseAttackPowerTimeHour;
                        var buff = AddBuffOrExtendBuffTime(player, "IncreaseAttackPowerValue", duration, itemId) as IncreaseAttackPowerValueBuff;
                        // The value is set after adding or extending, so an extended buff also
                        // takes the current config value.
                        buff.value = config.IncreaseAttackPower;
                        break;
                    }
                case "Item_Medicine_Antidote_Potable_T04":
                    {
                        int duration = 3600 * config.RecoverHpTimeHour;
                        var buff = AddBuffOrExtendBuffTime(player, "RecoverHpPerHourBuff", duration, itemId) as RecoverHpPerHourBuff;
                        buff.value = config.RecoverHpPerHour;
                        break;
                    }
                case "Item_Medicine_Antidote_Potable_T05":
                    {
                        int time = 3600 * config.IncreaseInteractSpeedTimeHour;
                        var buff = AddBuffOrExtendBuffTime(player, "IncreaseActionSpeedBuff", time, itemId) as IncreaseActionSpeedBuff;
                        buff.percent = config.IncreaseInteractSpeedPercent;
                        break;
                    }
            }

            // A fresh HP-limit buff instance is created on every use that reaches this point. It
            // is stamped with the item as its source and with remainTime -1, unlike the timed
            // buffs above.
            ICharacterBuff iOwnResultBuff = BuffService.GetBuffInstance("IncreaseHpUpperLimitBuff");
            if (iOwnResultBuff is IncreaseHpUpperLimitBuff ownResultBuff)
            {
                ownResultBuff.BuffSourceType = BuffSourceType.Item;
                ownResultBuff.BuffSource = itemId;
                ownResultBuff.value = config.IncreaseHpLimit;
                ownResultBuff.remainTime = -1;
                player.AddBuff(iOwnResultBuff);
            }

            // Runs before HpRestoreToFull, so the heal uses the HP range recalculated after the
            // new buff.
            player.RefreshHpRange();
            player.HpRestoreToFull();
            EventService.TriggerUseFoodEvent(itemId, player.GetMemberType().ToString());
        }

        /// <summary>
        /// Same select-then-consume sequence as the T02 branch of UseAsync, without the buffs, heal
        /// or event that follow it there.
        /// </summary>
        async UniTask UsePauseDeclineAntidoteAsync(ItemReference itemRef, int hour, CancellationToken token)
        {
            Decline targetDecline = await WaitSelectDelcineAsync(hour, token);

            if (targetDecline is not null)
            {
                itemRef.ChangeCount(-1);
                AnlingService.PauseDecline(targetDecline, 3600 * hour);
            }
        }

        /// <summary>
        /// Waits until the player picks an effect for a PauseDecline selection. A Decline target is
        /// returned. Otherwise, if the target matches an already paused effect, that effect's
        /// remaining time is extended by hour * 3600 and null is returned.
        /// </summary>
        async UniTask<Decline> WaitSelectDelcineAsync(int hour, CancellationToken token)
        {
            var pauseDecline = new PauseDecline();
            await AnlingService.WaitSelectEffectAsync(pauseDecline, token);
            Decline targetDecline = pauseDecline.Target as Decline;

            if (targetDecline is null)
            {
                var targetPausedEffect = GameWorldBase.Instance.anling.PausedEffects.Find(x => ReferenceEquals(x.effect, pauseDecline.Target));
                if (targetPausedEffect is not null)
                {
                    targetPausedEffect.remainTime += 3600 * hour;
                }
            }

            return targetDecline;
        }

        /// <summary>
        /// Looks up the buff by id on the player. If it is absent, a new instance is stamped with
        /// the item source and the time, added, and announced as activated. If it exists, the time
        /// is added to its remainTime and announced as extended. The shown hours use integer
        /// division, so 7200 gives "2". The buff is returned so the caller can set its strength.
        /// </summary>
        ICharacterBuff AddBuffOrExtendBuffTime(IPlayer player, string buffId, int time, string itemId)
        {
            CharacterBuffBase buffBase = null;
            buffBase = player.GetBuff(buffId) as CharacterBuffBase;
            if (buffBase == null)
            {
                buffBase = BuffService.GetBuffInstance(buffId) as CharacterBuffBase;
                if (buffBase is object)
                {
                    buffBase.BuffSourceType = BuffSourceType.Item;
                    buffBase.BuffSource = itemId;
                    buffBase.remainTime = time;
                }
                player.AddBuff(buffBase);
                UIService.ShowInform("AntidotePotableActivated", ItemService.GetItemName(itemId), CharacterService.GetCharacterName(player.GetMemberType()));
            }
            else
            {
                buffBase.remainTime += time;
                UIService.ShowInform("AntidotePotableExtended", ItemService.GetItemName(itemId),
                    CharacterService.GetCharacterName(player.GetMemberType()), (time / 3600).ToString());
            }

            return buffBase;
        }
    }
}
