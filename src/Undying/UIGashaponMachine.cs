/*
 * Runs a pick-one reward screen: Show stores the options and plays a timeline, and when it reaches
 * its end the choose panel opens with one icon per option. A three-value state gates input, so
 * arrows, submit and confirm act only in the Choose state and are ignored during either animation.
 * Confirming plays a level-up tween on the chosen icon; afterwards the layout is reset, the object
 * hides, the timeline stops and onConfirmedEvent receives the chosen skill id.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Undying.GameCharacter;
using Undying.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.UI;
using FMODUnity;

namespace Undying
{
    public class UIGashaponMachine : MonoBehaviour
    {
        [SerializeField]
        private GameObject choosePanel;
        
        [SerializeField]
        private UIAdvancedSkillOption[] uiOptions;

        [SerializeField]
        private CodyService codyService;

        [SerializeField]
        private PlayableDirector playableDirector;
        
        [SerializeField]
        private float popUpTime = 0.2f;
        
        [SerializeField]
        private Text skillNameText;
        
        [SerializeField]
        private Text skillDescriptionText;
        
        [SerializeField]
        private GameObject levelRoot;
        
        [SerializeField]
        private RectTransform levelTextRoot;
        
        [SerializeField]
        private Text upLevelValueText;
        
        [SerializeField]
        private Text levelValueText;
        
        [SerializeField]
        private Button chooseButton;
        
        [SerializeField]
        private Text titleText;
        
        [SerializeField]
        private UnityEvent<string> onConfirmedEvent;

        
        /// <summary>
        /// Set by Show and read by all selection code; it must hold at least one option, since
        /// SwitchSelect takes the index modulo its length.
        /// </summary>
        private SkillChooseOption[] _optionsCache;
        /// <summary>
        /// Indexes both uiOptions and _optionsCache, so the option count must not exceed the number
        /// of option slots.
        /// </summary>
        private int _currentSelectedIndex;
        private StateType _currentState;
        
        public bool IsWaitingChoose => _currentState == StateType.Choose;

        public void OnMove(BaseEventData rawData)
        {
            AxisEventData data = (AxisEventData)rawData;
            if (_currentState != StateType.Choose)
            {
                return;
            }

            if (choosePanel.activeSelf)
            {
                // Moves stop at the ends rather than wrap: with 3 options, Right at index 2 and
                // Left at index 0 do nothing.
                if (_currentSelectedIndex < _optionsCache.Length - 1 && data.moveDir == MoveDirection.Right)
                {
                    SwitchSelect(_currentSelectedIndex + 1);
                }
                else if (_currentSelectedIndex > 0 && data.moveDir == MoveDirection.Left)
                {
                    SwitchSelect(_currentSelectedIndex - 1);
                }
            }
        }
        
        public void OnPointerClick(BaseEventData rawData)
        {
            PointerEventData data = (PointerEventData)rawData;
            int index = Array.IndexOf(uiOptions, data.pointerPress.GetComponent<UIAdvancedSkillOption>());
            if (index >= 0)
            {
                SwitchSelect(index);
            }
        }

        private void OnEnable()
        {
            // Submit is subscribed only while enabled and removed on disable, so an inactive
            // machine does not react to it.
            UISystem.SubmitEvent += OnSubmit;
        }

        private void OnDisable()
        {
            UISystem.SubmitEvent -= OnSubmit;
        }
        
        private void OnSubmit()
        {
            OnConformButtonClick();
        }

        public void Show(SkillChooseOption[] options)
        {
            _optionsCache = options;
            gameObject.SetActive(true);
            _currentState = StateType.GashaponMachineAnimation;
            // The token is tied to the object's destruction; if it is destroyed mid-timeline, the
            // method returns without opening the panel.
            AnimationAsync(gameObject.GetCancellationTokenOnDestroy()).Forget();
        }

        private async UniTaskVoid AnimationAsync(CancellationToken token)
        {
            Debug.Log("摇奖动画开始");
            playableDirector.Play();
            while (!token.IsCancellationRequested)
            {
                // The timeline counts as finished once its time is within 0.01 s of its duration;
                // the check runs once per frame.
                if (Math.Abs(playableDirector.duration - playableDirector.time) < 0.01f)
                {
                    break;
                }
                
                await UniTask.Yield();
            }

            if (token.IsCancellationRequested)
            {
                return;
            }
            
            Debug.Log("摇奖动画结束");
            PopChoosePanel();
            _currentState = StateType.Choose;
        }

        private void PopChoosePanel()
        {
            choosePanel.SetActive(true);
            for (int i = 0; i < uiOptions.Length; i++)
            {
                UIAdvancedSkillOption option = uiOptions[i];
                // Slots beyond the option count are hidden; with 2 options and 3 slots, the third
                // slot is turned off.
                if (i < _optionsCache.Length)
                {
                    option.gameObject.SetActive(true);
                    ISkill skill = CodyService.GetSkill(_optionsCache[i].SkillId);
                    option.Refresh(skill.Icon);
                }
                else
                {
                    option.gameObject.SetActive(false);
                }
            }

            // Selection resets to the first option before the scale-in; SetUpdate(true) runs the
            // tween on unscaled time, so it still plays when the time scale is zero.
            SwitchSelect(0);
            RectTransform trans = choosePanel.GetComponent<RectTransform>();
            trans.localScale = Vector3.zero;
            trans.DOScale(new Vector3(1, 1, 1), popUpTime).SetUpdate(true);
        }

        private void CloseChoosePanel()
        {
            choosePanel.SetActive(false);
        }

        private void SwitchSelect(int index)
        {
            // An index at or past the count wraps, e.g. 3 with 3 options becomes 0; the old
            // highlight is cleared before the index changes.
            index = index % _optionsCache.Length;
            uiOptions[_currentSelectedIndex].SetSelectState(false);
            _currentSelectedIndex = index;
            uiOptions[_currentSelectedIndex].SetSelectState(true);

            string skillId = _optionsCache[index].SkillId;
            int level = _optionsCache[index].Level;
            skillNameText.text = LanguageService.GetTranslation(skillId);
            skillDescriptionText.text = CodyService.GetSkill(skillId).GetDescription(level);
        }

        public void OnConformButtonClick()
        {
            if (_currentState != StateType.Choose)
            {
                return;
            }

            int currentLevel = CodyService.GetSkillLevel(_optionsCache[_currentSelectedIndex].SkillId);
            int newLevel = _optionsCache[_currentSelectedIndex].Level;
            // Switching to ChooseAnimation before the tween starts makes further submits return at
            // the state check.
            _currentState = StateType.ChooseAnimation;
            PlayChooseAnimationAsync(currentLevel, newLevel, gameObject.GetCancellationTokenOnDestroy()).Forget();
        }

        private async UniTask PlayChooseAnimationAsync(int currentLevel, int newLevel, CancellationToken token)
        {
            RectTransform rectTrans = uiOptions[_currentSelectedIndex].GetComponent<RectTransform>();
            levelRoot.gameObject.SetActive(true);
            for (int i = 0; i < uiOptions.Length; i++)
            {
                if (_currentSelectedIndex != i)
                {
                    uiOptions[i].gameObject.SetActive(false);
                }
            }
            
            chooseButton.gameObject.SetActive(false);
            titleText.gameObject.SetActive(false);
            levelValueText.text = currentLevel.ToString();
            upLevelValueText.text = newLevel.ToString();
            
            Debug.Log("选择动画开始");

            Sequence sequence = DOTween.Sequence();
            sequence.SetUpdate(true);
            // The steps run in order: the chosen icon moves to the centre over 1 s, the level text
            // slides to (0, -60) over 1 s, then a 1 s pause; OnComplete shows the new level and
            // puts the text back.
            sequence.Append(DOTween.To(() => rectTrans.anchoredPosition, value => rectTrans.anchoredPosition = value, new Vector2(0, 0), 1));
            sequence.Append(DOTween.To(() => levelTextRoot.anchoredPosition, value => levelTextRoot.anchoredPosition = value, new Vector2(0, -60), 1f));
            sequence.AppendInterval(1f);
            sequence.OnComplete(() =>
            {
                levelValueText.text = newLevel.ToString();
                levelTextRoot.anchoredPosition = Vector2.zero;
            });
            sequence.Play();
            
            // Waits until the sequence ends or is killed; cancelling the token ends the wait with
            // an exception, so the reset below is skipped.
            await UniTask.WaitUntil(() => !sequence.IsActive() || sequence.IsComplete(),
                cancellationToken: token);
            levelRoot.gameObject.SetActive(false);
            chooseButton.gameObject.SetActive(true);
            titleText.gameObject.SetActive(true);
            for (int i = 0; i < uiOptions.Length; i++)
            {
                // Slots are laid out 394 units apart around the centre: indexes 0, 1, 2 go to x =
                // -394, 0, 394.
                int x = 394 * (i - 1);
                uiOptions[i].GetComponent<RectTransform>().anchoredPosition = new Vector2(x, 0);
            }
            
            // Returning to the animation state keeps submits ignored until the next Show reaches
            // Choose.
            _currentState = StateType.GashaponMachineAnimation;
            Debug.Log("选择动画结束");

            CloseChoosePanel();
            gameObject.SetActive(false);
            playableDirector.Stop();
            // The listener runs last, after the object is deactivated, with the id of the
            // confirmed option.
            onConfirmedEvent?.Invoke(_optionsCache[_currentSelectedIndex].SkillId);
        }
        
        private enum StateType
        {
            GashaponMachineAnimation,
            Choose,
            ChooseAnimation,
        }
        
    }
}
