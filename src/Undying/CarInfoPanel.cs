/*
 * Drives a car status panel. Refresh fills in the level, inventory, fuel, durability, time and
 * trunk fill texts and works out how many 15-slot pages the trunk grid spans, while
 * RefreshCarStorage and ClearCarStorageSlots fill or empty that grid. Show and Hide slide the
 * whole panel between two anchor transforms; ShowStorage and HideStorage raise or lower the trunk
 * area, switch paging input on or off and fade the panel between full and dimmed opacity. Paging
 * slides the grid 470 units per page and shares currentPage, pageCount, itemGridisMoving and
 * isShaking, so a slide cannot start during another slide and a shake cannot start during a slide
 * or another shake. Every tween uses unscaled time, so the panel still animates while the game is
 * paused.
 */
using DG.Tweening;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Undying.Service;
using Undying.World;

namespace Undying
{
    public class CarInfoPanel : MonoBehaviour
    {
        [SerializeField] private Text carLevel;
        [SerializeField] private Text inventoryText;
        [SerializeField] private Text carStorageText;
        [SerializeField] private Text gasolineText;
        [SerializeField] private Text enduanceText;
        [SerializeField] private Text timeText;
        [SerializeField] private Text pageNumber;
        [SerializeField] private Slider enduanceSlider;
        [SerializeField] private ItemSlotGrid itemSlotGrid;
        [SerializeField] private Transform carStorageTransform;
        [SerializeField] private Button leftPageButton;
        [SerializeField] private Button rightPageButton;
        /// <summary>
        /// How close the filled count may come to capacity before it turns red: with a value of 2
        /// and 20 slots, 18 filled slots already show red.
        /// </summary>
        [SerializeField] private int itemCountThreshold;
        [SerializeField] private InputActionProperty LeftPage;
        [SerializeField] private InputActionProperty RightPage;
        [SerializeField] private InputActionProperty UpEvent;
        [SerializeField] private InputActionProperty DownEvent;
        [SerializeField] private Transform startPos;
        [SerializeField] private Transform endPos;
        /// <summary>
        /// Set while a page-slide tween runs; further paging and shake requests are ignored until
        /// the slide's completion callback clears it.
        /// </summary>
        private bool itemGridisMoving = false;
        /// <summary>
        /// 1-based index of the trunk page the grid is slid to; only the slide completion callbacks
        /// change it.
        /// </summary>
        private int currentPage = 1;
        /// <summary>
        /// Number of 15-slot trunk pages, recomputed on each Refresh.
        /// </summary>
        private int pageCount;
        /// <summary>
        /// Set while a bump shake runs, so repeated presses at a boundary do not stack shakes.
        /// </summary>
        private bool isShaking = false;
        /// <summary>
        /// True while the panel is at full opacity, false while dimmed; it starts true, so the
        /// first HideCarInfo call fades the panel.
        /// </summary>
        public bool isCarShowed = true;
        /// <summary>
        /// Writes every status text from the passed values and the car's current slots, then
        /// recomputes the page count and arrow visibility for the current page without moving the
        /// grid.
        /// </summary>
        public void Refresh(int inventoryNonEmptySlotCount, int inventorySlotCount, int costGas, int currentGas, int currentEnduance, int maxEnduance, float time)
        {
            // The service level is shown one higher, so level 0 displays as lv1.
            carLevel.text = string.Format("lv{0}",PlayerCarService.GetCurrentLevel()+1);
            // Counts near capacity show in red: for example, 18 used + threshold 2 >= 20 slots.
            if(inventoryNonEmptySlotCount + itemCountThreshold >= inventorySlotCount)
            {
                inventoryText.text = string.Format("<color=#FF4343>{0}/{1}</color>", inventoryNonEmptySlotCount, inventorySlotCount);

            }
            else
            {
                inventoryText.text = string.Format("{0}/{1}", inventoryNonEmptySlotCount, inventorySlotCount);

            }
            // The cost turns green when the tank covers it and red otherwise; 30 of a cost of 25
            // gives green.
            if(currentGas >= costGas)
            {
                gasolineText.text = string.Format("{0}/<color=#22FF00>{1}</color>",currentGas,costGas);
            }
            else
            {
                gasolineText.text = string.Format("{0}/<color=#FF4343>{1}</color>", currentGas, costGas);
            }
            enduanceText.text = string.Format("{0}/{1}",currentEnduance,maxEnduance);
            // Both operands are cast before dividing, so 45 of 60 gives 0.75 for the slider
            // instead of integer 0.
            float enduancePercent = (float)currentEnduance / (float)maxEnduance;
            enduanceSlider.value = enduancePercent;
            // The float is divided by 60 as a float, so 90 shows as 1.5h.
            timeText.text = string.Format("{0}h",time/60);
            // Trunk slots are read straight from the world's car rather than passed in.
            var carStorageSlots = GameWorldBase.Instance.Car.GetAllSlotReference().ToArray();
            var itemNumber = GetItemNumber(carStorageSlots);
            carStorageText.text = string.Format("{0}/{1}", itemNumber, carStorageSlots.Length);
            // Ceiling division by 15 slots per page: 32 slots give 2 full pages plus a remainder
            // of 2, so 3 pages.
            pageCount = carStorageSlots.Length/15;
            if (carStorageSlots.Length % 15 > 0)
            {
                pageCount += 1;
            }
            pageNumber.text = string.Format("{0}/{1}", currentPage, pageCount);
            // Each arrow button is shown only when a page exists on its side.
            if (currentPage > 1)
            {
                leftPageButton.gameObject.SetActive(true);
            }
            else
            {
                leftPageButton.gameObject.SetActive(false);
            }  
            if(currentPage < pageCount)
            {
                rightPageButton.gameObject.SetActive(true);
            }
            else
            {
                rightPageButton.gameObject.SetActive(false);

            }

        }

