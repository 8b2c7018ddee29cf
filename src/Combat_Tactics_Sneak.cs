/*
 * Supplies progress text and completion checks for this skill's unlock conditions, looked up on
 * the sibling SkillHandler by counter id. The "LocationUnlocked" condition is measured live from
 * the number of available locations rather than from a stored counter. Each "LocationUnlocked"
 * event makes the handler refresh its conditions and announce a condition change for its skill id.
 * _skillHandler is set only in Start, so GetDescription and CheckConditionMeet need Start to have
 * run first.
 */
using System.Linq;
using UnityEngine;
using Undying;
using Undying.GameCharacter;

public class Combat_Tactics_Sneak : MonoBehaviour, ISkillConditionHandler
{
    private SkillHandler _skillHandler;

    public string GetDescription(string counterId)
    {
        SkillUnlockCondition condition = _skillHandler.UnlockConditions.FirstOrDefault(x => x.CounterId == counterId);
        if (condition == null)
        {
            return string.Empty;
        }
        int required = condition.UnlockCount;
        int current;
        if (counterId == "LocationUnlocked")
        {
            current = Undying.Service.GameLocationService.GetAllAvailableLocations().Length;
        }
        else
        {
            current = CodyService.GetSingletonSkillCounter(_skillHandler.SkillId, counterId);
        }
        string term = condition.DescriptionTerm;
        if (string.IsNullOrEmpty(term))
        {
            return string.Format("没有条件描述 ({0}/{1})", current, required);
        }
        // Example: with required 5 and 3 available locations, " (3/5)" is appended after the
        // translated term, which receives the required count as {0}.
        return (string.Format(LanguageService.GetTranslation(term), required) ?? "") + string.Format(" ({0}/{1})", current, required);
    }

    public bool CheckConditionMeet(string counterId)
    {
        SkillUnlockCondition condition = _skillHandler.UnlockConditions.FirstOrDefault(x => x.CounterId == counterId);
        if (counterId == "LocationUnlocked")
        {
            if (condition == null)
            {
                return false;
            }
            return Undying.Service.GameLocationService.GetAllAvailableLocations().Length >= condition.UnlockCount;
        }
        // Other counters, including ids with no matching condition (passed on as null), are judged
        // by the SkillHandler's general check.
        return _skillHandler.CheckConditionMeetGeneral(condition);
    }

    private void Start()
    {
        _skillHandler = GetComponent<SkillHandler>();
        Undying.Service.EventService.Register("LocationUnlocked", OnLocationUnlocked);
    }

    private void OnDestroy()
    {
        Undying.Service.EventService.UnRegister("LocationUnlocked", OnLocationUnlocked);
    }

    private void OnLocationUnlocked(object[] args)
    {
        _skillHandler.RefreshConditions();
        Undying.Service.EventService.TriggerSkillConditionChangedEvent(_skillHandler.SkillId);
    }
}
