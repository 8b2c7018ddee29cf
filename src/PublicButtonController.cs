/*
 * Holds a shared panel of action buttons, navigation hints and a can't-enhance text, reached
 * through the static Instance accessor. Callers attach one click handler per button with the
 * Add…Listener methods. They toggle visibility by PublicButtonType with ShowButton, HideButton and
 * CheckButtonActive, and reach the seven ButtonController fields through getters.
 * ClearPublicButtons hides everything, makes the seven controllers interactable again and restores
 * the upgrade label.
 */
using Undying;
using UnityEngine;
using DG.Tweening;

using UnityEngine.UI;

public class PublicButtonController : MonoBehaviour
{
    [SerializeField] private Button _upgrade;
    [SerializeField] private Button _track;
    [SerializeField] private Button _submit1;
    [SerializeField] private Button _submit2;
    [SerializeField] private Button _sort;
    [SerializeField] private Button _enhancedInfo;
    [SerializeField] private Button _anlingMainConfirm;
    [SerializeField] private Button _codyConfirm;
    [SerializeField] private Button _codyMainConfirm;
    [SerializeField] private Button _cancel;
    [SerializeField] private Button _learn;
    [SerializeField] private Button _skillPtLearn;
    /// <summary>
    /// Three alternative navigation hints; the Show…Navigation methods show exactly one, while
    /// HideButton and ClearPublicButtons can turn all three off.
    /// </summary>
    [SerializeField] private GameObject _naviFull;
    [SerializeField] private GameObject _naviUpDown;
    [SerializeField] private GameObject _naviLeftRight;
    /// <summary>
    /// A plain object rather than a Button, so it has no listener method and is toggled only by
    /// type.
    /// </summary>
    [SerializeField] private GameObject _cantEnhanceText;
    /// <summary>
    /// These controllers are separate serialized fields, not looked up from the buttons above; only
    /// seven buttons have one.
    /// </summary>
    [SerializeField] ButtonController upgradeController;
    [SerializeField] ButtonController trackController;
    [SerializeField] ButtonController anlingController;
    [SerializeField] ButtonController codyController;
    [SerializeField] ButtonController codyMainController;
    [SerializeField] ButtonController submit1Controller;
    [SerializeField] ButtonController skillPtLearnController;
    /// <summary>
    /// Static and written only in Awake; destroying the registered object does not clear it here.
    /// </summary>
    static PublicButtonController _instance;

