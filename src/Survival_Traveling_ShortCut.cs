/*
 * Describes and checks this skill's unlock conditions by looking up each condition by counter id
 * on the SkillHandler of the same object. The LocationUnlocked counter is measured by the number
 * of available locations. Every other counter is read from the stored per-skill counter or checked
 * by the handler's general check. Each location unlock event makes the handler refresh its
 * conditions and raises a skill-condition-changed event, so that listeners can re-read progress.
 */
using System.Linq;
using Undying;
using Undying.GameCharacter;
using Undying.Service;
using UnityEngine;

public class Survival_Traveling_ShortCut : MonoBehaviour, ISkillConditionHandler
{
    /// <summary>
    /// Assigned in Start, so both interface methods depend on Start having already run.
    /// </summary>
    SkillHandler _skillHandler;

    /// <summary>
    /// Returns an empty string when no condition has this counter id; otherwise it returns the
    /// condition text followed by the current and target counts.
    /// </summary>
    public string GetDescription(string counterId)
    {
        SkillUnlockCondition condition =
            _skillHandler.UnlockConditions.FirstOrDefault(x => x.CounterId == counterId);
        if (condition == null)
        {
            return string.Empty;
        }

        int targetCount = 0;
        int currentCount = 0;

        targetCount = condition.UnlockCount;
        // The live location count stands in for a stored counter, so progress reflects locations
        // already available.
        if (counterId == "LocationUnlocked")
        {
            currentCount = GameLocationService.GetAllAvailableLocations().Length;
        }
        else
        {
            currentCount =
                CodyService.GetSingletonSkillCounter(_skillHandler.SkillId, counterId);
        }

        string descriptionTerm = condition.DescriptionTerm;
        if (string.IsNullOrEmpty(descriptionTerm))
        {
            // Without a description term, it falls back to a fixed text followed by the progress
            // counts.
            return $"没有条件描述 ({currentCount}/{targetCount})";
        }

        // The target count fills placeholder {0} in the term. For example, a target of 5 with 3
        // locations yields the translated text followed by " (3/5)".
        return string.Format(LanguageService.GetTranslation(descriptionTerm), targetCount)
               + $" ({currentCount}/{targetCount})";
    }

    /// <summary>
    /// LocationUnlocked is met when the available location count reaches UnlockCount, and is false
    /// when there is no condition. Any other counter goes to the handler's general check, which may
    /// receive null.
    /// </summary>
    public bool CheckConditionMeet(string counterId)
    {
        SkillUnlockCondition condition =
            _skillHandler.UnlockConditions.FirstOrDefault(x => x.CounterId == counterId);
        if (counterId == "LocationUnlocked")
        {
            if (condition == null)
            {
                return false;
            }

            return GameLocationService.GetAllAvailableLocations().Length >= condition.UnlockCount;
        }

        return _skillHandler.CheckConditionMeetGeneral(condition);
    }

    private void Start()
    {
        _skillHandler = GetComponent<SkillHandler>();
        EventService.Register("LocationUnlocked", OnLocationUnlocked);
    }

    private void OnDestroy()
    {
        EventService.UnRegister("LocationUnlocked", OnLocationUnlocked);
    }

    /// <summary>
    /// Refreshing before raising the event means listeners see the updated condition state.
    /// </summary>
    private void OnLocationUnlocked(object[] args)
    {
        _skillHandler.RefreshConditions();
        EventService.TriggerSkillConditionChangedEvent(_skillHandler.SkillId);
    }
}
