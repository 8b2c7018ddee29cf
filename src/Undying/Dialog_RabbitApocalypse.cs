/*
 * Runs a small arcade minigame inside a UI dialog, in which a farmer swings an attack box in one
 * of four directions at enemies spawned from generation points. OnReciveData starts a round: it
 * resets the score, enemy pools, bombs and wave timers, subscribes to input, and hands 2D physics
 * to script control. Update then steps physics by hand and runs the wave timer, enemy spawning and
 * attack timing each frame, all on unscaled time. Holding a navigation direction charges a swing
 * and releasing it fires. Submit drops a bomb during play; after GameOver it stores the high score
 * and closes the dialog. Enemies are pooled in two stacks keyed by their Index and tracked in
 * list_enemy while live.
 */
using BehaviorDesigner.Runtime;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Undying.Actor;
using Undying.MiniGame.RabbitApocalypse;
using Undying.Service;
using Undying.Sound;
using Undying.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using PublicSaveService = Undying.Save.PublicSaveService;

namespace Undying
{
    /// <summary>
    /// Registered as an input-device listener from OnReciveData until OnDisable, so the game-over
    /// prompt can follow the active controller.
    /// </summary>
    public class Dialog_RabbitApocalypse : MonoBehaviour, IInputDeviceChangeListener
    {
        /// <summary>
        /// Cast from the first data argument. It picks which saved high score OnSubmit updates, and
        /// only DefenceRabbit uses a bomb on Submit.
        /// </summary>
        public enum MiniGameName
        {
            Default = 0,
            DefenceRabbit = 1,
            SuperBombFarmer = 2,
            GunRabbit = 3,
        }
        public MiniGameName gameName;

        /// <summary>
        /// Activated by AtkUp and hidden by EndAtk; OnUpdatePlayer reads its ColEnable flag to time
        /// the live swing.
        /// </summary>
        [SerializeField] Undying.MiniGame.RabbitApocalypse.RA_AttackBoxCtrl AtkBox;
        /// <summary>
        /// Shared by two phases: it counts down the charge time while a direction is held, then the
        /// swing duration after AtkUp resets it to time_atk.
        /// </summary>
        float timeCount_atk;

        [SerializeField] InputActionProperty pauseAction;

        [Header("Setting")]
        [Range(0, 1f)]
        [SerializeField] float time_atk = 0.2f;
        [Range(1, 200f)]
        [SerializeField] float range_atk = 1f;
        [Range(0.1f, 1f)]
        [SerializeField] float timeCharge_atk = 1f;
        /// <summary>
        /// Damage handed to AtkUp on release: 1 normally, 2 once the charge time has run out.
        /// </summary>
        int tempAtk = 1;

        [Header("Atk")]
        bool _pressAtk = false;
        /// <summary>
        /// Rotation code from GetInput, kept so AtkUp can turn the box to 90 * temp_Z on release.
        /// </summary>
        float temp_Z = 0f;
        /// <summary>
        /// Used as an index into the sprite arrays and atkpos, so those arrays must be ordered by
        /// InputDirection values.
        /// </summary>
        private InputDirection _tempInputDirection = InputDirection.Stop;
        [Header("Charge")]
        [Range(0.1f, 1f)]
        [SerializeField] float timer_chargeFlash = 0.2f;
        float count_chargeFlash = 0f;
        [Header("Farmer")]
        [SerializeField] public Transform farmer;
        [Header("Sprite")]
        [SerializeField] Image image_farmer;
        [SerializeField] Sprite[] sp_Idle;
        [SerializeField] Sprite[] sp_Charge;
        [SerializeField] Sprite[] sp_Atk;
        [SerializeField] Sprite[] sp_Charged;
        [Header("AtkPos")]
        [SerializeField] RectTransform[] atkpos;