        /// <summary>
        /// Pushes the car's current slot references into the grid; Refresh only updates texts, so
        /// the grid changes only through this call.
        /// </summary>
        public void RefreshCarStorage()
        {
            var carStorageSlots = GameWorldBase.Instance.Car.GetAllSlotReference().ToArray();
            itemSlotGrid.SetSlots(carStorageSlots);
        }

        public void ClearCarStorageSlots()
        {
            itemSlotGrid.ClearSlots();
        }

        /// <summary>
        /// Counts slots whose ItemId is neither null nor empty, that is, occupied slots.
        /// </summary>
        private int GetItemNumber(Undying.Inventory.ItemSlotReference[] slots)
        {
            var count = 0;
            for(int i=0;i< slots.Length; ++i)
            {
                if(!string.IsNullOrEmpty(slots[i].ItemId))
                {
                    count += 1;
                }
            }
            return count;
        }


        /// <summary>
        /// Slides the panel in with an overshoot ease but leaves it dimmed, because HideCarInfo
        /// fades alpha to 0.2; ShowStorage brings it back to full.
        /// </summary>
        public void Show()
        {
            transform.DOLocalMove(endPos.localPosition,0.6f).SetEase(Ease.OutBack, 1f).SetUpdate(true);
            HideCarInfo();
        }
        /// <summary>
        /// Slides the panel back out and also tears down trunk input through HideStorage.
        /// </summary>
        public void Hide()
        {
            transform.DOLocalMove(startPos.localPosition, 0.6f).SetUpdate(true);
            HideStorage();
        }

        /// <summary>
        /// The UI buttons use the parameterless handlers; the input actions are attached only while
        /// the trunk is open.
        /// </summary>
        private void Start()
        {
            leftPageButton.onClick.AddListener(OnLeftButton);
            rightPageButton.onClick.AddListener(OnRightButton);
        }

        /// <summary>
        /// Drops raycast blocking and detaches and disables the four paging actions as HideStorage
        /// does, but without moving the trunk or changing opacity.
        /// </summary>
        public void UnRigisterInput()
        {
            GetComponent<CanvasGroup>().blocksRaycasts = false;
            LeftPage.action.performed -= OnLeftButton;
            RightPage.action.performed -= OnRightButton;
            UpEvent.action.performed -= UpAction;
            DownEvent.action.performed -= DownAction;
            UpEvent.action.Disable();
            DownEvent.action.Disable();
            LeftPage.action.Disable();
            RightPage.action.Disable();


        }
        /// <summary>
        /// Input-action version of the left-page logic; the parameterless overload below does the
        /// same for the UI button.
        /// </summary>
        private void OnLeftButton(InputAction.CallbackContext callback)
        {
            if (currentPage > 1)
            {
                if (!itemGridisMoving)
                {
                    itemGridisMoving = true;
                    // Page n sits at x = -470*(n-1), so from page 3 this targets -470, which is
                    // page 2's position.
                    itemSlotGrid.transform.DOLocalMoveX(-470 * (currentPage - 2), 0.5f).SetUpdate(true).OnComplete(() =>
                    {
                        // The counter and arrows update only after the slide completes, so they
                        // never show a page the grid has not reached.
                        currentPage -= 1;
                        pageNumber.text = string.Format("{0}/{1}", currentPage, pageCount);
                        if (currentPage > 1)
                        {
                            leftPageButton.gameObject.SetActive(true);
                        }
                        else
                        {
                            leftPageButton.gameObject.SetActive(false);
                        }
                        if (currentPage < pageCount)
                        {
                            rightPageButton.gameObject.SetActive(true);
                        }
                        else
                        {
                            rightPageButton.gameObject.SetActive(false);

                        }
                        itemGridisMoving = false;
                    });
                }

            }
            else 
            { 
                // On the first page a press gives a short leftward shake instead, as feedback that
                // no earlier page exists.
                if(!isShaking && !itemGridisMoving)
                {
                    itemSlotGrid.transform.DOShakePosition(0.5f, 20 * Vector3.left, 20, 90, false, true, ShakeRandomnessMode.Full).SetUpdate(true).OnComplete(() =>
                    {
                        isShaking = false;
                    });
                    // Set after the tween is started; the tween's completion callback clears it.
                    isShaking = true;
                }
            }
  
        }

