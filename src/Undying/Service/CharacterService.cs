/*
 * Static hub for the two member types Anling and Cody. WorldService decides which one is the main
 * player, and the other is treated as the partner. Attribute, weapon, bullet and reload queries
 * are then routed to AnlingService or CodyService accordingly. Player lookup, switching, showing
 * or hiding and team checks go through public static *Impl delegates that another system must
 * assign. Some wrappers return null or a neutral value when their delegate is unset, while others
 * invoke it directly. HandleAttributeChange records why HP dropped on the world's character
 * objects and raises dialogue events through GameEventProcessor. The class is declared as a
 * ScriptableObject, but every member is static, so all state is shared process-wide.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Undying.Actor;
using Undying.Constants;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.GameCharacter.Player;
using Undying.World;

namespace Undying.Service
{
    [CreateAssetMenu(menuName = "Undying/Services/CharacterService")]
    public class CharacterService : ScriptableObject
    {
        /// <summary>
        /// Static and defaults to 1, so it stays unscaled until something assigns it, and any
        /// change is seen by every reader.
        /// </summary>
        public static float MoveSpeedScale = 1;

        /// <summary>
        /// SwitchCharacter invokes this without a null check.
        /// </summary>
        public static Action<MemberType> SwitchCharacterImpl;

        /// <summary>
        /// Used only by CreateBuff. Nothing in this class links it to
        /// BuffService.GetBuffInstanceImpl.
        /// </summary>
        public static Func<string, ICharacterBuff> CreateBuffImpl;

        /// <summary>
        /// Re-evaluated on every read, so it follows WorldService immediately and nothing is cached
        /// here.
        /// </summary>
        public static MemberType MainPlayerMemberType => WorldService.GetMainPlayerType();

        /// <summary>
        /// The partner is derived rather than stored: it is whichever type is not the main player.
        /// For example, a main player of Anling gives Cody, and a main player of Cody gives Anling.
        /// Any other main-player value also yields Anling, so this property only ever returns
        /// Anling or Cody.
        /// </summary>
        public static MemberType PartnerMemberType =>
            WorldService.GetMainPlayerType() == MemberType.Anling
                ? MemberType.Cody
                : MemberType.Anling;

        /// <summary>
        /// 無條件取得主角位置
        /// </summary>
        public static Vector3 MainPlayerPosition => GetMainPlayer()?.Position ?? Vector3.zero;

        /// <summary>
        /// 主角最後探索點位置
        /// </summary>
        public static Vector3 MainPlayerLastPosition { get; set; }

        public static bool PartnerExist => GetPartnerPlayer() != null;

        public static bool MainPlayerExist => GetMainPlayer() != null;

        /// <summary>
        /// Boxed form of MainPlayerExist via GameConstants.Wrap, for callers that need an object
        /// rather than a bool.
        /// </summary>
        public static object MainPlayerExist_Box
        {
            get { return GameConstants.Wrap(MainPlayerExist); }
        }

        /// <summary>
        /// Boxed counterpart of PartnerExist, built the same way.
        /// </summary>
        public static object PartnerExits_Box
        {
            get { return GameConstants.Wrap(PartnerExist); }
        }

        /// <summary>
        /// 角色免疫玩家傷害的情況
        /// </summary>
        public static bool CharacterImmunityToDamage => GameStateService.CurrentGameState == GameState.Dialog;

        /// <summary>
        /// If no component on the object implements IPlayer, the object is ignored silently.
        /// Otherwise the call forwards to the IPlayer overload.
        /// </summary>
        public static void AddPlayer(GameObject playerObj)
        {
            var player = playerObj.GetComponent<IPlayer>();
            if (player == null)
            {
                return;
            }

            AddPlayer(player);
        }

        public static Func<IMainPlayer> GetMainPlayerImpl;

        public static Action<IPlayer> AddPlayerImpl;

        /// <summary>
        /// There is no null check on AddPlayerImpl, so adding a player before the delegate is
        /// assigned throws.
        /// </summary>
        public static void AddPlayer(IPlayer player)
        {
            AddPlayerImpl(player);
        }

        /// <summary>
        /// Returns null instead of throwing when no implementation is assigned. This is what lets
        /// MainPlayerPosition, MainPlayerExist and GetMainPlayerObject fall back to defaults
        /// through their null-conditional reads.
        /// </summary>
        public static IMainPlayer GetMainPlayer() => GetMainPlayerImpl == null
            ? null
            : GetMainPlayerImpl();

        public static GameObject GetMainPlayerObject()
        {
            return GetMainPlayer()?.Entity;
        }

        public static object MainPlayerIsLowAttribute_Box
        {
            get { return GameConstants.Wrap(MainPlayerIsLowAttribute); }
        }

        /// <summary>
        /// True when any one of hunger, thirst or HP is below 20. For example, Hunger 15, Thirsty
        /// 80 and Hp 90 gives true. When the main player type matches neither Anling nor Cody, each
        /// getter returns 0, which also counts as low.
        /// </summary>
        public static bool MainPlayerIsLowAttribute => MainPlayerHunger < 20 || MainPlayerThirsty < 20 || MainPlayerHp < 20;

        public static Action<IPlayer> RemovePlayerImpl;

        public static void RemovePlayer(IPlayer player)
        {
            if (GetAnlingImpl == null)
            {
                return;
            }

            RemovePlayerImpl(player);
        }

        public static Func<IPartner> GetPartnerPlayerImpl;

        public static IPartner GetPartnerPlayer() => GetAnlingImpl == null ? null : GetPartnerPlayerImpl();

        public static GameObject GetPartnerObject()
        {
            return GetPartnerPlayer()?.Entity;
        }

        public static Func<IPlayer> GetAnlingImpl;

        public static IPlayer GetAnling() => GetAnlingImpl == null ? null : GetAnlingImpl();

        public static Func<bool, IPlayer> GetCodyImpl;

        /// <summary>
        /// GetCody passes false to GetCodyImpl and GetCodyIncludeInActive passes true. The flag is
        /// the only argument that differs between the two lookups.
        /// </summary>
        public static IPlayer GetCody() => GetCodyImpl == null ? null : GetCodyImpl(false);

        public static IPlayer GetCodyIncludeInActive() => GetAnlingImpl == null ? null : GetCodyImpl(true);

        /// <summary>
        /// Only Anling and Cody are mapped, and any other member type returns null. Unlike
        /// GetPlayer, this path still works when GetPlayerImpl is unassigned.
        /// </summary>
        public static IPlayer GetByMemberType(MemberType memberType)
        {
            switch (memberType)
            {
                case MemberType.Anling:
                    return GetAnling();
                case MemberType.Cody:
                    return GetCody();
            }

            return null;
        }

        /// <summary>
        /// True only when the Cody lookup yields an object that implements IPartnerCody. A null
        /// result, or a Cody object without that interface, gives false.
        /// </summary>
        public static bool IsCodyExist()
        {
            var cody = GetCody();

            return cody is IPartnerCody;
        }

        /// <summary>
        /// Returns the enum name of CharacterType from the ICharacter component. When the object
        /// has no such component, it returns an empty string.
        /// </summary>
        public static string GetCharacterType(GameObject character)
        {
            if (character.TryGetComponent(out ICharacter characterCom))
            {
                return characterCom.CharacterType.ToString();
            }

            return string.Empty;
        }

        public static void SwitchCharacter(MemberType memberType)
        {
            SwitchCharacterImpl(memberType);
        }

        public static ICharacterBuff CreateBuff(string buffId)
        {
            return CreateBuffImpl(buffId);
        }

        public static Func<MemberType, IPlayer> GetPlayerImpl;

        /// <summary>
        /// Unlike GetByMemberType, this invokes its delegate without a null check.
        /// </summary>
        public static IPlayer GetPlayer(MemberType memberType)
        {
            return GetPlayerImpl(memberType);
        }


        public static Action HidePlayerImpl;

        /// <summary>
        /// HidePlayer and ShowPlayer both call their delegates unguarded. Which objects they affect
        /// is decided entirely by the assigned implementation.
        /// </summary>
        public static void HidePlayer()
        {
            HidePlayerImpl();
        }

        public static Action ShowPlayerImpl;

        public static void ShowPlayer()
        {
            ShowPlayerImpl();
        }

        /// <summary>
        /// Attribute ids are passed as literal strings, and each read dispatches again on the
        /// current main player type.
        /// </summary>
        public static float MainPlayerHunger => GetMainPlayerAttributeValue("Hunger");

        public static float MainPlayerThirsty => GetMainPlayerAttributeValue("Thirsty");

        public static float MainPlayerHp => GetMainPlayerAttributeValue("Hp");


        /// <summary>
        /// Chooses the service from the current main player type. For example, with Cody as main
        /// player, the id "Hp" is read from CodyService. A type outside Anling and Cody yields 0.
        /// </summary>
        public static float GetMainPlayerAttributeValue(string attributeId)
        {
            switch (MainPlayerMemberType)
            {
                case MemberType.Anling:
                    return AnlingService.GetAttributeValue(attributeId);
                case MemberType.Cody:
                    return CodyService.GetAttributeValue(attributeId);
            }

            return 0;
        }

        /// <summary>
        /// Mirrors the main-player lookup but is keyed on PartnerMemberType. That property is
        /// always Anling or Cody, so one of the two services always answers here.
        /// </summary>
        public static float GetPartnerAttributeValue(string attributeId)
        {
            switch (PartnerMemberType)
            {
                case MemberType.Anling:
                    return AnlingService.GetAttributeValue(attributeId);
                case MemberType.Cody:
                    return CodyService.GetAttributeValue(attributeId);
            }

            return 0;
        }

        /// <summary>
        /// Same dispatch as the value lookup, returning the service's Vector2 for the attribute.
        /// The result is Vector2.zero when the type matches neither case.
        /// </summary>
        public static Vector2 GetMainPlayerAttributeRange(string attributeId)
        {
            switch (MainPlayerMemberType)
            {
                case MemberType.Anling:
                    return AnlingService.GetAttributeRange(attributeId);
                case MemberType.Cody:
                    return CodyService.GetAttributeRange(attributeId);
            }

            return Vector2.zero;
        }

        public static Vector2 GetPartnerAttributeRange(string attributeId)
        {
            switch (PartnerMemberType)
            {
                case MemberType.Anling:
                    return AnlingService.GetAttributeRange(attributeId);
                case MemberType.Cody:
                    return CodyService.GetAttributeRange(attributeId);
            }

            return Vector2.zero;
        }

        /// <summary>
        /// Reads the EquipmentWeaponHand slot from whichever service owns the main player. If the
        /// ItemReference fails IsValid, control falls through to the empty string. Callers
        /// therefore get empty both for an invalid slot and for an unmatched member type.
        /// </summary>
        public static string GetMainPlayerWeaponItemId()
        {
            switch (MainPlayerMemberType)
            {
                case MemberType.Anling:
                    var anlingWeaponItemRef =
                        AnlingService.GetEquipmentItemReference(EquipmentSlotType.EquipmentWeaponHand);
                    if (anlingWeaponItemRef.IsValid())
                    {
                        return anlingWeaponItemRef.ItemId;
                    }

                    break;
                case MemberType.Cody:
                    var codyWeaponItemRef = CodyService.GetEquipmentItemReference(EquipmentSlotType.EquipmentWeaponHand);
                    if (codyWeaponItemRef.IsValid())
                    {
                        return codyWeaponItemRef.ItemId;
                    }
                    break;
            }

            return string.Empty;
        }

        /// <summary>
        /// Same slot lookup as the main-player version, keyed on the partner type.
        /// </summary>
        public static string GetPartnerWeaponItemId()
        {
            switch (PartnerMemberType)
            {
                case MemberType.Anling:
                    var anlingWeaponItemRef =
                        AnlingService.GetEquipmentItemReference(EquipmentSlotType.EquipmentWeaponHand);
                    if (anlingWeaponItemRef.IsValid())
                    {
                        return anlingWeaponItemRef.ItemId;
                    }
                    break;
                case MemberType.Cody:
                    var codyWeaponItemRef = CodyService.GetEquipmentItemReference(EquipmentSlotType.EquipmentWeaponHand);
                    if (codyWeaponItemRef.IsValid())
                    {
                        return codyWeaponItemRef.ItemId;
                    }
                    break;
            }

            return string.Empty;
        }

        /// <summary>
        /// Same weapon-slot lookup, but it returns the reference's Endurance. A result of 0 covers
        /// both an invalid reference and an unmatched type.
        /// </summary>
        public static int GetMainPlayerWeaponEndurance()
        {
            switch (MainPlayerMemberType)
            {
                case MemberType.Anling:
                    var anlingWeaponItemRef =
                        AnlingService.GetEquipmentItemReference(EquipmentSlotType.EquipmentWeaponHand);
                    if (anlingWeaponItemRef.IsValid())
                    {
                        return anlingWeaponItemRef.Endurance;
                    }

                    break;
                case MemberType.Cody:
                    var codyWeaponItemRef = CodyService.GetEquipmentItemReference(EquipmentSlotType.EquipmentWeaponHand);
                    if (codyWeaponItemRef.IsValid())
                    {
                        return codyWeaponItemRef.Endurance;
                    }
                    break;
            }

            return 0;
        }

        /// <summary>
        /// Partner counterpart of the endurance lookup, with the same 0 fallback.
        /// </summary>
        public static int GetPartnerWeaponEndurance()
        {
            switch (PartnerMemberType)
            {
                case MemberType.Anling:
                    var anlingWeaponItemRef =
                        AnlingService.GetEquipmentItemReference(EquipmentSlotType.EquipmentWeaponHand);
                    if (anlingWeaponItemRef.IsValid())
                    {
                        return anlingWeaponItemRef.Endurance;
                    }

                    break;
                case MemberType.Cody:
                    var codyWeaponItemRef = CodyService.GetEquipmentItemReference(EquipmentSlotType.EquipmentWeaponHand);
                    if (codyWeaponItemRef.IsValid())
                    {
                        return codyWeaponItemRef.Endurance;
                    }
                    break;
            }

            return 0;
        }

        /// <summary>
        /// Only Cody yields a reload value. Anling returns 0 outright. Cody returns
        /// RemainReloadTimeNormalized when the Cody lookup implements ICody, and 0 otherwise.
        /// </summary>
        public static float GetMainPlayerReloadCooldown()
        {
            switch (MainPlayerMemberType)
            {
                case MemberType.Anling:
                    return 0;
                case MemberType.Cody:
                    var cody = GetCody() as ICody;
                    if (cody != null)
                    {
                        return cody.RemainReloadTimeNormalized;
                    }

                    break;
            }

            return 0;
        }

        public static float GetPartnerReloadCooldown()
        {
            return 0;
        }

        /// <summary>
        /// Bullet item id and bullet count use the same Anling or Cody dispatch. Their fallbacks
        /// are an empty string and 0.
        /// </summary>
        public static string GetMainPlayerBulletItemId()
        {
            switch (MainPlayerMemberType)
            {
                case MemberType.Anling:
                    return AnlingService.GetBulletItemId();
                case MemberType.Cody:
                    return CodyService.GetBulletItemId();
            }

            return string.Empty;
        }

        public static string GetPartnerBulletItemId()
        {
            switch (PartnerMemberType)
            {
                case MemberType.Anling:
                    return AnlingService.GetBulletItemId();
                case MemberType.Cody:
                    return CodyService.GetBulletItemId();
            }

            return string.Empty;
        }

        public static int GetMainPlayerBulletCount()
        {
            switch (MainPlayerMemberType)
            {
                case MemberType.Anling:
                    return AnlingService.GetBulletCount();
                case MemberType.Cody:
                    return CodyService.GetBulletCount();
            }

            return 0;
        }

        public static int GetPartnerBulletCount()
        {
            switch (PartnerMemberType)
            {
                case MemberType.Anling:
                    return AnlingService.GetBulletCount();
                case MemberType.Cody:
                    return CodyService.GetBulletCount();
            }

            return 0;
        }

        public static Func<float> GetSearchRadiusMulti_AmbushImpl;

        /// <summary>
        /// When no implementation is assigned, the multiplier defaults to 1. An unset hook
        /// therefore leaves the search radius unchanged rather than zeroing it.
        /// </summary>
        public static float GetSearchRadiusMulti_Ambush()
        {
            if (GetSearchRadiusMulti_AmbushImpl == null)
            {
                return 1;
            }

            return GetSearchRadiusMulti_AmbushImpl();
        }

        public static Func<float> GetSearchRadiusMulti_SneakImpl;

        /// <summary>
        /// Same neutral default of 1 as the ambush multiplier.
        /// </summary>
        public static float GetSearchRadiusMulti_Sneak()
        {
            if (GetSearchRadiusMulti_SneakImpl == null)
            {
                return 1;
            }

            return GetSearchRadiusMulti_SneakImpl();
        }

        /// <summary>
        /// Identifies the target by comparing Transform references, first against the main player
        /// and then against the partner, and returns that player's IsSneaking. Any other transform,
        /// or a missing player, counts as not sneaking.
        /// </summary>
        public static bool GetTargetIsSneaking(Transform target)
        {
            var mainPlayer = GetMainPlayer();
            if (mainPlayer != null && mainPlayer.GetTransform() == target)
            {
                return mainPlayer.IsSneaking;
            }

            var partner = GetPartnerPlayer();
            if (partner != null && partner.GetTransform() == target)
            {
                return partner.IsSneaking;
            }

            return false;
        }

        public static Func<bool> GetMainPlayerInSneakHideAreaImpl;

        /// <summary>
        /// The &amp;&amp; short-circuit makes an unassigned hook read as false instead of throwing.
        /// </summary>
        public static bool GetMainPlayerInSneakHideArea()
        {
            return (GetMainPlayerInSneakHideAreaImpl != null && GetMainPlayerInSneakHideAreaImpl());
        }

        /// <summary>
        /// True only when all of these hold: a main player exists, its member type is Anling, a
        /// partner exists, the partner reports NeedHelp and the main player reports CanHelpPartner.
        /// Every other combination returns false, including a missing main player.
        /// </summary>
        public static bool CallCodyNeedHelp()
        {
            var mainPlayer = GetMainPlayer();
            var partner = GetPartnerPlayer();

            if (mainPlayer == null)
            {
                return false;
            }

            var mainPlayerMemberType = mainPlayer.GetMemberType();

            if (partner != null && mainPlayerMemberType == MemberType.Anling)
            {
                var currentCharacterForUI = mainPlayer;
                if (partner.NeedHelp && currentCharacterForUI.CanHelpPartner)
                {
                    return true;
                }
            }

            return false;
        }

        public static bool MainCharacterIsWeak()
        {
            var mainPlayer = GetMainPlayer();

            return mainPlayer != null && mainPlayer.IsWeak;
        }

        /// <summary>
        /// Uses the same threshold of 20 as MainPlayerIsLowAttribute. Hp 19 gives true and Hp 20
        /// gives false.
        /// </summary>
        public static bool MainPlayerIsLowHp()
        {
            const int threshold = 20;
            var mainPlayerIsLow = MainPlayerHp < threshold;

            return mainPlayerIsLow;
        }


        /// <summary>
        /// Partner HP is read only when a partner exists. With no partner, the result depends on
        /// the main player alone. For example, main Hp 50 with partner Hp 10 gives true.
        /// </summary>
        public static bool AnyCharacterIsLowHp()
        {
            const int threshold = 20;
            var partnerIsLow = false;

            if (PartnerExist)
            {
                
                partnerIsLow = GetPartnerAttributeValue("Hp") < threshold;
            }

            var mainPlayerIsLow = MainPlayerHp < threshold;

            return mainPlayerIsLow || partnerIsLow;
        }

        public static Func<bool> CheckInTakeCareStateImpl;

        /// <summary>
        /// Invoked without a null check, so CheckInTakeCareStateImpl must be assigned first.
        /// </summary>
        public static bool CheckInTakeCareState()
        {
          return CheckInTakeCareStateImpl();
        }

        public static Func<MemberType, bool> CheckCharacterInTeamImpl;

        /// <summary>
        /// Invoked without a null check. The team rule itself lives in the assigned delegate.
        /// </summary>
        public static bool CheckCharacterInTeam(MemberType memberType)
        {
            return CheckCharacterInTeamImpl(memberType);
        }

        /// <summary>
        /// Lowers HP by passing the negated amount with the Default change type. For example,
        /// damage 15 adds -15 to "Hp".
        /// </summary>
        public static void ReducePlayerHpDirect(IPlayer player, int damage)
        {
            player.AddAttributeValue("Hp", -damage, Undying.AttributeChangeType.Default);
        }

        /// <summary>
        /// Builds an Addressables key for the sprite Dialog_&lt;lookUpId&gt; inside the Head sprite
        /// atlas. WaitForCompletion blocks, so the handle is already finished when it is returned.
        /// If the load throws, the exception is logged and a default handle is returned, so callers
        /// should check validity before reading the result. The handle is not released here.
        /// </summary>
        public static AsyncOperationHandle<Sprite> LoadRoleSprite(string lookUpId)
        {
            string path = "Head.spriteatlas[Dialog_" + lookUpId + "]";

            try
            {
                var spriteHandle = Addressables.LoadAssetAsync<Sprite>(path);
                spriteHandle.WaitForCompletion();
                return spriteHandle;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            return default(AsyncOperationHandle<Sprite>);
        }

        /// <summary>
        /// Uses the enum name as the translation key. For example, MemberType.Cody looks up "Cody".
        /// </summary>
        public static string GetCharacterName(MemberType memberType)
        {
            return LanguageService.GetTranslation(memberType.ToString());
        }

        /// <summary>
        /// 分享HP回復  
        /// </summary>
        /// <param name="player"></param>
        /// <param name="hpRecover"></param>
        public static void ShareHpRecoverToPlayer(IPlayer player, float hpRecover, float shareRate)
        {
            // Null players and dying players are skipped. The recovery is hpRecover scaled by
            // shareRate, for example 40 * 0.25 = 10. HandleAttributeChange then receives the
            // integer Hp actually observed before and after the call, not the requested amount.
            if (player is not { IsDying: false }) return;
            
            int oldHp = player.Hp;
            player.RecoverHp(hpRecover * shareRate);
            int newHp = player.Hp;
            HandleAttributeChange(player.GetMemberType(), "Hp", oldHp, newHp, AttributeChangeType.Default);
        }

        /// <summary>
        /// Runs two independent passes over one change. First, an Hp decrease sets
        /// LastReduceHpReason on the world's Anling or Cody character. Attack gives Attack, and
        /// Default gives Hungry or Thirst when detail is "Food" or "Water". Any other detail leaves
        /// the previous reason in place. Second, the change type decides which dialogue event, if
        /// any, is raised.
        /// </summary>
        public static void HandleAttributeChange(MemberType memberType, string attributeId, float oldValue,
            float newValue, AttributeChangeType _attributeChangeType = AttributeChangeType.Default, string detail = null)
        {
            var changeValue = newValue - oldValue;

            PlayerCharacter character = null;
            switch (memberType)
            {
                case MemberType.Anling:
                    character = GameWorldBase.Instance.anling;
                    break;
                case MemberType.Cody:
                    character = GameWorldBase.Instance.cody;
                    break;
            }

            if (attributeId == "Hp" && newValue < oldValue)
            {
                switch (_attributeChangeType)
                {
                    case AttributeChangeType.Default:
                        switch (detail)
                        {
                            case "Food":
                                character.LastReduceHpReason = ReduceHpReasonType.Hungry;
                                break;
                            case "Water":
                                character.LastReduceHpReason = ReduceHpReasonType.Thirst;
                                break;
                        }
                        break;
                    case AttributeChangeType.Attack:
                        character.LastReduceHpReason = ReduceHpReasonType.Attack;
                        break;
                }
            }
            

            // 根據不同的改變類型調用不同的處理邏輯
            switch (_attributeChangeType)
            {
                // Item changes are used only when they raise the value and GameEventTalkService
                // accepts the change as Up. Even then, an event is raised only for Cody, with 2f
                // passed as the last CallEvent argument.
                case AttributeChangeType.Item:
                    if (changeValue <= 0)
                    {
                        break;
                    }

                    if (GameEventTalkService.CheckAttributeChange(oldValue, newValue, GameEventTalkService.CheckAttribute.Up))
                    {
                       
                        if (memberType == MemberType.Cody)
                        {
                            var eventId = "CodyAttribute_UseItem";
                            GameEventProcessor.Instance.CallEvent(eventId, new GameEventProcessor.EventParaPack()
                            {
                                status = -1,
                                e_AttributeType = GameEventTalkService.GetAtt(attributeId),
                                e_MemberType = memberType == MemberType.Cody ? GameEventEnum.MemberType.Cody : GameEventEnum.MemberType.Anling
                            }, 2f);
                        }
                    }
                    break;
                // Attack changes raise a per-member event id whenever the change is accepted as
                // Down, for any attributeId and not only Hp. Here 0f is passed where the item path
                // uses 2f.
                case AttributeChangeType.Attack:
                    if (GameEventTalkService.CheckAttributeChange(oldValue, newValue, GameEventTalkService.CheckAttribute.Down))
                    {
                        var eventId = memberType == MemberType.Cody ? "CodyAttribute_ReceiveDamage_Attack" : "AnlingAttribute_ReceiveDamage_Attack";
                        GameEventProcessor.Instance.CallEvent(eventId, new GameEventProcessor.EventParaPack()
                        {
                            status = -1,
                            e_AttributeType = GameEventTalkService.GetAtt(attributeId),
                            e_MemberType = memberType == MemberType.Cody ? GameEventEnum.MemberType.Cody : GameEventEnum.MemberType.Anling
                        }, 0f);
                    }

                    break;
            }
        }

        /// <summary>
        /// A pure type test. It returns true for LegacyZombieAndNPCCharacter instances, including
        /// subclasses, and false for null and every other target.
        /// </summary>
        public static bool CheckIsNonePlayerCharacter(IAttackTarget attackTarget)
        {
            if (attackTarget is LegacyZombieAndNPCCharacter)
            {
                return true;
            }

            return false;
        }
    }
}