        [Header("UI")]
        [SerializeField] Text text_Count;
        [SerializeField] Text text_HighScore;
        [SerializeField] GameObject gameObject_GameOver;
        [SerializeField] Text text_GameOver;
        [SerializeField] GameObject pausePanel;
        /// <summary>
        /// Score for the current round; reset to zero in GameOver.
        /// </summary>
        int count_enemyDown;
        /// <summary>
        /// Loaded from the save at round start and raised live whenever the score passes it.
        /// </summary>
        int count_highScore;

        [Header("Bomb")]
        [SerializeField] Transform root_Bomb;
        [SerializeField] public Transform root_ExplodeBomb;
        [SerializeField] GameObject prefab_Bomb;
        [SerializeField] GameObject prefab_ExplodeBomb;
        /// <summary>
        /// Bomb icons under root_Bomb; CreateBomb caps it at three.
        /// </summary>
        Stack<GameObject> stackBomb = new Stack<GameObject>();
        [SerializeField] Animator bomb_animator;

        [Header("Enemy")]
        [SerializeField] RA_EnemyGenPoint[] genPoints;
        [SerializeField] RA_EnemyCtrl[] prefab_enemy;
        [SerializeField] Transform stackRoot;
        /// <summary>
        /// Pool for enemies whose Index is 0; enemyStacks_2 takes every other Index.
        /// </summary>
        Stack<RA_EnemyCtrl> enemyStacks_1 = new Stack<RA_EnemyCtrl>();
        Stack<RA_EnemyCtrl> enemyStacks_2 = new Stack<RA_EnemyCtrl>();
        public Queue bullets = new Queue();
        List<RA_EnemyCtrl> list_enemy = new List<RA_EnemyCtrl>();
        /// <summary>
        /// Derived as waveTime / enemyCount; a 30 s wave with 15 enemies spawns one every 2 s.
        /// </summary>
        float interval_spawnEnemy = 1f;
        float genEnemy_timeCount;
        Vector3 mapDir = Vector3.down;
        bool gameOver = false;

        [Header("WaveData")]
        [SerializeField] RabbitApocalypseData[] waveDatas;
        /// <summary>
        /// One wave: its duration and how many enemies spread evenly across it.
        /// </summary>
        [System.Serializable]
        class RabbitApocalypseData
        {
            public float waveTime;
            public int enemyCount;
        }
        float timeCount_wave;
        int index_wave;

        /// <summary>
        /// Set from the second data argument; false when that argument is null or not a bool.
        /// </summary>
        bool _isArcade = false;
        bool breakedRecord = false;

        bool firing = true;
        private string currentBGM = default;
        private int degreeOfDifficulty = 0;
        private bool rightFire;
        private bool leftFire;

        /// <summary>
        /// Fills the localized game-over prompt with the button label for the given device; an
        /// unlisted device leaves the text as it was. GameOver calls this directly for the current
        /// device.
        /// </summary>
        public void OnSwitchInputDevice(InputDeviceModel curDevice)
        {
            switch (curDevice)
            {
                case InputDeviceModel.Xbox:
                    text_GameOver.text = string.Format(LanguageService.GetTranslation("UI_ArcadeGame_CtrDes_03"), "X");
                    break;
                case InputDeviceModel.Switch:
                    text_GameOver.text = string.Format(LanguageService.GetTranslation("UI_ArcadeGame_CtrDes_03"), "A");
                    break;
                case InputDeviceModel.PS:
                    text_GameOver.text = string.Format(LanguageService.GetTranslation("UI_ArcadeGame_CtrDes_03"), "B");
                    break;
                case InputDeviceModel.Keyboard:
                    text_GameOver.text = string.Format(LanguageService.GetTranslation("UI_ArcadeGame_CtrDes_03"), "F");
                    break;
                default:
                    break;
            }
        }

        public static Dialog_RabbitApocalypse Instance { get; private set; }

        private void Awake()
        {
            // Public static handle, cleared in OnDestroy.
            Instance = this;
            // Makes OnReciveData the dialog's data handler, which is what starts each round.
            this.GetComponent<SF.BaseUI>().AddReciveDataHandler(this.OnReciveData);
            // Lets UIService ask whether the round has ended.
            UIService.CheckArcadeGameOverImpl = this.CheckGameOver;
        }