        /// <summary>
        /// Same logic as the input-action overload; Start binds it to leftPageButton.
        /// </summary>
        private void OnLeftButton()
        {
            if (currentPage > 1)
            {
                if (!itemGridisMoving)
                {
                    itemGridisMoving = true;
                    itemSlotGrid.transform.DOLocalMoveX(-470 * (currentPage - 2), 0.5f).SetUpdate(true).OnComplete(() =>
                    {
                        currentPage -= 1;
                        pageNumber.text = string.Format("{0}/{1}", currentPage, pageCount);
                        if (currentPage > 1)
                        {
                            leftPageButton.gameObject.SetActive(true);
                        }
                        else
                        {
                            leftPageButton.gameObject.SetActive(false);
                        }
                        if (currentPage < pageCount)
                        {
                            rightPageButton.gameObject.SetActive(true);
                        }
                        else
                        {
                            rightPageButton.gameObject.SetActive(false);

                        }
                        itemGridisMoving = false;
                    });
                }

            }
            else
            {
                if (!isShaking && !itemGridisMoving)
                {
                    itemSlotGrid.transform.DOShakePosition(0.5f, 20 * Vector3.left, 20, 90, false, true, ShakeRandomnessMode.Full).SetUpdate(true).OnComplete(() =>
                    {
                        isShaking = false;
                    });
                    isShaking = true;
                }
            }


        }

        /// <summary>
        /// Moves one page right when a next page exists and otherwise shakes rightward, under the
        /// same guards as the left handlers.
        /// </summary>
        private void OnRightButton(InputAction.CallbackContext callback)
        {
            if (currentPage < pageCount)
            {
                if (!itemGridisMoving)
                {
                    itemGridisMoving = true;
                    // Targets the next page's position: from page 1, -470*1 = -470, where page 2
                    // sits.
                    itemSlotGrid.transform.DOLocalMoveX(-470 * currentPage, 0.5f).SetUpdate(true).OnComplete(() =>
                    {
                        currentPage += 1;
                        pageNumber.text = string.Format("{0}/{1}", currentPage, pageCount);
                        if (currentPage > 1)
                        {
                            leftPageButton.gameObject.SetActive(true);
                        }
                        else
                        {
                            leftPageButton.gameObject.SetActive(false);
                        }
                        if (currentPage < pageCount)
                        {
                            rightPageButton.gameObject.SetActive(true);
                        }
                        else
                        {
                            rightPageButton.gameObject.SetActive(false);

                        }
                        itemGridisMoving = false;

                    });
                }


            }
            else
            {
                if (!isShaking && !itemGridisMoving)
                {
                    itemSlotGrid.transform.DOShakePosition(0.5f, 20 * Vector3.right, 20, 90, false, true, ShakeRandomnessMode.Full).SetUpdate(true).OnComplete(() =>
                    {
                        isShaking = false;
                    });
                    isShaking = true;
                }
            }
        }

