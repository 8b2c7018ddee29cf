/*
 * Runs a grid-exploration dialog. When it receives data, it builds a square grid of cells from a
 * generated map and places cody in the middle of the last row. The player then steps to
 * neighbouring cells with four buttons or a navigation stick. Each step marks the previous cell as
 * passed and adds a random pressure amount taken from the new cell. Below the pressure limit, the
 * cell's drop rate is rolled to collect an item into gatheredItemList; at the limit, about half
 * the collected items are removed and the dialog closes. The isMoving flag stays set after a step
 * until ShowEnableDirection, HideConfirm or OutOfCave clears it, and closing pays the gathered
 * items out to the main player.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using SF;
using UnityEngine;
using UnityEngine.UI;
using Undying.Item;
using Undying.GameCharacter;
using Undying.Inventory;
using Undying.Service;
using Undying.UI;
using Undying;
using UnityEngine.Events;
using System;
using Undying.GameCharacter.Player;

namespace Undying
{
    /// <summary>
    /// Grid coordinates are (x, y), indexing cells as [x, y]. GoUp always ends at x - 1, GoDown at
    /// x + 1, GoLeft at y - 1 and GoRight at y + 1. The z rotation of cody sets which of these
    /// counts as forward: 0 faces x - 1, 90 faces y - 1, -90 faces y + 1 and -180 faces x + 1.
    /// </summary>
    public class Dialog_ExploreHole : MonoBehaviour
    {
        [SerializeField] GameObject cellPrefab;
        [SerializeField] GameObject itemPrefab;
        [SerializeField] GameObject playerArea;
        [SerializeField] Transform cellRoot;
        [SerializeField] Transform itemRoot;
        [SerializeField] ExploreHoleMap map;
        [SerializeField] Transform cody;
        [SerializeField] Transform codyDirectionBtn;
        [SerializeField] Transform torchPanel;
        [SerializeField] Text torchPanelText;
        [SerializeField] YarnProgram yarn;
        [SerializeField] Slider pressureSlider;
        [SerializeField] Animator pressureAnimator;
        [SerializeField] Transform warningPanel;
        [SerializeField] Dialog_YarnConversation yarnConversation;

        [SerializeField] Button codyForward;
        [SerializeField] Button codyLeft;
        [SerializeField] Button codyRight;
        [SerializeField] Button codyDown;

        [SerializeField] Button codyExitButton;

        /// <summary>
        /// Taken from args[0] in OnReceiveData; it is the only source of the map.
        /// </summary>
        ExploreHoleBehaviour behavior;
        /// <summary>
        /// Maps item id to collected count. OutOfCave pays out from this dictionary, and the
        /// pressure-limit branch of CheckItemCell removes from it.
        /// </summary>
        Dictionary<string, int> gatheredItemList = new Dictionary<string, int>();
        /// <summary>
        /// Size by Size grid of spawned cell components, filled row by row in OnReceiveData and set
        /// to null by OutOfCave.
        /// </summary>
        PlayerAreaCell[,] cells;
        /// <summary>
        /// Cell cody stands on; each move writes it before the move tween starts.
        /// </summary>
        Vector2Int currentCell;
        Vector2Int targetCell;
        /// <summary>
        /// Cell stood on before the latest step; CheckItemCell marks it passed and then moves it up
        /// to currentCell.
        /// </summary>
        Vector2Int lastCell;
        float codyPressure = 0;
        /// <summary>
        /// Read from the "Pressure" attribute limit in OnReceiveData. CheckPressure compares
        /// against it, and the slider uses it as its maximum.
        /// </summary>
        float codyPressureUpperLimit;
        Action callback;
        /// <summary>
        /// Inventory reference found by CheckTorch; TorchLightCell takes endurance off this item as
        /// well as off the local counter.
        /// </summary>
        ItemReference torch;

        bool haveTorch = false;
        int torchEnduance = 0;
        /// <summary>
        /// Every assignment, including a decrement by one, rewrites the panel text and restarts its
        /// animation.
        /// </summary>
        public int TorchEnduance
        {
            get => torchEnduance; set
            {
                torchEnduance = value;
                // Shows the count over a fixed 10, so an endurance of 7 reads "7/10".
                torchPanelText.text = $"{torchEnduance}/10";
                torchPanel.GetComponent<Animator>().Play("torchValuedrop", 0, 0);
            }
        }

        /// <summary>
        /// Setting this stores the value, restarts the raise animation from its first frame and
        /// tweens the slider toward the new value.
        /// </summary>
        public float CodyPressure
        {
            get => codyPressure; set
            {
                codyPressure = value;
                var fillArea = pressureSlider.fillRect.GetComponent<Image>();
                pressureAnimator.Play("PressureRaise", 0, 0);
                // Tweens from the slider's current value to the new pressure over one second.
                // SetUpdate(true) makes the tween run on unscaled time, so it still plays when
                // Time.timeScale is zero.
                DOTween.To(() => pressureSlider.value, (x) => pressureSlider.value = x, codyPressure, 1).SetUpdate(true);

            }
        }

        /// <summary>
        /// Flags are in screen directions, not relative to cody's facing. BlockDirection sets them,
        /// and ShowEnableDirection hides the button for each flag that is true.
        /// </summary>
        bool blockForward;
        bool blockLeft;
        bool blockRight;
        bool blockDown;

        /// <summary>
        /// Subscribing here and unsubscribing in OnDisable ties data delivery to the dialog being
        /// active.
        /// </summary>
        void OnEnable()
        {
            GetComponent<BaseUI>().AddReciveDataHandler(OnReceiveData);
        }

        /// <summary>
        /// Destroys every spawned item entry and grid cell, so the next OnReceiveData builds a
        /// fresh grid instead of adding to the old one.
        /// </summary>
        void OnDisable()
        {
            GetComponent<BaseUI>().RemoveReciveDataHandler(OnReceiveData);
            foreach (var item in itemRoot.GetComponentsInChildren<GatheredItem>())
            {
                Destroy(item.gameObject);
            }
            foreach (var item in cellRoot.GetComponentsInChildren<PlayerAreaCell>())
            {
                Destroy(item.gameObject);
            }
        }

        /// <summary>
        /// Builds the whole session: it registers input, generates the map, spawns one cell per map
        /// position and resets cody and pressure. The player area stays hidden until StartDiscover.
        /// </summary>
        public void OnReceiveData(object[] args)
        {

            behavior = args[0] as ExploreHoleBehaviour;


            // Must be balanced by UnRigisterInput; a second call without one would add every click
            // listener twice.
            RigisterInput();
            map = behavior.GenerateMap();
            // The grid is square, so a map Size of 5 spawns 25 cells.
            cells = new PlayerAreaCell[map.Size, map.Size];
            for (var i = 0; i < map.Size; i++)
            {
                for (var j = 0; j < map.Size; j++)
                {
                    var cellObject = Instantiate(cellPrefab, cellRoot);
                    // Naming each cell by its indices makes a cell easy to match to its grid
                    // position in the hierarchy.
                    cellObject.name = $"({i},{j})";
                    var areaCell = cellObject.GetComponent<PlayerAreaCell>();
                    // A non-null entry that is not an item cell gets neither setup call and keeps
                    // the prefab's defaults.
                    if (map.GetCell(i, j) != null)
                    {
                        var cell = map.GetCell(i, j) as ExploreHoldMapItemCell;
                        if (cell != null)
                        {
                            ItemInfo itemInfo = cell.item;
                            areaCell.SetItemCell(itemInfo, new Vector2Int(i, j), cell.dropRate, cell.minPressure, cell.maxPressure, cell.type);
                        }
                    }
                    else
                    {
                        // Null map entries become empty cells.
                        areaCell.SetEmptyCell(new Vector2Int(i, j));
                    }
                    cells[i, j] = areaCell;
                }
            }
            // Initialized needs the filled cells array, because it marks the start cell as stood
            // on.
            Initialized();
            // StartDiscover shows the area again later and places cody on it.
            playerArea.gameObject.SetActive(false);
            // Read after Initialized, whose zero-pressure assignment only drives the slider and
            // does not depend on the limit.
            codyPressureUpperLimit = CodyService.GetAttributeUpperLimit("Pressure");
            pressureSlider.maxValue = codyPressureUpperLimit;



            // All four triggers fire on every data receipt; how they count toward their goals is
            // decided inside AchievementService.
            AchievementService.TriggerAchievement("Ach_CodyCave_10TimesTotality");
            AchievementService.TriggerAchievement("Ach_CodyCave_20TimesTotality");
            AchievementService.TriggerAchievement("Ach_CodyCave_50TimesTotality");
            AchievementService.TriggerAchievement("Ach_CodyCave_100TimesTotality");
        }

        /// <summary>
        /// Resets the per-session position and facing. Each session starts facing rotation 0 at the
        /// bottom-row middle cell.
        /// </summary>
        void Initialized()
        {
            blockForward = false;
            blockLeft = false;
            blockRight = false;
            // Later siblings draw over earlier ones in Unity UI, so this keeps cody and its
            // buttons above the cells spawned before them.
            cody.transform.SetAsLastSibling();

            codyDirectionBtn.SetAsLastSibling();
            cody.eulerAngles = Vector3.zero;
            // For a Size of 5, this gives (4, 2): the last row and the middle column. For a Size
            // of 4, integer division gives (3, 2).
            currentCell = new Vector2Int(map.Size - 1, map.Size / 2);
            // Setting lastCell to the start cell means the first CheckItemCell marks the start
            // cell as passed.
            lastCell = currentCell;
            cells[currentCell.x, currentCell.y].CodyStand();
            CodyPressure = 0;


        }

        void Start()
        {

        }

        /// <summary>
        /// Turns a screen-up press into a move relative to cody's facing. Facing 90, MoveRight
        /// turns to 0 and steps to x - 1. At -180, up would point backward, so no case matches and
        /// nothing happens.
        /// </summary>
        public void GoUp()
        {
            var angle = Angle((int)cody.transform.localEulerAngles.z);
            switch (angle)
            {
                case 0:
                    MoveForward();
                    break;
                case 90:
                    MoveRight();
                    break;
                case -90:
                    MoveLeft();
                    break;
            }
        }

        /// <summary>
        /// Maps a screen-left press to y - 1 for every facing except -90, where left would mean
        /// stepping back. At -180, MoveRight rotates to -270, which reads back as 90.
        /// </summary>
        public void GoLeft()
        {
            var angle = Angle((int)cody.transform.localEulerAngles.z);
            switch (angle)
            {
                case 0:
                    MoveLeft();
                    break;
                case 90:
                    MoveForward();
                    break;
                case -180:
                    MoveRight();
                    break;
            }
        }

        /// <summary>
        /// Maps a screen-right press to y + 1 for every facing except 90, which would be a step
        /// back.
        /// </summary>
        public void GoRight()
        {
            var angle = Angle((int)cody.transform.localEulerAngles.z);
            switch (angle)
            {
                case 0:
                    MoveRight();
                    break;
                case -90:
                    MoveForward();
                    break;
                case -180:
                    MoveLeft();
                    break;
            }
        }

        /// <summary>
        /// Maps a screen-down press to x + 1 for every facing except 0, which would be a step back.
        /// </summary>
        public void GoDown()
        {
            var angle = Angle((int)cody.transform.localEulerAngles.z);
            switch (angle)
            {
                case 90:
                    MoveLeft();
                    break;
                case -90:
                    MoveRight();
                    break;
                case -180:
                    MoveForward();
                    break;
            }
        }

        bool isMoving;
        /// <summary>
        /// Steps one cell in the facing direction without turning. After half a second it runs
        /// CheckItemCell, while the one-second move tween may still be running. The isMoving flag
        /// is not cleared here; it stays set until ShowEnableDirection, HideConfirm or OutOfCave
        /// runs.
        /// </summary>
        public async void MoveForward()
        {
            if (isMoving)
                return;

            isMoving = true;

            // Removing Back for the duration of the step stops a cancel press from opening the
            // confirm panel mid-move. ShowEnableDirection adds it back.
            UISystem.CancelEvent -= Back;
            codyExitButton.gameObject.SetActive(false);
            HideMainPlayerDirection();
            var angle = Angle((int)cody.transform.localEulerAngles.z);
            switch (angle)
            {
                case 0:
                    // Each bounds check leaves currentCell unchanged at the grid edge. In normal
                    // play BlockDirection has already hidden the button for that direction.
                    if (currentCell.x - 1 < 0)
                        break;
                    targetCell = new Vector2Int(currentCell.x - 1, currentCell.y);
                    // currentCell is updated before the tween, so later logic already treats cody
                    // as being on the target cell.
                    currentCell = targetCell;
                    CodyMove(cells[targetCell.x, targetCell.y].transform.localPosition);

                    break;
                case 90:
                    if (currentCell.y - 1 < 0)
                        break;
                    targetCell = new Vector2Int(currentCell.x, currentCell.y - 1);
                    currentCell = targetCell;
                    CodyMove(cells[targetCell.x, targetCell.y].transform.localPosition);
                    break;
                case -90:
                    if (currentCell.y + 1 > map.Size - 1)
                        break;
                    targetCell = new Vector2Int(currentCell.x, currentCell.y + 1);
                    currentCell = targetCell;
                    CodyMove(cells[targetCell.x, targetCell.y].transform.localPosition);
                    break;
                case -180:
                    if (currentCell.x + 1 > map.Size - 1)
                        break;
                    targetCell = new Vector2Int(currentCell.x + 1, currentCell.y);
                    currentCell = targetCell;
                    CodyMove(cells[targetCell.x, targetCell.y].transform.localPosition);
                    break;
            }

            // The wait is a real-time delay, independent of the tween, and the continuation runs
            // CheckItemCell on the same grid state.
            await System.Threading.Tasks.Task.Delay(500);

            CheckItemCell();
        }

        /// <summary>
        /// Moves cody over one second on unscaled time and plays the step sound; the rest of the
        /// class never waits on this tween.
        /// </summary>
        void CodyMove(Vector3 pos)
        {
            cody.DOLocalMove(pos, 1).SetUpdate(true);
            SoundService.PlaySFX2D("event:/SFXV2/UI/CodyCave/CodyMove");
        }

        /// <summary>
        /// Normalises a 0 to 359 Euler angle into the range the switches use. 270 becomes -90, 180
        /// becomes -180, and 0 and 90 stay as they are. Other values pass through and match no
        /// switch case.
        /// </summary>
        int Angle(int value)
        {
            if (value >= 180)
            {
                return value - 360;
            }
            else if (value < -180)
            {
                return value + 360;
            }
            else
            {
                return value;
            }
        }


        /// <summary>
        /// Opens the leave confirmation by scaling the warning panel up. It moves submit and cancel
        /// to OnClose and HideConfirm, and removes movement input so cody cannot move while the
        /// panel is shown.
        /// </summary>
        void ShowConfirm()
        {
            UnRigisterInput();
            warningPanel.localScale = Vector3.one;
            UISystem.SubmitEvent += OnClose;
            UISystem.CancelEvent += HideConfirm;
            UISystem.CancelEvent -= Back;
            codyExitButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Undoes ShowConfirm: it restores movement input, recomputes the open directions and
        /// clears isMoving, so Back works again.
        /// </summary>
        public void HideConfirm()
        {
            RigisterInput();
            OpenDirection();
            isMoving = false;
            warningPanel.localScale = Vector3.zero;
            UISystem.SubmitEvent -= OnClose;
            UISystem.CancelEvent -= HideConfirm;
            // The remove-then-add pair cancels out the Back subscription OpenDirection may have
            // just added, so this method itself adds Back only once.
            UISystem.CancelEvent -= Back;
            UISystem.CancelEvent += Back;
            codyExitButton.gameObject.SetActive(true);
        }

        /// <summary>
        /// Hooks the four buttons and stick navigation to the screen-direction handlers. Whether a
        /// press acts still depends on the button being active.
        /// </summary>
        void RigisterInput()
        {
            WorldService.GetMainPlayerType();
            UISystem.NavigateBtnEvent += CodyNavigateBtnEvent;
            codyForward.onClick.AddListener(GoUp);
            codyLeft.onClick.AddListener(GoLeft);
            codyRight.onClick.AddListener(GoRight);
            codyDown.onClick.AddListener(GoDown);
        }

        void UnRigisterInput()
        {
            UISystem.NavigateBtnEvent -= CodyNavigateBtnEvent;
            // RemoveAllListeners drops only listeners added at runtime; listeners set on the
            // Button in the inspector remain.
            codyForward.onClick.RemoveAllListeners();
            codyLeft.onClick.RemoveAllListeners();
            codyRight.onClick.RemoveAllListeners();
            codyDown.onClick.RemoveAllListeners();
        }


        /// <summary>
        /// Turns a stick vector into at most one screen direction. One axis must exceed 0.2 while
        /// the other stays within 0.2. For example, (0.5, 0.1) is right, (0.1, -0.6) is down, and
        /// (0.5, 0.5) is ignored as a diagonal.
        /// </summary>
        void CodyNavigateBtnEvent(Vector2 value)
        {
            bool up = value.y > 0.2f && Mathf.Abs(value.x) <= 0.2f;
            bool left = value.x < -0.2f && Mathf.Abs(value.y) <= 0.2f;
            bool right = value.x > 0.2f && Mathf.Abs(value.y) <= 0.2f;
            bool down = value.y < -0.2f && Mathf.Abs(value.x) <= 0.2f;
            if (up)
            {
                // Checking activeSelf makes the stick obey the same hidden and blocked state as
                // the buttons.
                if (codyForward.gameObject.activeSelf)
                    GoUp();
            }
            else if (left)
            {
                if (codyLeft.gameObject.activeSelf)
                    GoLeft();
            }
            else if (right)
            {
                if (codyRight.gameObject.activeSelf)
                    GoRight();
            }
            else if (down)
            {
                if (codyDown.gameObject.activeSelf)
                    GoDown();
            }
        }

        /// <summary>
        /// Turns cody a quarter turn clockwise, then steps one cell. The zero-duration rotate
        /// completes at once, and its OnComplete starts the move. CheckItemCell runs after a full
        /// second, matching the move tween's length.
        /// </summary>
        public async void MoveRight()
        {
            if (isMoving)
                return;

            isMoving = true;

            UISystem.CancelEvent -= Back;
            codyExitButton.gameObject.SetActive(false);
            HideMainPlayerDirection();
            var angle = Angle((int)cody.transform.localEulerAngles.z);
            switch (angle)
            {
                case 0:
                    if (currentCell.y + 1 > map.Size - 1)
                        break;
                    targetCell = new Vector2Int(currentCell.x, currentCell.y + 1);
                    currentCell = targetCell;
                    // A zero-length rotation still goes through DOTween, so the move is chained in
                    // OnComplete instead of being called straight after.
                    cody.DOLocalRotate(new Vector3(0, 0, -90), 0f).SetUpdate(true).OnComplete(() =>
                    {
                        CodyMove(cells[targetCell.x, targetCell.y].transform.localPosition);
                    });
                    break;
                case 90:
                    if (currentCell.x - 1 < 0)
                        break;

                    targetCell = new Vector2Int(currentCell.x - 1, currentCell.y);
                    currentCell = targetCell;
                    cody.DOLocalRotate(new Vector3(0, 0, 0), 0f).SetUpdate(true).OnComplete(() =>
                    {
                        CodyMove(cells[targetCell.x, targetCell.y].transform.localPosition);
                    });
                    break;

                case -90:
                    if (currentCell.x + 1 > map.Size - 1)
                        break;
                    targetCell = new Vector2Int(currentCell.x + 1, currentCell.y);
                    currentCell = targetCell;
                    cody.DOLocalRotate(new Vector3(0, 0, -180), 0f).SetUpdate(true).OnComplete(() =>
                    {
                        CodyMove(cells[targetCell.x, targetCell.y].transform.localPosition);
                    });
                    break;
                case -180:
                    if (currentCell.y - 1 < 0)
                        break;
                    targetCell = new Vector2Int(currentCell.x, currentCell.y - 1);
                    currentCell = targetCell;
                    cody.DOLocalRotate(new Vector3(0, 0, -270), 0f).SetUpdate(true).OnComplete(() =>
                    {
                        CodyMove(cells[targetCell.x, targetCell.y].transform.localPosition);
                    });
                    break;
            }
            // Waits the whole second here, unlike the half-second wait in MoveForward.
            await System.Threading.Tasks.Task.Delay(1000);

            CheckItemCell();
        }

        /// <summary>
        /// Mirror of MoveRight with a quarter turn the other way. Facing 90 it rotates to 180,
        /// which Angle later reads as -180, and steps to x + 1.
        /// </summary>
        public async void MoveLeft()
        {
            if (isMoving)
                return;

            isMoving = true;

            UISystem.CancelEvent -= Back;
            codyExitButton.gameObject.SetActive(false);
            HideMainPlayerDirection();
            var angle = Angle((int)cody.transform.localEulerAngles.z);
            switch (angle)
            {
                case 0:
                    if (currentCell.y - 1 < 0)
                        break;
                    targetCell = new Vector2Int(currentCell.x, currentCell.y - 1);
                    currentCell = targetCell;
                    cody.DOLocalRotate(new Vector3(0, 0, 90), 0f).SetUpdate(true).OnComplete(() =>
                    {
                        CodyMove(cells[targetCell.x, targetCell.y].transform.localPosition);
                    });
                    break;
                case 90:
                    if (currentCell.x + 1 > map.Size - 1)
                        break;

                    targetCell = new Vector2Int(currentCell.x + 1, currentCell.y);
                    currentCell = targetCell;
                    // Rotating to 180 yields a stored z of 180, which Angle reports as -180, the
                    // facing the other methods expect for x + 1.
                    cody.DOLocalRotate(new Vector3(0, 0, 180), 0f).SetUpdate(true).OnComplete(() =>
                    {
                        CodyMove(cells[targetCell.x, targetCell.y].transform.localPosition);
                    });
                    break;

                case -90:
                    if (currentCell.x - 1 < 0)
                        break;
                    targetCell = new Vector2Int(currentCell.x - 1, currentCell.y);
                    currentCell = targetCell;
                    cody.DOLocalRotate(new Vector3(0, 0, 0), 0f).SetUpdate(true).OnComplete(() =>
                    {
                        CodyMove(cells[targetCell.x, targetCell.y].transform.localPosition);
                    });
                    break;
                case -180:
                    if (currentCell.y + 1 > map.Size - 1)
                        break;
                    targetCell = new Vector2Int(currentCell.x, currentCell.y + 1);
                    currentCell = targetCell;
                    cody.DOLocalRotate(new Vector3(0, 0, -90), 0f).SetUpdate(true).OnComplete(() =>
                    {
                        CodyMove(cells[targetCell.x, targetCell.y].transform.localPosition);
                    });
                    break;
            }
            await System.Threading.Tasks.Task.Delay(1000);

            CheckItemCell();
        }

        /// <summary>
        /// Hides all four direction buttons; ShowEnableDirection shows them again according to the
        /// block flags.
        /// </summary>
        void HideMainPlayerDirection()
        {
            codyForward.gameObject.SetActive(false);
            codyRight.gameObject.SetActive(false);
            codyLeft.gameObject.SetActive(false);
            codyDown.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows the player area, waits briefly, then places cody on the start cell. The cell
        /// position is read only after the area is active and the delay has passed.
        /// </summary>
        public async void StartDiscover()
        {
            playerArea.gameObject.SetActive(true);
            // A real-time delay of 10 ms, not a frame wait.
            await System.Threading.Tasks.Task.Delay(10);
            cody.localPosition = cells[currentCell.x, currentCell.y].transform.localPosition;
            ShowEnableDirection();
        }

        /// <summary>
        /// Only changes the conversation node; it does not touch pressure or close the dialog.
        /// </summary>
        public void ShowPressureConversation()
        {
            yarnConversation.JumpToNode("FullPressure");
        }

        /// <summary>
        /// Ignored while a step is in progress, so the confirm panel cannot open during a move.
        /// </summary>
        public void Back()
        {
            if (isMoving)
                return;

            ShowConfirm();
        }

        /// <summary>
        /// For the current facing, blocks the screen direction behind cody outright. Each other
        /// direction is blocked when it is off the grid or leads to a passed cell. Facing 0 at (4,
        /// 2) in a 5-size grid, down is blocked, and forward checks cell (3, 2).
        /// </summary>
        public void BlockDirection()
        {
            var angle = Angle((int)cody.transform.localEulerAngles.z);
            switch (angle)
            {
                case 0:
                    // Down is behind cody when facing 0, so stepping straight back is never
                    // offered.
                    blockDown = true;
                    if (currentCell.x == 0 || cells[currentCell.x - 1, currentCell.y].isPassed)
                    {
                        blockForward = true;
                    }
                    else
                    {
                        blockForward = false;
                    }

                    if (currentCell.y == map.Size - 1 || cells[currentCell.x, currentCell.y + 1].isPassed)
                    {
                        blockRight = true;
                    }
                    else
                    {
                        blockRight = false;
                    }

                    if (currentCell.y == 0 || cells[currentCell.x, currentCell.y - 1].isPassed)
                    {
                        blockLeft = true;
                    }
                    else
                    {
                        blockLeft = false;
                    }


                    break;
                case 90:
                    blockRight = true;
                    if (currentCell.x == 0 || cells[currentCell.x - 1, currentCell.y].isPassed)
                    {
                        blockForward = true;
                    }
                    else
                    {
                        blockForward = false;
                    }

                    if (currentCell.y == 0 || cells[currentCell.x, currentCell.y - 1].isPassed)
                    {
                        blockLeft = true;
                    }
                    else
                    {
                        blockLeft = false;
                    }

                    if (currentCell.x == map.Size - 1 || cells[currentCell.x + 1, currentCell.y].isPassed)
                    {
                        blockDown = true;
                    }
                    else
                    {
                        blockDown = false;
                    }
                    break;

                case -90:
                    blockLeft = true;
                    if (currentCell.x == 0 || cells[currentCell.x - 1, currentCell.y].isPassed)
                    {
                        blockForward = true;
                    }
                    else
                    {
                        blockForward = false;
                    }

                    if (currentCell.y == map.Size - 1 || cells[currentCell.x, currentCell.y + 1].isPassed)
                    {
                        blockRight = true;
                    }
                    else
                    {
                        blockRight = false;
                    }

                    if (currentCell.x == map.Size - 1 || cells[currentCell.x + 1, currentCell.y].isPassed)
                    {
                        blockDown = true;
                    }
                    else
                    {
                        blockDown = false;
                    }
                    break;

                case -180:
                    blockForward = true;

                    if (currentCell.x == map.Size - 1 || cells[currentCell.x + 1, currentCell.y].isPassed)
                    {
                        blockDown = true;
                    }
                    else
                    {
                        blockDown = false;
                    }

                    if (currentCell.y == map.Size - 1 || cells[currentCell.x, currentCell.y + 1].isPassed)
                    {
                        blockRight = true;
                    }
                    else
                    {
                        blockRight = false;
                    }

                    if (currentCell.y == 0 || cells[currentCell.x, currentCell.y - 1].isPassed)
                    {
                        blockLeft = true;
                    }
                    else
                    {
                        blockLeft = false;
                    }
                    break;
            }

        }



        /// <summary>
        /// Recomputes blocks for the current cell, brings cody back into view and shows the allowed
        /// buttons. This is the step that makes movement possible again after a cell result.
        /// </summary>
        public void OpenDirection()
        {
            BlockDirection();

            cody.gameObject.SetActive(true);
            ShowEnableDirection();
            yarnConversation.HalfHideConversation();
        }

        /// <summary>
        /// Clears isMoving before the player-type check, so even when the method returns early,
        /// later moves are no longer refused.
        /// </summary>
        void ShowEnableDirection()
        {
            isMoving = false;
            MemberType mainPlayerType = WorldService.GetMainPlayerType();
            // Only Cody and Profi get direction buttons and the Back handler; for any other type
            // the method stops after clearing isMoving.
            switch (mainPlayerType)
            {
                default:
                    return;
                case MemberType.Cody:
                case MemberType.Profi:
                    break;
            }
            // Centres the button group on cody, so the buttons follow it from cell to cell.
            codyDirectionBtn.localPosition = cody.localPosition;

            // Removed again by each move, ShowConfirm and OnClose. Calling this twice with no
            // removal in between would subscribe Back twice.
            UISystem.CancelEvent += Back;
            codyExitButton.gameObject.SetActive(true);
            codyForward.gameObject.SetActive(!blockForward);
            codyRight.gameObject.SetActive(!blockRight);
            codyLeft.gameObject.SetActive(!blockLeft);
            codyDown.gameObject.SetActive(!blockDown);
        }

        /// <summary>
        /// Runs after every step. It settles the previous and current cells and adds pressure, then
        /// either rolls for an item or applies the pressure-limit loss and closes.
        /// </summary>
        void CheckItemCell()
        {
            // Passed cells are what BlockDirection checks, so a cell cannot be re-entered once
            // cody leaves it.
            cells[lastCell.x, lastCell.y].Passed();
            var Cell = cells[currentCell.x, currentCell.y];
            Cell.CodyStand();
            lastCell = currentCell;
            // Unity's integer Range excludes its maximum, so a cell with min 2 and max 5 adds 2, 3
            // or 4. Equal bounds return the minimum.
            int pressure = UnityEngine.Random.Range(Cell.minPressure, Cell.maxPressure);
            IncreasePressure(pressure);

            // The test runs after the increase, so the step that reaches the limit takes the loss
            // branch.
            if (CheckPressure())
            {
                // A drop rate of 0.3 succeeds when the roll falls below 0.3, which happens about
                // 30% of the time.
                if (UnityEngine.Random.Range(0f, 1f) < Cell.dropRate)
                {
                    cody.gameObject.SetActive(false);
                    SoundService.PlaySFX2D("event:/SFXV2/UI/CodyCave/Found");
                    // Cody is hidden here until OpenDirection shows it again. The second callback
                    // records the found item, one unit per success.
                    Cell.OpenBox(itemRoot.position, () =>
                    {
                        yarnConversation.JumpToNode("NewStorageTile");

                        if (WorldService.GetMainPlayerType() == MemberType.Profi)
                        {
                            yarnConversation.Animator.Play("DialogAnim_YarnC_SwitchToLeft");
                        }
                        else if (WorldService.GetMainPlayerType() == MemberType.Cody)
                        {
                            yarnConversation.Animator.Play("DialogAnim_YarnC_SwitchToRight");
                        }
                    }, () =>
                    {
                        // For an item already collected, this finds its list entry and bumps it by
                        // one. The dictionary then copies the entry's displayed count instead of
                        // incrementing its own.
                        if (gatheredItemList.ContainsKey(Cell.item.itemId))
                        {

                            var gatheredItems = itemRoot.GetComponentsInChildren<GatheredItem>();
                            for (int i = 0; i < gatheredItems.Length; i++)
                            {
                                if (gatheredItems[i].itemId == Cell.item.itemId)
                                {
                                    gatheredItems[i].ChangeCount(1);
                                    // The return leaves the loop once the matching entry has been
                                    // updated; if no entry matches, the dictionary is left as it
                                    // was.
                                    gatheredItemList[Cell.item.itemId] = gatheredItems[i].itemCount;
                                    return;
                                }
                            }
                        }
                        else
                        {
                            gatheredItemList.Add(Cell.item.itemId, 1);
                            Instantiate(itemPrefab, itemRoot).GetComponent<GatheredItem>().SetItem(Cell.item.itemId, 1);
                        }
                    });
                }
                else
                {
                    yarnConversation.JumpToNode("NewEmptyTile");
                    SoundService.PlaySFX2D("event:/SFXV2/UI/CodyCave/NoGains");
                    if (WorldService.GetMainPlayerType() == MemberType.Profi)
                    {
                        yarnConversation.Animator.Play("DialogAnim_YarnC_SwitchToLeft");
                    }
                    else if (WorldService.GetMainPlayerType() == MemberType.Cody)
                    {
                        yarnConversation.Animator.Play("DialogAnim_YarnC_SwitchToRight");
                    }

                }
            }
            else
            {
                // Sums the counts across all item ids, so two of one item and three of another
                // give five.
                int allItemCount = 0;
                foreach (var itemCount in gatheredItemList.Values)
                {
                    allItemCount += itemCount;
                }

                // Integer division rounds down: five items lose two, and a single item loses none.
                int needHalf = allItemCount / 2;

                for (int i = 0; i < needHalf; i++)
                {
                    // Keys are re-read each pass, because a count reaching zero removes its key.
                    // Every key is equally likely regardless of its count.
                    string[] keys = gatheredItemList.Keys.ToArray();
                    int lostItem = UnityEngine.Random.Range(0, keys.Length);
                    gatheredItemList[keys[lostItem]] -= 1;
                    if (gatheredItemList[keys[lostItem]] == 0)
                    {
                        gatheredItemList.Remove(keys[lostItem]);
                    }
                }
                // The loss only reduces the dictionary; OnClose then pays out what remains.
                OnClose();
            }
        }

        /// <summary>
        /// Finds the first flashlight in the common inventory that has endurance left and shows its
        /// panel. With none found, it clears haveTorch and hides the panel.
        /// </summary>
        void CheckTorch()
        {
            foreach (var itemRef in InventoryService.CommonInventory.GetAllItemReference())
            {
                if (itemRef.ItemId == "Item_Tools_Flashlight_T01")
                {
                    if (itemRef.Endurance > 0)
                    {
                        haveTorch = true;
                        torch = itemRef;
                        TorchEnduance = itemRef.Endurance;
                        torchPanel.gameObject.SetActive(true);
                        return;
                    }
                }
            }
            haveTorch = false;
            torchPanel.gameObject.SetActive(false);
        }

        void IncreasePressure(int pressure)
        {
            CodyPressure += pressure;
            SoundService.PlaySFX2D("event:/SFXV2/UI/CodyCave/PressureUp");
        }

        /// <summary>
        /// Returns false without changes when there is no torch or no endurance. Otherwise it
        /// spends one endurance on both the counter and the inventory item. It then lights the
        /// in-bounds neighbours to the front and both sides of cody, leaving the one behind unlit.
        /// </summary>
        bool TorchLightCell()
        {
            if (!haveTorch || TorchEnduance < 1)
                return false;

            var angle = Angle((int)cody.transform.localEulerAngles.z);
            // This goes through the property, so the panel text and animation update along with
            // the item change on the next line.
            TorchEnduance -= 1;
            torch.ChangeEndurance(-1);
            // Facing 0 lights (x, y + 1), (x - 1, y) and (x, y - 1); the other cases rotate the
            // same pattern.
            switch (angle)
            {
                case 0:
                    if (currentCell.y + 1 <= map.Size - 1)
                    {
                        cells[currentCell.x, currentCell.y + 1].Lighted();
                    }
                    if (currentCell.x - 1 >= 0)
                    {
                        cells[currentCell.x - 1, currentCell.y].Lighted();
                    }
                    if (currentCell.y - 1 >= 0)
                    {
                        cells[currentCell.x, currentCell.y - 1].Lighted();
                    }
                    break;

                case 90:
                    if (currentCell.x - 1 >= 0)
                    {
                        cells[currentCell.x - 1, currentCell.y].Lighted();
                    }
                    if (currentCell.x + 1 <= map.Size - 1)
                    {
                        cells[currentCell.x + 1, currentCell.y].Lighted();
                    }
                    if (currentCell.y - 1 >= 0)
                    {
                        cells[currentCell.x, currentCell.y - 1].Lighted();
                    }
                    break;

                case -90:
                    if (currentCell.x - 1 >= 0)
                    {
                        cells[currentCell.x - 1, currentCell.y].Lighted();
                    }
                    if (currentCell.x + 1 <= map.Size - 1)
                    {
                        cells[currentCell.x + 1, currentCell.y].Lighted();
                    }
                    if (currentCell.y + 1 <= map.Size - 1)
                    {
                        cells[currentCell.x, currentCell.y + 1].Lighted();
                    }
                    break;

                case -180:
                    if (currentCell.y - 1 >= 0)
                    {
                        cells[currentCell.x, currentCell.y - 1].Lighted();
                    }
                    if (currentCell.x + 1 <= map.Size - 1)
                    {
                        cells[currentCell.x + 1, currentCell.y].Lighted();
                    }
                    if (currentCell.y + 1 <= map.Size - 1)
                    {
                        cells[currentCell.x, currentCell.y + 1].Lighted();
                    }
                    break;
            }

            return true;
        }

        /// <summary>
        /// Clears the light state on every cell of the grid; it needs cells to be non-null, so it
        /// cannot run after OutOfCave.
        /// </summary>
        void TurnOffAllLight()
        {
            for (int i = 0; i < map.Size; i++)
            {
                for (int j = 0; j < map.Size; j++)
                {
                    cells[i, j].OffLight();
                }
            }
        }

        /// <summary>
        /// Pressure equal to the limit already counts as over, so a limit of 100 fails at exactly
        /// 100.
        /// </summary>
        bool CheckPressure()
        {
            if (CodyPressure < codyPressureUpperLimit)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Ends the session: it plays the quit node, removes movement and all three UI event
        /// handlers, and pays out gathered items. Hiding the dialog itself waits for the
        /// conversation to close.
        /// </summary>
        public void OnClose()
        {
            yarnConversation.JumpToNode("Quit");
            UnRigisterInput();
            yarnConversation.Animator.Play("DialogAnim_YarnC_SwitchToLeft");
            // The dialog is hidden only after the conversation closes, which then triggers
            // OnDisable's cleanup of spawned objects.
            yarnConversation.SetActionAfterClose(() =>
            {
                GameUI.Instance.Dialog.Hide("Dialog_ExploreHole");
            });
            warningPanel.localScale = Vector3.zero;
            UISystem.SubmitEvent -= OnClose;
            UISystem.CancelEvent -= HideConfirm;
            UISystem.CancelEvent -= Back;

            // Runs straight away, so items are paid out before the dialog is hidden.
            OutOfCave();
        }

        /// <summary>
        /// Gives each gathered stack to the main player, drops the excess beside the player,
        /// applies the pressure penalty and clears session state.
        /// </summary>
        void OutOfCave()
        {
            isMoving = false;
            foreach (var item in gatheredItemList)
            {
                ItemInfo itemInfo = ItemService.CreateItemInfo(item.Key, item.Value);
                IPlayer mainPlayer = CharacterService.GetMainPlayer();
                // Read before the player receives the items, so it reflects the room available at
                // the start.
                var canReceive = InventoryService.GetCanReceiveItemCount(item.Key);
                mainPlayer.ReceiveItemAsMuchAsPossible(itemInfo, out var leftItem);
                var player = CharacterService.GetMainPlayer();
                // With seven collected and room for four, the player keeps four, and three are
                // dropped at the player's position.
                if (item.Value > canReceive)
                    ItemService.DropItem(ItemService.CreateItemInfo(item.Key, item.Value - canReceive), player.Position, true);
            }
            // Only a session that ended at or over the limit adds to the pressure attribute; the
            // amount added is the full limit, not the accumulated value.
            if (CodyPressure >= codyPressureUpperLimit)
            {
                CodyService.AddAttributeValue("Pressure", codyPressureUpperLimit);
            }

            gatheredItemList.Clear();
            // After this, any grid method that indexes cells will fail until OnReceiveData builds
            // a new grid.
            cells = null;
        }
    }
}
