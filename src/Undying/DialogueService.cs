/*
 * Central entry point for dialogue: it starts Yarn conversations and bubble talks, shows speech
 * bubbles over party members, sets Yarn variables and produces zombie-language text. Most of this
 * is done by forwarding to public static delegate slots that another system assigns. Warning
 * bubbles all funnel into CheckAndStartYarnBubbleTalk with a trigger type and a sub-name, taken
 * either from a constant or from GetCommonTerms, which appends "_" and the member's enum name.
 * Many wrappers here invoke their slot without a null check, so those slots must be assigned
 * before first use or the call throws NullReferenceException. StartBuild hands out a single shared
 * DialogueBubbleBuilder and resets it on each call.
 */
using System;
using Undying.Dialogue;
using Undying.GameCharacter;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public static class DialogueService
    {
        /// <summary>
        /// One builder is reused by every StartBuild call, so a chain must reach Build before
        /// anyone starts another. Interleaved chains overwrite each other's settings.
        /// </summary>
        private static readonly DialogueBubbleBuilder Builder = new DialogueBubbleBuilder();
        
        public static DialogueBubbleBuilder StartBuild()
        {
            Builder.Reset();
            return Builder;
        }

        /// <summary>
        /// Separator placed between a term and a member name by GetCommonTerms.
        /// </summary>
        private const string lowerCase = "_";
        
        public static Action<string,string> SetYarnVariableStringImpl;
        public static void SetYarnVariableString(string variableName, string value)
        {
            // Invoked directly, so calling this before SetYarnVariableStringImpl is assigned
            // throws; the bool setter below behaves the same way.
            SetYarnVariableStringImpl(variableName, value);
        }
        
        public static Action<string,bool> SetYarnVariableBoolImpl;
        public static void SetYarnVariableBool(string variableName, bool value)
        {
            SetYarnVariableBoolImpl(variableName, value);
        }

        public static Func<float> GetDefaultBubbleLifeTimeImpl;
        /// <summary>
        /// Not cached: the hook is called on every read. ShowMemberDialogueBubble reads it whenever
        /// it is given a negative lifetime.
        /// </summary>
        public static float GetDefaultBubbleLifeTime => GetDefaultBubbleLifeTimeImpl();
        
        public static void StartYarnDialogBubble(YarnProgram yarnProgram,string startNode, Ludiq.AotDictionary characterTable = null)
        {
            // Bypasses the delegate slots and calls the BubbleDialogueUIBehaviour singleton
            // directly, so that instance must exist. characterTable is forwarded as given,
            // including null.
            BubbleDialogueUIBehaviour.Instance.StartDialogue(yarnProgram,startNode,characterTable);
        }

        public static Action<BubbleTalkTriggerType, string, string[]> CheckAndStartYarnBubbleImpl;
        public static void CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType _bubbleTalkTrigger, string _subName = null, params string[] _args)
        {
            // Null-safe: with no hook assigned, each Show...Bubble helper below that routes
            // through here does nothing.
            CheckAndStartYarnBubbleImpl?.Invoke(_bubbleTalkTrigger, _subName, _args);
        }
        
        public static void StartYarnBubbleTalk_AnlingComeHome()
        {
            // Raises a named event through EventService instead of taking the Yarn bubble path.
            // The three strings are passed to EventService unchanged.
            EventService.Trigger("CodySmallSofa", 
                "CodySmallSofa", "AnlingBack");
        }
        
        public static Action<MemberType, string, DialogueTranslateType, float, Vector3, Action> ShowMemberDialogueBubbleImpl;
        public static void ShowMemberDialogueBubble(MemberType memberType, string term)
        {
            // -1 is the "use the default lifetime" sentinel; the overload below does the
            // substitution.
            ShowMemberDialogueBubble(memberType, term, DialogueTranslateType.Term, -1.0f, Vector3.zero, null);
        }

        public static void ShowMemberDialogueBubble(MemberType memberType, string term,
            DialogueTranslateType translateType, float lifeTime, Vector3 offset, Action callback)
        {
            float bubbleLifeTime = lifeTime;
            // Any negative value, not just -1, is replaced by the default, while 0 is kept. For
            // example, lifeTime -1 becomes GetDefaultBubbleLifeTime, and lifeTime 0 is passed to
            // the hook as 0.
            if (bubbleLifeTime < 0.0f)
            {
                bubbleLifeTime = GetDefaultBubbleLifeTime;
            }
            ShowMemberDialogueBubbleImpl(memberType, term, translateType, bubbleLifeTime, offset, callback);
        }
        
        public static Func<int> GetZLanguageCountImpl;
        public static int GetZombieLanguageCount()
        {
            return GetZLanguageCountImpl();
        }
        
        public static Func<string,string> GetZombieLanguageImpl;
        public static string GetZombieLanguage(string content)
        {
            return GetZombieLanguageImpl(content);
        }

        public static Func<string> GetZombieLanguageSingleImpl;
        public static string GetZombieLanguageSingle()
        {
            return GetZombieLanguageSingleImpl();
        }
        
        public static Action UpdateDialogYarnTimeStampImpl;
        public static void UpdateDialogYarnTimeStamp()
        {
            UpdateDialogYarnTimeStampImpl?.Invoke();
        }

        //替换文本
        public static Func<string[]> GetReplaceTextImpl;
        public static Func<string[],string> GetAssembleTextImpl;
        public static string GetInputText(string oldContent)
        {
            // GetReplaceTextImpl is called even when the text has no placeholders, so it must be
            // assigned. If it returns null, every branch below is skipped and the text comes back
            // unchanged.
            string[] items = GetReplaceTextImpl();
            // Placeholders are replaced in a fixed order: "@0", then "@1", then any remaining bare
            // "@" with the first item. With items {"Key","Door"}, "Use @0 on @1" becomes "Use Key
            // on Door" and "Take @" becomes "Take Key".
            if (oldContent.Contains("@0"))
            {
                if (items != null && items.Length >= 1)
                {
                    string tag = items[0];
                    oldContent = oldContent.Replace("@0", tag);
                }
            }

            if (oldContent.Contains("@1"))
            {
                if (items != null && items.Length >= 2)
                {
                    string tag = items[1];
                    oldContent = oldContent.Replace("@1", tag);
                }
            }

            // Runs after the numbered placeholders, so it only sees the "@" characters still left.
            // With items {"Key"}, "@1" is skipped above and then becomes "Key1" here.
            if (oldContent.Contains("@"))
            {
                if (items != null && items.Length >= 1)
                {
                    string tag = items[0];
                    oldContent = oldContent.Replace("@", tag);
                }
            }

            return oldContent;
        }
        
        public static void CallMainPlayerLowAttBubbleTalk()
        {
            // Fires the low-attribute trigger with no sub-name or arguments; whether a bubble
            // appears is up to the hook.
            DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.CheckMainPlayerLowAttribute);
        }
        
        //一些特殊的对话
        public static Action StopDialogYarnConversationImpl;
        public static void StopDialogYarnConversation()
        {
            StopDialogYarnConversationImpl?.Invoke();
        }
        
        public static Action StartDialogYarnConversationImpl;
        public static void StartDialogYarnConversation()
        {
            StartDialogYarnConversationImpl?.Invoke();
        }

        public static void ShowCommonWarningBubble(string subName)
        {
            // subName is forwarded as given, with no member suffix, unlike the helpers below that
            // go through GetCommonTerms.
            CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.CommonWarning, subName);
        }

        public const string BagFull = "BagFull";
        
        public static void ShowBagFullBubble(MemberType memberType)
        {
            // The sub-name becomes "BagFull_" followed by the MemberType's enum name, so the hook
            // sees a different sub-name for each member.
            CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.CommonWarning, GetCommonTerms(BagFull, memberType));
        }
        
        public const string OutOfAmmo = "OutOfAmmo";
        
        public static void ShowOutOfAmmoBubble(MemberType memberType)
        {
            CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.CommonWarning, GetCommonTerms(OutOfAmmo, memberType));
        }
        
        public const string OutOfGas = "OutOfGas";
        
        public static void ShowOutOfGasolineBubble()
        {
            // No member suffix: the gasoline warning uses the same sub-name no matter who triggers
            // it.
            CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.CommonWarning, OutOfGas);
        }
        
        public const string WeaponBreak = "WeaponBreak";

        public static void ShowWeaponBreakBubble(MemberType memberType)
        {
            CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.CommonWarning, GetCommonTerms(WeaponBreak, memberType));
        }

        public const string CodyNoAbility = "CodyNoAbility";

        public static void ShowCodyNoAbilityBubble()
        {
            CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.CommonWarning, CodyNoAbility);
        }

        public const string CodyCantHelp_Sick = "CodyCantHelp_Sick";
        public const string CodyCantHelp_LeaveHome = "CodyCantHelp_LeaveHome";
        public const string CodyCantHelp_StayHome = "CodyCantHelp_StayHome";

        public static void ShowCodyCantHelpBubble()
        {
            // Starting from the sickness sub-name means it is also used when none of the three
            // Cody flags is set. The checks run in the order sick, left home, stay home, and the
            // first true one wins; for example, if both HasLeave and StayHome are true,
            // CodyCantHelp_LeaveHome is used.
            string subName = CodyCantHelp_Sick;
            if (CodyService.IsSickness)
            {
                subName = CodyCantHelp_Sick;
            }
            else if (CodyService.HasLeave)
            {
                subName = CodyCantHelp_LeaveHome;
            }
            else if (CodyService.StayHome)
            {
                subName = CodyCantHelp_StayHome;
            }
            
            CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.CommonWarning, subName);
        }
        
        public const string LeftBehind = "LeftBehind";//外出【团队出发时，自己来晚了没跟上的提示文本。

        public static void ShowLeftMemberBehindBubble(MemberType memberType)
        {
            CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.CommonWarning, GetCommonTerms(LeftBehind, memberType));
        }
        
        public const string CodyRefuse_Busy = "CodyRefuse_Busy";
        public const string CodyRefuse_Afraid = "CodyRefuse_Afraid";
        
        //-小动作原因无法探索-
        //-太远
        public const string CodyFarAway = "CodyFarAway";
        
        public static void ShowCodyCantExploreHoleBubble()
        {
            // The CantExploreHole helpers share one trigger type and differ only in the constant
            // passed as the sub-name.
            CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.CantExploreHole, CodyFarAway);
        }
        
        /// <summary>
        /// The value differs from the constant's name, and it is the value, "Afraid", that reaches
        /// the hook; CodyDying below works the same way.
        /// </summary>
        public const string CodyScare = "Afraid";
        
        //-害怕
        public static void ShowCodyScareCantExploreHoleBubble()
        {
            CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.CantExploreHole, CodyScare);
        }
        
        //-生命垂危
        public const string CodyDying = "NotGoodTime";
        public static void ShowCodyDyingCantExploreHoleBubble()
        {
            CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.CantExploreHole, CodyDying);
        }
        
        //-电量不足
        public const string NoBattery = "NoBattery";
        public static void ShowNoBatteryCantExploreHoleBubble()
        {
            CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.CantExploreHole, NoBattery);
        }
        
        //-有危险敌对区域
        public const string FightCantDiscover = "FightCantDiscover";
        public static void ShowDangerCantExploreHoleBubble()
        {
            CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.CantExploreHole, FightCantDiscover);
        }

        public const string CodeLockOpen = "CodeLockOpen";//开锁成功提示：安灵正在开锁……
        
        public const string TreeHouse_NoEntry = "TreeHouse_NoEntry";//进入树屋失败：放在柜子下的绳子弄丢了，爬不上去理【黑二故事里也有？
        
        public const string Tips_NoFish = "Tips_NoFish";//钓鱼失败：没有鱼饵，没办法宰鱼
        
        public const string BrokenCar_NoGasoline = "BrokenCar_NoGasoline";//车损坏，没有汽油
        
        public const string Success = "Success";//成功
        
        
        public const string Fail = "Fail";//失败
        
        
        //一些特殊的气泡
        //低压区，清完了，空置打印：洞穴里面没什么东西啊，打不到呀～
        public const string CaveIsEmpty = "CaveIsEmpty";
        
        //低压区出去后：A出口清空了，s出口还有很多摔柜
        public const string LowPressureFullOut = "LowPressureFullOut";
        
        //低压区出去后：s出口清空了，A出口还有很多摔柜
        public const string LowPressureNoneOut = "LowPressureNoneOut";
        
        //高压区：A出口haibran有不少敌人 s出口还有很多摔柜累死兄在震动 
        public const string HighPressureOut = "HighPressureOut";
        
        public static void ShowNeedItemBubble(MemberType talkerMember,params string[] inputs)
        {
            MemberType mainPlayer = CharacterService.MainPlayerMemberType;
            // More than one input selects the plural "NeedItem_" sub-names; zero or one selects
            // "NeedOneItem_". Omitted params give an empty array, which takes the single-item
            // branch, but an explicit null array makes Length throw.
            if (inputs.Length > 1)
            {
                // The talker is compared with the main player at call time, so the same member
                // gets the _MainPlayer or _PartnerPlayer sub-name depending on which member is
                // currently the main player.
                if (mainPlayer == talkerMember)
                {
                    CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.CommonWarning,"NeedItem_MainPlayer",inputs);
                }
                else
                {
                    CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.CommonWarning,"NeedItem_PartnerPlayer",inputs);
                }
            }
            else
            {
                if (mainPlayer == talkerMember)
                {
                    CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.CommonWarning,"NeedOneItem_MainPlayer",inputs);
                }
                else
                {
                    CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.CommonWarning,"NeedOneItem_PartnerPlayer",inputs);
                }
            }
            
        }
        
        public static void ShowNeedCrowbarBubble(MemberType talkerMember)
        {
            MemberType mainPlayer = CharacterService.MainPlayerMemberType;
            if (mainPlayer == talkerMember)
            {
                // Passing null explicitly as the params argument means the hook receives a null
                // array, not an empty one.
                CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.CommonWarning,"NeedCrowbar_MainPlayer", null);
            }
            else
            {
                CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.CommonWarning,"NeedCrowbar_PartnerPlayer", null);
            }
        }
        
        public static void ShowNeedEmptyBottleBubble(MemberType talkerMember)
        {
            MemberType mainPlayer = CharacterService.MainPlayerMemberType;
            if (mainPlayer == talkerMember)
            {
                // Reuses the generic single-item sub-names and supplies no item names.
                CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.CommonWarning,"NeedOneItem_MainPlayer", null);
            }
            else
            {
                CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.CommonWarning,"NeedOneItem_PartnerPlayer", null);
            }
        }
        
        public static string GetCommonTerms(string common,MemberType memberType)
        {
            // Example: GetCommonTerms("OutOfAmmo", m) yields "OutOfAmmo_" followed by
            // m.ToString(), which is the enum member's name.
            return common + lowerCase + memberType.ToString();
        }

        public static Func<GameObject, string, Vector3, float, DialogBubble> ShowDialogueBubbleImpl;
        public static DialogBubble ShowDialogueBubble(GameObject talker, string term, Vector3 offset, float lifeTime = 0)
        {
            // Returns null when no hook is assigned. lifeTime defaults to 0 and is passed through
            // without the negative-value substitution used by ShowMemberDialogueBubble.
            return ShowDialogueBubbleImpl?.Invoke(talker, term, offset, lifeTime);
        }

        public static Action<YarnProgram, string> StartConversationImpl;
        public static void StartConversation(YarnProgram yarnProgram, string startNode)
        {
            StartConversationImpl(yarnProgram, startNode);
        }
    }
}