        private async void OnEnable()
        {
        }

        /// <summary>
        /// Undoes the subscriptions made by OnReciveData and GameOver, returns physics to automatic
        /// Update stepping, and destroys pooled enemies parked under stackRoot and the explosion
        /// effects. The pool stacks keep their references until the next OnReciveData clears them.
        /// </summary>
        private void OnDisable()
        {
            UISystem.NavigatePressReleaseEvent -= OnNavigate_DefenceRabbit;
            UISystem.SubmitEvent -= OnSubmit;
            pauseAction.action.performed -= PauseGame;
            pauseAction.action.Disable();
            Physics2D.simulationMode = SimulationMode2D.Update;
            for (int i = 0; i < stackRoot.childCount; i++)
            {
                Destroy(stackRoot.GetChild(i).gameObject);
            }
            for (int i = 0; i < root_ExplodeBomb.childCount; i++)
            {
                Destroy(root_ExplodeBomb.GetChild(i).gameObject);
            }

            InputService.UnregisterInputDeviceChangeListener(this);
        }

        public bool Paused => isPaused;

        /// <summary>
        /// Stops when the game is over, paused or unfocused. The wave timer runs before spawning,
        /// so a new spawn interval applies to the same frame's spawn check.
        /// </summary>
        void Update()
        {
            if (gameOver) { return; }
            if (isPaused) { return; }
            if (!Application.isFocused) { return; }

            Physics2D.Simulate(Time.unscaledDeltaTime);
            OnUpdate_Wave();
            OnUpdateGenEnemy();
            OnUpdatePlayer();
        }
        /// <summary>
        /// Losing focus pauses and regaining it unpauses, whichever way the pause began.
        /// </summary>
        private void OnApplicationFocus(bool hasFocus)
        {
            SetPause(!hasFocus);
        }

        bool CheckGameOver()
        {
            return gameOver;
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            SetPause(pauseStatus);
        }

        private void OnDestroy()
        {
            Instance = null;
        }

        /// <summary>
        /// args[0] must cast to MiniGameName and args[1] must exist. Setup runs for every game
        /// mode, and the round begins on the next Update once gameOver is false.
        /// </summary>
        private async void OnReciveData(object[] args)
        {
            gameName = (MiniGameName)args[0];

            OnReciveData_DefenceRabbit();

            gameObject_GameOver.SetActive(false);
            text_Count.text = "Score:";
            // Shows the clamped value loaded by OnReciveData_DefenceRabbit.
            text_HighScore.text = string.Format("HighScore:{0}", count_highScore);
            farmer.transform.localPosition = Vector3.zero;
            enemyStacks_1.Clear();
            enemyStacks_2.Clear();
            bullets.Clear();
            list_enemy.Clear();

            index_wave = 0;

            // Needs at least one wave entry and a nonzero enemyCount. Because the spawn countdown
            // starts at 0, an enemy appears on the first running Update.
            timeCount_wave = waveDatas[index_wave].waveTime;
            interval_spawnEnemy = waveDatas[index_wave].waveTime / waveDatas[index_wave].enemyCount;
            genEnemy_timeCount = 0f;
            gameOver = false;
            UISystem.NavigatePressReleaseEvent += OnNavigate_DefenceRabbit;
            breakedRecord = false;
            _isArcade = (args[1] as bool?) ?? false;

            // The pause action, device listener and script-driven physics are set up only after
            // this yield.
            await Task.Yield();
            pauseAction.action.performed += PauseGame;
            pauseAction.action.Enable();

            InputService.RegisterInputDeviceChangeListener(this);

            Physics2D.simulationMode = SimulationMode2D.Script;
        }