    /// <summary>
    /// The first instance to wake registers itself; any later one leaves _instance pointing at the
    /// first.
    /// </summary>
    void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
        }
    }

    /// <summary>
    /// Returns null until some instance has run Awake, so a caller in another object's Awake may
    /// get null, depending on script execution order.
    /// </summary>
    public static PublicButtonController Instance()
    {
        return _instance;
    }

    /// <summary>
    /// Writes through to the upgrade ButtonController; ClearPublicButtons overwrites it with the
    /// translated default label.
    /// </summary>
    public void SetUpgradeText(string text)
    {
        upgradeController.text = text;
    }

    /// <summary>
    /// The getters return the serialized controllers as they are, with no null check.
    /// </summary>
    public ButtonController GetTrackButtonController()
    {
        return trackController;
    }

    public ButtonController GetAnlingButtonController()
    {
        return anlingController;
    }

    public ButtonController GetCodyButtonController()
    {
        return codyController;
    }

    public ButtonController GetCodyMainButtonController()
    {
        return codyMainController;
    }

    public ButtonController GetUpgradeButtonController()
    {
        return upgradeController;
    }

    public ButtonController GetSubmit1ButtonController()
    {
        return submit1Controller;
    }

    public ButtonController GetSkillPtLearnController()
    {
        return skillPtLearnController;
    }

    /// <summary>
    /// Every Add…Listener method follows this pattern. RemoveAllListeners drops only listeners
    /// added from code, not ones assigned in the Inspector, so repeated calls replace the runtime
    /// handler instead of stacking it. Passing active false wires the handler but keeps the button
    /// hidden.
    /// </summary>
    public void AddSkillPtLearnListener(UnityEngine.Events.UnityAction listener, bool active = true)
    {
        _skillPtLearn.onClick.RemoveAllListeners();
        _skillPtLearn.onClick.AddListener(listener);
        _skillPtLearn.gameObject.SetActive(active);
    }

    public void AddUpgradeListener(UnityEngine.Events.UnityAction listener, bool active = true)
    {
        _upgrade.onClick.RemoveAllListeners();
        _upgrade.onClick.AddListener(listener);
        _upgrade.gameObject.SetActive(active);
    }

    public void AddTrackListener(UnityEngine.Events.UnityAction listener, bool active = true)
    {
        _track.onClick.RemoveAllListeners();
        _track.onClick.AddListener(listener);
        _track.gameObject.SetActive(active);
    }

    public void AddSortListener(UnityEngine.Events.UnityAction listener, bool active = true)
    {
        _sort.onClick.RemoveAllListeners();
        _sort.onClick.AddListener(listener);
        _sort.gameObject.SetActive(active);
    }

    public void AddEnhancedInfoListener(UnityEngine.Events.UnityAction listener, bool active = true)
    {
        _enhancedInfo.onClick.RemoveAllListeners();
        _enhancedInfo.onClick.AddListener(listener);
        _enhancedInfo.gameObject.SetActive(active);
    }

    public void AddSubmit1Listener(UnityEngine.Events.UnityAction listener, bool active = true)
    {
        _submit1.onClick.RemoveAllListeners();
        _submit1.onClick.AddListener(listener);
        _submit1.gameObject.SetActive(active);
    }

    /// <summary>
    /// submit2 has no ButtonController field, unlike submit1, so only its handler and visibility
    /// are managed here.
    /// </summary>
    public void AddSubmit2Listener(UnityEngine.Events.UnityAction listener, bool active = true)
    {
        _submit2.onClick.RemoveAllListeners();
        _submit2.onClick.AddListener(listener);
        _submit2.gameObject.SetActive(active);
    }

    public void AddAnlingMainConfirmListener(UnityEngine.Events.UnityAction listener, bool active = true)
    {
        _anlingMainConfirm.onClick.RemoveAllListeners();
        _anlingMainConfirm.onClick.AddListener(listener);
        _anlingMainConfirm.gameObject.SetActive(active);
    }

    public void AddCodyConfirmListener(UnityEngine.Events.UnityAction listener, bool active = true)
    {
        _codyConfirm.onClick.RemoveAllListeners();
        _codyConfirm.onClick.AddListener(listener);
        _codyConfirm.gameObject.SetActive(active);
    }

    public void AddCodyMainConfirmListener(UnityEngine.Events.UnityAction listener, bool active = true)
    {
        _codyMainConfirm.onClick.RemoveAllListeners();
        _codyMainConfirm.onClick.AddListener(listener);
        _codyMainConfirm.gameObject.SetActive(active);
    }

    /// <summary>
    /// Cancel has no ButtonController either, so only its handler and visibility can be set through
    /// this class.
    /// </summary>
    public void AddCancelListener(UnityEngine.Events.UnityAction listener, bool active = true)
    {
        _cancel.onClick.RemoveAllListeners();
        _cancel.onClick.AddListener(listener);
        _cancel.gameObject.SetActive(active);
    }

    public void AddLearnListener(UnityEngine.Events.UnityAction listener, bool active = true)
    {
        _learn.onClick.RemoveAllListeners();
        _learn.onClick.AddListener(listener);
        _learn.gameObject.SetActive(active);
    }
    /// <summary>
    /// The three navigation hints are mutually exclusive: each Show…Navigation method activates one
    /// and hides the other two.
    /// </summary>
    public void ShowFullNavigation()
    {
        _naviFull.SetActive(true);
        _naviUpDown.SetActive(false);
        _naviLeftRight.SetActive(false);
    }

    public void ShowLeftRightNavigation()
    {
        _naviFull.SetActive(false);
        _naviUpDown.SetActive(false);
        _naviLeftRight.SetActive(true);
    }

    /// <summary>
    /// Sets the same three flags as the other two methods, only in a different order; within one
    /// call the order has no visible effect.
    /// </summary>
    public void ShowUpdownNavigation()
    {
        _naviUpDown.SetActive(true);
        _naviFull.SetActive(false);
        _naviLeftRight.SetActive(false);
    }
    /// <summary>
    /// The values cover the twelve buttons plus two entries that are not buttons: navigation, which
    /// maps to all three hint objects, and cantEnhanceText, a plain GameObject.
    /// </summary>
    public enum PublicButtonType
    {
        submit1,
        submit2,
        anlingMainConfirm,
        codyConfirm,
        codyMainConfirm,
        upgrade,
        track,
        cancel,
        navigation,
        sort,
        enhancedInfo,
        cantEnhanceText,
        learn,
        skillPtLearn,
    }
    /// <summary>
    /// Deactivates the object for the given type. Listeners and interactable state are left
    /// untouched, so ShowButton later brings the button back with its previous handler.
    /// </summary>
    public void HideButton(PublicButtonType type)
    {
        switch (type)
        {
            case PublicButtonType.submit1:
                _submit1.gameObject.SetActive(false);
                break;

            case PublicButtonType.submit2:
                _submit2.gameObject.SetActive(false);
                break;

            case PublicButtonType.anlingMainConfirm:
                _anlingMainConfirm.gameObject.SetActive(false);
                break;

            case PublicButtonType.codyConfirm:
                _codyConfirm.gameObject.SetActive(false);
                break;
                
            case PublicButtonType.codyMainConfirm:
                _codyMainConfirm.gameObject.SetActive(false);
                break;

            case PublicButtonType.cancel:
                _cancel.gameObject.SetActive(false);
                break;

            case PublicButtonType.track:
                _track.gameObject.SetActive(false);
                break;

            case PublicButtonType.upgrade:
                _upgrade.gameObject.SetActive(false);
                break;

            case PublicButtonType.cantEnhanceText:
                _cantEnhanceText.SetActive(false);
                break;

            case PublicButtonType.sort:
                _sort.gameObject.SetActive(false);
                break;
            case PublicButtonType.enhancedInfo:
                _enhancedInfo.gameObject.SetActive(false);
                break;

            // Navigation has no single object, so all three variants are switched off.
            case PublicButtonType.navigation:
                _naviFull.SetActive(false);
                _naviUpDown.SetActive(false);
                _naviLeftRight.SetActive(false);
                break;

            case PublicButtonType.learn:
                _learn.gameObject.SetActive(false);
                break;

            case PublicButtonType.skillPtLearn:
                _skillPtLearn.gameObject.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// This switch has no navigation case, so ShowButton(navigation) changes nothing; one of the
    /// Show…Navigation methods is needed for that.
    /// </summary>
    public void ShowButton(PublicButtonType type)
    {
        switch (type)
        {
            case PublicButtonType.submit1:
                _submit1.gameObject.SetActive(true);
                break;

            case PublicButtonType.submit2:
                _submit2.gameObject.SetActive(true);
                break;

            case PublicButtonType.anlingMainConfirm:
                _anlingMainConfirm.gameObject.SetActive(true);
                break;

            case PublicButtonType.codyConfirm:
                _codyConfirm.gameObject.SetActive(true);
                break;

            case PublicButtonType.codyMainConfirm:
                _codyMainConfirm.gameObject.SetActive(true);
                break;

            case PublicButtonType.cancel:
                _cancel.gameObject.SetActive(true);
                break;

            case PublicButtonType.track:
                _track.gameObject.SetActive(true);
                break;

            case PublicButtonType.upgrade:
                _upgrade.gameObject.SetActive(true);
                break;

            case PublicButtonType.sort:
                _sort.gameObject.SetActive(true);
                break;

            case PublicButtonType.enhancedInfo:
                _enhancedInfo.gameObject.SetActive(true);
                break;

            case PublicButtonType.cantEnhanceText:
                _cantEnhanceText.SetActive(true);
                break;

            case PublicButtonType.learn:
                _learn.gameObject.SetActive(true);
                break;

            case PublicButtonType.skillPtLearn:
                _skillPtLearn.gameObject.SetActive(true);
                break;
        }
    }
    /// <summary>
    /// Reads activeSelf, the object's own flag, so a button can report true while an inactive
    /// parent keeps it off screen. Navigation has no case and always yields false.
    /// </summary>
    public bool CheckButtonActive(PublicButtonType type)
    {
        bool active = false;
        switch (type)
        {
            case PublicButtonType.submit1:
                active = _submit1.gameObject.activeSelf;
                break;

            case PublicButtonType.submit2:
                active = _submit2.gameObject.activeSelf;
                break;

            case PublicButtonType.anlingMainConfirm:
                active = _anlingMainConfirm.gameObject.activeSelf;
                break;

            case PublicButtonType.codyConfirm:
                active = _codyConfirm.gameObject.activeSelf;
                break;

            case PublicButtonType.codyMainConfirm:
                active = _codyMainConfirm.gameObject.activeSelf;
                break;

            case PublicButtonType.cancel:
                active = _cancel.gameObject.activeSelf;
                break;

            case PublicButtonType.track:
                active = _track.gameObject.activeSelf;
                break;

            case PublicButtonType.upgrade:
                active = _upgrade.gameObject.activeSelf;
                break;

            case PublicButtonType.sort:
                active = _sort.gameObject.activeSelf;
                break;

            case PublicButtonType.enhancedInfo:
                active = _enhancedInfo.gameObject.activeSelf;
                break;

            // _cantEnhanceText is already a GameObject; .gameObject returns the same object.
            case PublicButtonType.cantEnhanceText:
                active = _cantEnhanceText.gameObject.activeSelf;
                break;

            case PublicButtonType.learn:
                active = _learn.gameObject.activeSelf;
                break;

            case PublicButtonType.skillPtLearn:
                active = _skillPtLearn.gameObject.activeSelf;
                break;
        }
        return active;
    }
    /// <summary>
    /// Hides all twelve buttons, the three navigation hints and the can't-enhance text, then sets
    /// all seven controllers interactable. Click listeners stay attached, so a button shown later
    /// without a new Add…Listener call still runs its old handler.
    /// </summary>
    public void ClearPublicButtons()
    {
        _upgrade.gameObject.SetActive(false);
        _track.gameObject.SetActive(false);
        _submit1.gameObject.SetActive(false);
        _submit2.gameObject.SetActive(false);
        _anlingMainConfirm.gameObject.SetActive(false);
        _codyConfirm.gameObject.SetActive(false);
        _codyMainConfirm.gameObject.SetActive(false);
        _cancel.gameObject.SetActive(false);
        _naviFull.SetActive(false);
        _naviUpDown.SetActive(false);
        _naviLeftRight.SetActive(false);
        _cantEnhanceText.SetActive(false);
        _enhancedInfo.gameObject.SetActive(false);
        _sort.gameObject.SetActive(false);
        _learn.gameObject.SetActive(false);
        _skillPtLearn.gameObject.SetActive(false);
        upgradeController.interactable = true;
        trackController.interactable = true;
        anlingController.interactable = true;
        codyController.interactable = true;
        codyMainController.interactable = true;
        submit1Controller.interactable = true;
        skillPtLearnController.interactable = true;
        // The label is translated again on every clear, so a value from SetUpgradeText lasts only
        // until the next ClearPublicButtons.
        SetUpgradeText(LanguageService.GetTranslation("UI/Op/Upgrade"));
    }

}