        /// <summary>
        /// Button version of the right-page logic, bound in Start.
        /// </summary>
        private void OnRightButton()
        {
            if (currentPage < pageCount)
            {
                if (!itemGridisMoving)
                {
                    itemGridisMoving = true;
                    itemSlotGrid.transform.DOLocalMoveX(-470 * currentPage, 0.5f).SetUpdate(true).OnComplete(() =>
                    {
                        currentPage += 1;
                        pageNumber.text = string.Format("{0}/{1}", currentPage, pageCount);
                        if (currentPage > 1)
                        {
                            leftPageButton.gameObject.SetActive(true);
                        }
                        else
                        {
                            leftPageButton.gameObject.SetActive(false);
                        }
                        if (currentPage < pageCount)
                        {
                            rightPageButton.gameObject.SetActive(true);
                        }
                        else
                        {
                            rightPageButton.gameObject.SetActive(false);

                        }
                        itemGridisMoving = false;

                    });
                }

 
            }
            else
            {
                if (!isShaking && !itemGridisMoving)
                {
                    itemSlotGrid.transform.DOShakePosition(0.5f, 20 * Vector3.right, 20, 90, false, true, ShakeRandomnessMode.Full).SetUpdate(true).OnComplete(() =>
                    {
                        isShaking = false;
                    });
                    isShaking = true;
                }
            }
        }

        /// <summary>
        /// Vertical input never changes page; up and down presses only shake the grid in that
        /// direction, under the same guards as the boundary shakes.
        /// </summary>
        private void UpAction(InputAction.CallbackContext callback)
        {
            if (!isShaking && !itemGridisMoving)
            {
                itemSlotGrid.transform.DOShakePosition(0.5f, 20 * Vector3.up, 20, 90, false, true, ShakeRandomnessMode.Full).SetUpdate(true).OnComplete(() =>
                {
                    isShaking = false;
                });
                isShaking = true;
            }
        }
        private void DownAction(InputAction.CallbackContext callback)
        {
            if (!isShaking && !itemGridisMoving)
            {
                itemSlotGrid.transform.DOShakePosition(0.5f, 20 * Vector3.down, 20, 90, false, true, ShakeRandomnessMode.Full).SetUpdate(true).OnComplete(() =>
                {
                    isShaking = false;
                });
                isShaking = true;
            }
        }
        /// <summary>
        /// Raises the trunk to y = 30, lets the panel take pointer input, attaches and enables the
        /// four paging actions, then fades the panel to full opacity.
        /// </summary>
        public void ShowStorage()
        {
            carStorageTransform.DOLocalMoveY(30, 0.5f).SetEase(Ease.OutBack, 1f).SetUpdate(true);
            GetComponent<CanvasGroup>().blocksRaycasts = true;
            // These subscriptions are matched by the removals in HideStorage and UnRigisterInput.
            LeftPage.action.performed += OnLeftButton;
            RightPage.action.performed += OnRightButton;
            UpEvent.action.performed += UpAction;
            DownEvent.action.performed += DownAction;
            UpEvent.action.Enable();
            DownEvent.action.Enable();
            LeftPage.action.Enable();
            RightPage.action.Enable();
            ShowCarInfo();
        }
        public void HideStorage()
        {
            // Lowers the trunk to y = -297 and undoes everything ShowStorage set up, leaving the
            // panel dimmed.
            carStorageTransform.DOLocalMoveY(-297, 0.5f).SetEase(Ease.OutBack, 1f).SetUpdate(true);
            GetComponent<CanvasGroup>().blocksRaycasts = false;
            LeftPage.action.performed -= OnLeftButton;
            RightPage.action.performed -= OnRightButton;
            UpEvent.action.performed -= UpAction;
            DownEvent.action.performed -= DownAction;
            UpEvent.action.Disable();
            DownEvent.action.Disable();
            LeftPage.action.Disable();
            RightPage.action.Disable();
            HideCarInfo();

        }

        /// <summary>
        /// Fades the CanvasGroup alpha to 1 over 0.3 seconds and plays the trunk-open sound only
        /// when the panel is dimmed, so repeat calls stay silent.
        /// </summary>
        public void ShowCarInfo()
        {
            if (!isCarShowed)
            {
                // The getter and setter look up the CanvasGroup on every tween step, so the
                // component must stay on this object while the fade runs.
                DOTween.To(() => { return GetComponent<CanvasGroup>().alpha; }, x => { GetComponent<CanvasGroup>().alpha = x; }, 1, 0.3f).SetUpdate(true);
                isCarShowed = true;
                SoundService.PlaySFX2D("event:/SFX/UI/TrunkOpen");
            }
        }
        /// <summary>
        /// Counterpart of ShowCarInfo: it dims to 0.2 rather than hiding fully and plays the close
        /// sound only when the panel is currently shown.
        /// </summary>
        public void HideCarInfo()
        {
            if (isCarShowed)
            {
                DOTween.To(() => { return GetComponent<CanvasGroup>().alpha; }, x => { GetComponent<CanvasGroup>().alpha = x; }, 0.2f, 0.3f).SetUpdate(true);
                isCarShowed = false;
                SoundService.PlaySFX2D("event:/SFX/UI/TrunkClosed");
            }
        }
    }
}