        void OnReciveData_DefenceRabbit()
        {
            currentBGM = "event:/BGM/GameEvent/Minigame BGM";
            SoundService.PlaySFXInstance("minigameBGM", currentBGM, transform.position);
            // Clamped to 30..99999, so a saved 12 shows as 30. OnSubmit may later store that 30,
            // since it saves count_highScore and not the score itself.
            count_highScore = Mathf.Clamp(PublicSave.Instance.highScore_RabbitApocalyse, 30, 99999);
            image_farmer.sprite = sp_Idle[0];
            // Starts at 1 because GetComponentsInChildren lists the root's own RectTransform
            // first, and the root must survive.
            for (int i = 1; i < root_ExplodeBomb.GetComponentsInChildren<RectTransform>().Length; i++)
            {
                Destroy(root_ExplodeBomb.GetComponentsInChildren<RectTransform>()[i].gameObject);
            }
            _pressAtk = false;
            farmer.GetComponent<BoxCollider2D>().size = new Vector2(63.4f, 65f);

            foreach (GameObject o in stackBomb)
            {
                Destroy(o);
            }
            stackBomb.Clear();

            // Refills the stock to three bombs; CreateBomb stops at the cap.
            for (int i = 0; i < 3; i++)
            {
                CreateBomb();
            }
        }

        /// <summary>
        /// Ignored while the dialog is hidden, paused or over. A diagonal calls GetInput twice; the
        /// vertical call runs last, so it sets the final direction. A zero vector means release and
        /// fires AtkUp with the current charge damage, even if no charge was started.
        /// </summary>
        private void OnNavigate_DefenceRabbit(Vector2 value)
        {
                if (!GameUI.Instance.Dialog.IsShow(nameof(Dialog_RabbitApocalypse)))
                {
                    return;
                }
                if (isPaused)
                {
                    return;
                }

                if (gameOver)
                {
                    return;
                }
                if (value.x < 0)
                {
                    GetInput(InputDirection.Left);
                }
                else if (value.x > 0)
                {
                    GetInput(InputDirection.Right);
                }
                if (value.y < 0)
                {
                    GetInput(InputDirection.Down);
                }
                else if (value.y > 0)
                {
                    GetInput(InputDirection.Top);
                }

                if (value.x == 0 && value.y == 0)
                {
                    {
                        AtkUp(tempAtk);
                    }
                }
        }

        /// <summary>
        /// Subscribed only in GameOver, so normally it closes a finished round. It writes the
        /// larger of saved and current high score into the slot for gameName. Default updates no
        /// slot but still saves, and the handler is removed before the dialog hides.
        /// </summary>
        private void OnSubmit()
        {
            if (this.gameOver)
            {
                switch (this.gameName)
                {
                    case MiniGameName.DefenceRabbit:
                        if (PublicSave.Instance.highScore_RabbitApocalyse < this.count_highScore)
                        {
                            PublicSave.Instance.highScore_RabbitApocalyse = this.count_highScore;
                        }
                        break;
                    case MiniGameName.SuperBombFarmer:
                        if (PublicSave.Instance.highScore_SuperBombFarmer < this.count_highScore)
                        {
                            PublicSave.Instance.highScore_SuperBombFarmer = this.count_highScore;
                        }
                        break;
                    case MiniGameName.GunRabbit:
                        if (PublicSave.Instance.highScore_GunRabbit < this.count_highScore)
                        {
                            PublicSave.Instance.highScore_GunRabbit = this.count_highScore;
                        }
                        break;
                }
                PublicSaveService.Save();
                UISystem.SubmitEvent -= OnSubmit;
                GameUI.Instance.Dialog.Hide(nameof(Dialog_RabbitApocalypse));
                EventService.Trigger("RabbitGamePlayed");
                SoundConfig.SetPauseBGM(false);
            }
            else
            {
                if (gameName == MiniGameName.DefenceRabbit)
                {
                    UseBomb();
                }
            }
        }

