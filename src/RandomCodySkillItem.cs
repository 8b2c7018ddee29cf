/*
 * Skill icon item that fills a shared information panel with the skill's category, name and
 * description when the item is selected. The category comes from keywords in the skill handler's
 * object name. OnSelect also moves the panel to this item's description anchor, rebuilds its
 * layout and records this item in RandomCodySkillPage._currentSelectIcon. OnDeselected clears the
 * texts and hides the panel.
 */
using Undying;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RandomCodySkillItem : MonoBehaviour, ISelectHandler
{
    public Transform _discriptionPos;
    public UnityEngine.UI.Image _icon;
    public UnityEngine.UI.Selectable _btn;
    public UnityEngine.Animator _animator;
    public SkillHandler _skillHandler;
    public Transform _skillInformation;
    public UnityEngine.UI.Text _skillType;
    public UnityEngine.UI.Text _skillName;
    public UnityEngine.UI.Text _skillDescription;
    void Start()
    {
        // The icon is set once in Start, so a later change to _skillHandler does not update it.
        _icon.sprite = _skillHandler.Icon;
    }

    public void OnSelect(BaseEventData baseEvent)
    {
        RectTransform rect = _skillInformation.GetComponent<RectTransform>();

        _skillType.text= "【"+GetSkillType(_skillHandler.name)+"】";
        _skillDescription.text = _skillHandler.GetDescription(1);
        _skillName.text=_skillHandler.SkillName;
        _skillInformation.position = _discriptionPos.position;
        // The layout is rebuilt at once so the panel's size fits the new texts before it is shown.
        LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
        _skillInformation.gameObject.SetActive(true);
        // The static field holds the last selected item's transform for all items.
        RandomCodySkillPage._currentSelectIcon = transform;
        
    }
    public void OnDeselected(BaseEventData baseEvent)
    {
        _skillType.text = string.Empty;
        _skillDescription.text = string.Empty;
        _skillName.text = string.Empty;
        _skillInformation.gameObject.SetActive(false);

    }
    /// <summary>
    /// Checks "Craft", then "Survival", then "Combat", and the first keyword found wins. A name
    /// with none of them gives an empty string, so the caller shows "【】".
    /// </summary>
    public string GetSkillType(string str)
    {
        string typeName = string.Empty;
        
        if (str.Contains("Craft"))
        {
            typeName = LanguageService.GetTranslation("UI_SkillTree_CraftName");;
        }
        else if (str.Contains("Survival"))
        {
            typeName=LanguageService.GetTranslation("UI_SkillTree_SurvivalName"); ;
        }
        else if (str.Contains("Combat"))
        {
            typeName= LanguageService.GetTranslation("UI_SkillTree_CombatName"); ;
        }
        return typeName;
    }

    /// <summary>
    /// Fills and shows the panel like OnSelect, but without the layout rebuild and without updating
    /// RandomCodySkillPage._currentSelectIcon.
    /// </summary>
    public void SelectEvent()
    {
        _skillType.text = "【" + GetSkillType(_skillHandler.name) + "】";
        _skillDescription.text = _skillHandler.GetDescription(1);
        _skillName.text = _skillHandler.SkillName;
        _skillInformation.position = _discriptionPos.position;
        _skillInformation.gameObject.SetActive(true);
    }
}
