/*
 * Extends IPlayer with the partner's order interface: a long family of BeCallTo methods, most
 * taking the task's target as a GameObject, that answer with a bool, a CraftResult or a
 * (CraftResult, string) pair, together with AI state and the current and assist commands. Several
 * IPlayer and ICharacter members are declared again here, which hides the inherited ones for
 * callers holding an IPartnerCody reference.
 */
using UnityEngine;
using Undying.GameCharacter.Buff;
using Undying.Interaction;
using Undying.Inventory;
using Undying.Item;

namespace Undying.GameCharacter
{
    /// <summary>
    /// Cody as the partner: follows, works and is given orders.
    /// </summary>
    public interface IPartnerCody : Undying.GameCharacter.Player.IPlayer
    {
        IAssistableCommand AssistTargetCommand { get; }
        ICharacterCommand CurrentCommand { get; }
        /// <summary>
        /// This redeclaration hides ICharacter.Position; one public property on the implementing
        /// class satisfies both.
        /// </summary>
        Vector3 Position { get; }
        void SetAIState(AIStateType targetType);
        bool BeCallToUpgradeCraftPlatform(GameObject craftPlatformObj, bool mainUpgrade = true);
        CraftResult BeCallToUpgrade(object upgradable);
        bool IsAssistMoving { get; }
        bool BeCallToDoCommand(ICharacterCommand command);
        void ClearAssistRequest();
        bool BeCallToStudy(GameObject studyTargetGo);
        bool BeRequestAssist(IAssistableCommand command);
        AIStateType CurrentAIState { get; }
        bool AllowAttack { get; }
        bool BeCallToMining(GameObject ore, ItemReference toolItemRef);
        bool BeCallToCatBowlInteract(GameObject catBowlObj);
        bool BeCallToSit(GameObject smallSofa);
        bool BeCallToRemoveFix(GameObject target);
        float GetActionSpeedRate();
        bool BeCallToGather(IGatherableObject gatherObject);
        bool BeCallToPrepareBoat(GameObject boatObj);
        bool BeCallToRemovePart(GameObject target);
        void AddExp(BasicAbilityType basicAbilityType, int exp);
        bool BeCallToFix(GameObject fixableObject);
        bool BeCallToHelpFix(GameObject fixableObject);
        float RemainReloadTimeNormalized { get; }
        bool IsNeedReassure { get; }
        bool InDanger { get; }
        bool IsStun { get; }
        GameObject Entity { get; }
        /// <summary>
        /// Default arguments come from the type the caller holds: through IPartnerCody an omitted
        /// change type passes None, through IPlayer the same call on the same object passes
        /// Default. So AddAttributeValue(id, 5f) records a different change type depending only on
        /// the variable's declared type.
        /// </summary>
        void AddAttributeValue(string attributeId, float deltaValue, AttributeChangeType attributeChangeType = AttributeChangeType.None, string detail = null);
        bool BeCallToOpenStorageSpot(GameObject storageSpot);
        void BeCallToRescue();
        bool BeCallToStandUp();
        bool IsWeak { get; }
        float GetAttributeValue(string attributeId);
        bool CheckInHidePoint();
        bool BeCallToTouchCat(GameObject catObj);
        /// <summary>
        /// Cook and CleanWater share one shape and answer with a CraftResult instead of a bool.
        /// </summary>
        CraftResult BeCallToCook(GameObject cookPlatformObj, bool costPower);
        CraftResult BeCallToCleanWater(GameObject cookPlatformObj, bool costPower);
        bool BeCallToReclaim(GameObject plantPlatformObj);
        bool BeCallToOpenLock(GameObject lockObj);
        bool BeCallToHarvest(GameObject plantPlatformObj);
        bool BeCallToPlaceTrap(GameObject nestObj);
        bool BeCallToOut();
        bool BeCallToWatering(GameObject plantPlatformObj);
        bool BeCallToWateringNest(GameObject nest);
        bool BeCallToDowngrade(GameObject upgradableObj, ItemMaterial[] materials);
        bool BeCallToHide(GameObject hidePointObj);
        GameObject GetWorkTargetGameObject();
        bool BeCallToPick(GameObject itemObj);
        bool BeCallToFishing(GameObject fishingSpotObj);
        object GetGoalTarget(string goal);
        /// <summary>
        /// Argument order differs from BeCallToCraft below: here costPower comes before craftCount,
        /// there craftCount comes first and costPower last.
        /// </summary>
        bool BeCallToHelpCraft(GameObject craftPlatformObj, string recipeId, bool costPower, int craftCount);
        (CraftResult, string) BeCallToCraft(GameObject craftPlatformObj, string recipeId, int craftCount, bool ignoreAbility, bool costPower);
        bool BeCallToPlant(GameObject plantPlatformObj, string plantId);
        (CraftResult, string) BeCallToDisassemble(GameObject disassemblePlatformObj, ItemReference itemRef);
        (CraftResult, string) BeCallToMendItem(GameObject disassemblePlatformObj, ItemReference itemRef);
        (CraftResult, string) BeCallToEnhanceItem(GameObject disassemblePlatformObj, ItemReference itemRef, string optionKey);
    }
}