        /// <summary>
        /// tempAtk drops to 1 every held frame and becomes 2 only after the charge countdown ends.
        /// The flash swaps between the charge and charged sprites every timer_chargeFlash seconds,
        /// matching by sprite reference, so any other sprite stops the flash.
        /// </summary>
        void OnUpdatePlayer()
        {
            if (_pressAtk)
            {
                timeCount_atk -= Time.unscaledDeltaTime;
                tempAtk = 1;
                if (timeCount_atk <= 0)
                {
                    count_chargeFlash += Time.unscaledDeltaTime;
                    if (count_chargeFlash > timer_chargeFlash)
                    {
                        count_chargeFlash = 0;
                        if (image_farmer.sprite == sp_Charge[(int)_tempInputDirection])
                        {
                            image_farmer.sprite = sp_Charged[(int)_tempInputDirection];
                        }
                        else if (image_farmer.sprite == sp_Charged[(int)_tempInputDirection])
                        {
                            image_farmer.sprite = sp_Charge[(int)_tempInputDirection];
                        }
                    }
                    else
                    {
                        count_chargeFlash += Time.unscaledDeltaTime;
                    }
                    tempAtk = 2;
                }
            }

            // After AtkUp, timeCount_atk holds the swing time, and EndAtk runs when it reaches
            // zero.
            if (AtkBox.ColEnable)
            {
                timeCount_atk -= Time.unscaledDeltaTime;
                if (timeCount_atk <= 0)
                {
                    EndAtk();
                }
            }
        }

        /// <summary>
        /// Maps a direction to an offset and a rotation code; Top keeps z at 0. StartAtk turns the
        /// box to 90*(z-1) while charging and AtkUp turns it to 90*z, so Right gives -180 then -90.
        /// </summary>
        void GetInput(InputDirection _direction)
        {
            if (!GameUI.Instance.Dialog.IsShow(nameof(Dialog_RabbitApocalypse)))
            {
                return;
            }

            float x = 0;
            float y = 0;
            float z = 0;
            switch (_direction)
            {
                case InputDirection.Top:
                    y = 1;
                    _tempInputDirection = InputDirection.Top;
                    break;
                case InputDirection.Left:
                    x = -1;
                    z = -3;
                    _tempInputDirection = InputDirection.Left;
                    break;
                case InputDirection.Right:
                    x = 1;
                    z = -1;
                    _tempInputDirection = InputDirection.Right;
                    break;
                case InputDirection.Down:
                    y = -1;
                    z = -2;
                    _tempInputDirection = InputDirection.Down;
                    break;
                default:
                    break;
            }
            StartAtk(x, y, z);
        }

        /// <summary>
        /// Public entry that ends the round.
        /// </summary>
        public void OnHit()
        {
            GameOver();
        }

        /// <summary>
        /// Destroys active enemies still parented under the generation points. It runs after
        /// DestroyAllEnemy has moved tracked enemies to stackRoot, so it catches only those left
        /// there.
        /// </summary>
        void ClearEnemy()
        {
            for (int i = 0; i < this.genPoints.Length; i++)
            {
                RA_EnemyCtrl[] enemyCtrlArray = this.genPoints[i].GetComponentsInChildren<RA_EnemyCtrl>();
                foreach (var item in enemyCtrlArray)
                {
                    Destroy(item.gameObject);
                }
            }
        }

        /// <summary>
        /// Submit is hooked here so the next press leaves the game. DestroyAllEnemy pools tracked
        /// enemies before ClearEnemy removes any left under the spawn points.
        /// </summary>
        void GameOver()
        {
            UISystem.SubmitEvent += OnSubmit;

            this.OnSwitchInputDevice(InputService.CurrentInputDevice);
            gameOver = true;
            gameObject_GameOver.SetActive(true);
            DestroyAllEnemy();
            AtkBox.gameObject.SetActive(false);
            count_enemyDown = 0;
            ClearEnemy();
            SoundService.DropSFXInstance("minigameBGM", currentBGM);
            SoundService.PlaySFX2D("event:/SFXV2/Minigame/Gameover");

        }

        /// <summary>
        /// A swing still showing is ended first, so only one attack exists. The box is placed at
        /// the chosen direction's atkpos, and the charge countdown restarts.
        /// </summary>
        void StartAtk(float x, float y, float z)
        {
            if (AtkBox.gameObject.activeSelf)
            {
                EndAtk();
            }

            image_farmer.sprite = sp_Charge[(int)_tempInputDirection];

            temp_Z = z;
            Vector3 temp_pos = new Vector3(x, y, 0) * range_atk;
            AtkBox.transform.position = atkpos[(int)_tempInputDirection].transform.position;
            AtkBox.transform.eulerAngles = new Vector3(0, 0, 90 * (z - 1));
            _pressAtk = true;
            timeCount_atk = timeCharge_atk;
        }

        /// <summary>
        /// Shows the attack sprite, arms the box with the damage and plays a sound matching 1 or 2.
        /// Resetting timeCount_atk hands the countdown over to the swing phase.
        /// </summary>
        void AtkUp(int damage = 1)
        {
            image_farmer.sprite = sp_Atk[(int)_tempInputDirection];

            _pressAtk = false;
            AtkBox.gameObject.SetActive(true);
            AtkBox.SetDamage(damage);
            
            if (damage == 1)
            {
                SoundService.PlaySFX2D("event:/SFXV2/Minigame/Hit");
            }
            else if (damage == 2)
            {
                SoundService.PlaySFX2D("event:/SFXV2/Minigame/PowerHit");
            }

            AtkBox.EnableCol(true);
            AtkBox.transform.eulerAngles = new Vector3(0, 0, 90 * temp_Z);
            timeCount_atk = time_atk;
        }

        /// <summary>
        /// Only InputDirection values below 4 get an idle sprite; any other value keeps the current
        /// sprite.
        /// </summary>
        void EndAtk()
        {
            if ((int)_tempInputDirection < 4)
            {
                image_farmer.sprite = sp_Idle[(int)_tempInputDirection];
            }
            AtkBox.EnableCol(false);
            AtkBox.gameObject.SetActive(false);
        }

        /// <summary>
        /// Ignored after game over. The record sound plays once per round, and every 100th point,
        /// such as 200, tries to add a bomb, which CreateBomb caps at three.
        /// </summary>
        public void CountEnemyDown()
        {
            if (gameOver)
            {
                return;
            }
            count_enemyDown++;
            text_Count.text = "Score: " + count_enemyDown.ToString();
            if (count_enemyDown > count_highScore)
            {
                if (!breakedRecord)
                {
                    SoundService.PlaySFX2D("event:/SFXV2/Minigame/BreakRecord");
                    breakedRecord = true;
                }

                count_highScore = count_enemyDown;
                text_HighScore.text = string.Format("HighScore:{0}", count_highScore);
            }

            if (count_enemyDown % 100 == 0)
            {
                CreateBomb();
            }
        }

        void CreateBomb()
        {
            if (stackBomb.Count >= 3)
            {
                return;
            }
            GameObject bomb = Instantiate(prefab_Bomb, root_Bomb);
            stackBomb.Push(bomb);
        }

        /// <summary>
        /// Does nothing with no bombs left; otherwise it spends one, pools all tracked enemies and
        /// plays the bomb animation.
        /// </summary>
        public void UseBomb()
        {
            if (stackBomb.Count > 0)
            {
                Destroy(stackBomb.Pop().gameObject);
                DestroyAllEnemy();
                bomb_animator.SetTrigger("Trigger");
            }

        }

        /// <summary>
        /// Same clear and animation as UseBomb without spending a bomb.
        /// </summary>
        public void BombBOOM()
        {
            DestroyAllEnemy();
            bomb_animator.SetTrigger("Trigger");
        }

        /// <summary>
        /// Toggles the pause. While paused, physics goes back to automatic Update stepping;
        /// unpausing returns it to Script so Update's manual Simulate drives it.
        /// </summary>
        void PauseGame(InputAction.CallbackContext context)
        {
            if (gameOver)
            {
                return;
            }
            isPaused = !isPaused;
            if (isPaused == false)
            {
                Physics2D.simulationMode = SimulationMode2D.Script;
            }
            else
            {
                Physics2D.simulationMode = SimulationMode2D.Update;
            }

            pausePanel.SetActive(isPaused);
        }

        /// <summary>
        /// Sets the pause state directly; used for focus and application pause, and ignored after
        /// game over.
        /// </summary>
        void SetPause(bool value)
        {
            if (gameOver)
            {
                return;
            }
            isPaused = value;
            if (isPaused == false)
            {
                Physics2D.simulationMode = SimulationMode2D.Script;
            }
            else
            {
                Physics2D.simulationMode = SimulationMode2D.Update;
            }

            pausePanel.SetActive(isPaused);
        }
        private bool isPaused;
        private Vector2 navigationInput;

        /// <summary>
        /// Each spawn resets the countdown to the current wave's interval. Spawned enemies go into
        /// list_enemy so bombs and GameOver can pool them.
        /// </summary>
        void OnUpdateGenEnemy()
        {
            genEnemy_timeCount -= Time.unscaledDeltaTime;
            if (genEnemy_timeCount <= 0)
            {
                RA_EnemyCtrl enemyCtrl = GetRandomGenPoint().SpawnEnemy(GetEnemy(0.7f));
                genEnemy_timeCount = interval_spawnEnemy;
                list_enemy.Add(enemyCtrl);
            }
        }

        RA_EnemyGenPoint GetRandomGenPoint()
        {
            return genPoints[Random.Range(0, genPoints.Length)];
        }

        /// <summary>
        /// Walks backward because ReturnEnemy removes entries from list_enemy; enemies are
        /// deactivated and pooled, not destroyed.
        /// </summary>
        public void DestroyAllEnemy()
        {
            for (int i = list_enemy.Count - 1; i >= 0; i--)
            {
                RA_EnemyCtrl enemyCtrl = list_enemy[i];
                ReturnEnemy(enemyCtrl);
            }
            list_enemy.Clear();
        }

        /// <summary>
        /// A roll at or below rate picks type 0, so 0.7 gives about 70% type 0. A pooled enemy is
        /// reactivated; otherwise a new one is made from prefab_enemy, which needs two entries.
        /// </summary>
        RA_EnemyCtrl GetEnemy(float rate)
        {
            float roll = Random.Range(0f, 1f);
            int index = 0;

            if (roll <= rate)
            {
                index = 0;
            }
            else
            {
                index = 1;
            }

            if (index == 0)
            {
                if (enemyStacks_1.Count > 0)
                {
                    RA_EnemyCtrl o = enemyStacks_1.Pop();
                    o.gameObject.SetActive(true);
                    return o;
                }
            }
            else
            {
                if (enemyStacks_2.Count > 0)
                {
                    RA_EnemyCtrl o = enemyStacks_2.Pop();
                    o.gameObject.SetActive(true);
                    return o;
                }
            }

            return Instantiate(prefab_enemy[index], transform);
        }

        /// <summary>
        /// Hides the enemy, reparents it under stackRoot, stops tracking it, and pushes it onto the
        /// pool matching its Index: 0 goes to enemyStacks_1, anything else to enemyStacks_2.
        /// </summary>
        public void ReturnEnemy(RA_EnemyCtrl enemy)
        {
            int index = enemy.Index;

            if (enemy != null)
            {
                enemy.gameObject.SetActive(false);
                enemy.transform.SetParent(stackRoot);
            }
              
            list_enemy.Remove(enemy);
            if (index == 0)
            {
                enemyStacks_1.Push(enemy);
            }
            else
            {
                enemyStacks_2.Push(enemy);
            }
        }

        /// <summary>
        /// When a wave's time runs out, it moves to the next wave and recomputes the spawn
        /// interval. The index is clamped, so with three waves the third repeats for the rest of
        /// the round.
        /// </summary>
        void OnUpdate_Wave()
        {
            timeCount_wave -= Time.unscaledDeltaTime;
            if (timeCount_wave <= 0)
            {
                index_wave = Mathf.Clamp(index_wave + 1, 0, waveDatas.Length - 1);
                timeCount_wave = waveDatas[index_wave].waveTime;
                interval_spawnEnemy = waveDatas[index_wave].waveTime / waveDatas[index_wave].enemyCount;
            }
        }

    }
}
