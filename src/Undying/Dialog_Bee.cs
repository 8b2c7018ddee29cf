/*
 * Runs a vertical-scrolling shooter minigame inside a UI dialog: the player sprite moves within
 * two marker bounds, two map tiles scroll down and leapfrog, and each tile is restocked with
 * pooled enemies when it wraps to the top. OnReciveData resets a run and hooks input, then
 * switches 2D physics to script mode so Update can step it with unscaled time alongside movement,
 * scrolling and firing. Enemies and bullets come from queues that ReturnEnemy and DestoryBullet
 * refill. A hit ends the run through GameOver, after which submit saves the high score and hides
 * the dialog, and OnDisable undoes the hooks and clears spawned objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Undying.MiniGame.RabbitApocalypse;
using Undying.Service;
using Undying.Sound;
using Undying.UI;

namespace Undying
{
    /// <summary>
    /// OnSwitchInputDevice is called by the input service while this dialog is registered, which is
    /// from the end of OnReciveData until OnDisable.
    /// </summary>
    public class Dialog_Bee : MonoBehaviour, IInputDeviceChangeListener
    {
        [SerializeField] InputActionProperty mouseAction_L;
        [SerializeField] InputActionProperty mouseAction_R;
        [SerializeField] InputActionProperty pauseAction;
        private InputDirection _tempInputDirection = InputDirection.Stop;

        /// <summary>
        /// Pools of inactive enemies, one per prefab type; ReturnEnemy picks the queue from the
        /// enemy's Index, and GetEnemy dequeues from it before falling back to instantiating.
        /// </summary>
        Queue<Bee_EnemyCtrl> enemyStacks_1 = new Queue<Bee_EnemyCtrl>();
        Queue<Bee_EnemyCtrl> enemyStacks_2 = new Queue<Bee_EnemyCtrl>();

        /// <summary>
        /// Bullet GameObjects for reuse; bullets still in flight can also sit in this queue, which
        /// is why IntilizedBullet checks activeSelf before reusing the head.
        /// </summary>
        public Queue bullets = new Queue();
        private float timeCount_atk;
        private int tempAtk = 1;

        [SerializeField]
        public float moveSpeed;
        [SerializeField]
        private float mapMoveSpeed;
        [SerializeField]
        Animator bomb_animator;

        private float temp_Z = 0.0f;
        [Header("Map")]
        [SerializeField]
        public Transform map1 = null;
        [SerializeField]
        public Transform map2 = null;
        [SerializeField] private Transform hidenMap = null;
        /// <summary>
        /// Assigning this restocks a map tile that has just wrapped to the top: its old children
        /// are destroyed, enemies still under it get OnKill, then 3 + difficulty new enemies are
        /// spawned and tracked in list_enemy.
        /// </summary>
        public Transform HidenMap
        {
            get { return hidenMap; }
            set
            {
                hidenMap = value;
                // Destroy takes effect at the end of the frame, so the enemies found on the next
                // line are still the old children.
                for (int i = 0;i<hidenMap.childCount;i++)
                {
                    Destroy(hidenMap.GetChild(i).gameObject);
                }
                var enemys = hidenMap.GetComponentsInChildren<Bee_EnemyCtrl>();
                foreach (var enemy in enemys){
                    enemy.OnKill();
                }
                // Integer division raises difficulty by one per 20 kills: 0 kills gives 1, and 45
                // kills gives 3, which spawns 6 enemies.
                degreeOfDifficulty = 1 + count_enemyDown / 20;
                for (int i = 0;i< 3+degreeOfDifficulty;i++)
                {
                    // The rate passed to GetEnemy is the chance of the first enemy type: at
                    // difficulty 3 it is 0.7, and from difficulty 10 upward it is about zero or
                    // below, so the second type is nearly always chosen.
                    var enemy = hidenMap.GetComponent<Bee_MapCtrl>().GetRandomPoint().SpawnEnemy(GetEnemy(1f - degreeOfDifficulty * 0.1f), degreeOfDifficulty);
                    list_enemy.Add(enemy);
                }
            }
        }
        [Header("Player")]
        [SerializeField]
        public Transform bee = null;
        [SerializeField] private Animator beeAnimator;
        [SerializeField]
        private Transform rightPos = null;
        [SerializeField]
        private Transform leftPos = null;

        [Header("UI")]
        [SerializeField]
        private Text text_Count;
        [SerializeField]
        private Text text_HighScore;
        [SerializeField]
        private GameObject gameObject_GameOver;
        [SerializeField]
        private Text text_GameOver;
        [SerializeField]
        GameObject pausePanel = null;
        /// <summary>
        /// Kills in the current run; drives both the score text and the difficulty.
        /// </summary>
        private int count_enemyDown;
        private int count_highScore;

        /// <summary>
        /// Static access to the live dialog; set in Awake and cleared in OnDestroy.
        /// </summary>
        public static Dialog_Bee Instance
        {
            get;
            private set;
        }

        [Header("Bomb")]
        [SerializeField]
        public Transform root_ExplodeBomb;
        [SerializeField]
        GameObject prefab_NormalBullet = null;
        [SerializeField] private Bee_EnemyCtrl[] prefab_enemy;
        [SerializeField] private Transform stackRoot;
        enum BulletType
        {
            normal,
            shotgun,
        }

        private float genEnemy_timeCount;
        private bool gameOver = false;
        List<Bee_EnemyCtrl> list_enemy=new List<Bee_EnemyCtrl>();
        
        [Header("WaveData")]
        private bool _isArcade;
        
        private bool breakedRecord;
        private string currentBGM;

        [Header("PlayerAttribute")]
        [SerializeField]
        public int bulletDamage;
        [SerializeField]
        public int bulletSpeed;
        [SerializeField]
        public int bulletFrequent = 0;

        [Header("角色移动边界")]
        [SerializeField]
        private Transform LeftTop;
        [SerializeField]
        private Transform RightBottom;
        private int degreeOfDifficulty = 0;

        Vector3 mapDir = Vector3.down;

        /// <summary>
        /// Gates OnUpdate_Fire: cleared when a shot is fired and set again after the shot delay, so
        /// only one shot is pending at a time.
        /// </summary>
        bool firing = true;
        bool rightFire = false;
        bool leftFire = false;
        private bool isPaused;
        
        
        [Serializable]
        class RabbitApocalypseData
        {
            public float waveTime;
            public int enemyCount;
        }

        private Vector2 navigationInput;

        /// <summary>
        /// UIService can ask whether the run is over through CheckGameOver.
        /// </summary>
        void Awake()
        {
            Instance = this;
            GetComponent<SF.BaseUI>().AddReciveDataHandler(OnReciveData);
            UIService.CheckArcadeGameOverImpl = CheckGameOver;
        }

        /// <summary>
        /// Fills the game-over prompt template with the button label for the given device; a device
        /// without a case leaves the text as it was.
        /// </summary>
        public void OnSwitchInputDevice(InputDeviceModel curDevice)
        {
            Debug.Log(LanguageService.GetTranslation("UI_ArcadeGame_CtrDes_03"));
            switch (curDevice)
            {
                case InputDeviceModel.KeyboardAndMouse:
                    text_GameOver.text = string.Format(LanguageService.GetTranslation("UI_ArcadeGame_CtrDes_03"), "X");
                    break;
                case InputDeviceModel.PS4:
                    text_GameOver.text = string.Format(LanguageService.GetTranslation("UI_ArcadeGame_CtrDes_03"), "A");
                    break;
                case InputDeviceModel.SWITCH:
                    text_GameOver.text = string.Format(LanguageService.GetTranslation("UI_ArcadeGame_CtrDes_03"), "B");
                    break;
                case InputDeviceModel.VCI:
                    text_GameOver.text = string.Format(LanguageService.GetTranslation("UI_ArcadeGame_CtrDes_03"), "F");
                    break;
                default: break;
            }
        }
        private async void OnEnable()
        {
        }
        /// <summary>
        /// Reverses every subscription made in OnReciveData and GameOver, hands 2D physics back to
        /// per-frame automatic stepping, and destroys pooled enemies, bullets and map contents.
        /// </summary>
        void OnDisable()
        {
            UISystem.NavigateEvent -= OnNavigate_PlayerMove;
            InputService.PlayerInput.UI.Navigate.canceled -= OnNavigate_PlayerStopMove;
            UISystem.SubmitEvent -= OnSubmit;

            mouseAction_L.action.started -= StartFireL;
            mouseAction_L.action.canceled -= EndFireL;
            mouseAction_R.action.started -= StartFireR;
            mouseAction_R.action.canceled -= EndFireR;
            pauseAction.action.performed -= PauseGame;
            pauseAction.action.Disable();
            mouseAction_L.action.Disable();
            mouseAction_R.action.Disable();
            InputService.UnregisterInputDeviceChangeListener(this);

            Physics2D.simulationMode = SimulationMode2D.Update;

            //銷毀子物件
            for (int i = 0; i < stackRoot.childCount; i++)
            {
                Destroy(stackRoot.GetChild(i).gameObject);
            }
            for (int i = 0; i < root_ExplodeBomb.childCount; i++)
            {
                Destroy(root_ExplodeBomb.GetChild(i).gameObject);
            }
            for (int i = 0; i < map1.childCount; i++)
            {
                Destroy(map1.GetChild(i).gameObject);
            }
            for (int i = 0; i < map2.childCount; i++)
            {
                Destroy(map2.GetChild(i).gameObject);
            }
        }

        public bool Pause => isPaused;

        /// <summary>
        /// The game only advances while the run is live, unpaused and focused; unscaled delta keeps
        /// physics, scrolling and firing going when Time.timeScale is zero.
        /// </summary>
        void Update()
        {
            if (gameOver)
            {
                return;
            }
            if (isPaused)
            {
                return;
            }
            if (!Application.isFocused)
            {
                return;
            }
            Physics2D.Simulate(Time.unscaledDeltaTime);
            OnUpdatePlayerMove();
            OnUpdate_MapMoving();
            OnUpdate_Fire();
        }

        /// <summary>
        /// Losing focus pauses and regaining it unpauses, even if the player had paused by hand.
        /// </summary>
        private void OnApplicationFocus(bool hasFocus)
        {
            SetPause(!hasFocus);
        }

        private bool CheckGameOver()
        {
            return gameOver;
        }
        
        void OnApplicationPause(bool pauseStatus)
        {
            SetPause(pauseStatus);
        }

        private void OnDestroy()
        {
            Instance = null;
        }

        /// <summary>
        /// Starts a fresh run each time the dialog receives data. args must hold at least two
        /// elements; args[1] is read as the arcade flag, and anything that is not a bool counts as
        /// false.
        /// </summary>
        private async void OnReciveData(object[] args)
        {
            OnReciveData_GunRabbit();
            gameObject_GameOver.SetActive(false);
            text_Count.text = "Score:";
            text_HighScore.text = $"HighScore:{count_highScore}";
            bee.transform.localPosition = Vector3.zero;
            enemyStacks_1.Clear();
            enemyStacks_2.Clear();
            bullets.Clear();
            list_enemy.Clear();
            // Player stats are reset to fixed starting values, overriding inspector values.
            moveSpeed = 1.5f;
                bulletDamage = 1;
                bulletSpeed = 3;
                bulletFrequent = 0;
            genEnemy_timeCount = 0;

            gameOver = false;
            UISystem.NavigateEvent += OnNavigate_PlayerMove;
            InputService.PlayerInput.UI.Navigate.canceled += OnNavigate_PlayerStopMove;

            breakedRecord = false;
            _isArcade = (args[1] as bool?) ?? false;
            
            
            // Fire, pause and device hooks are attached only after one yield, so they start on a
            // later frame than the navigation hooks above.
            await Task.Yield();
            
            
            
            

            mouseAction_L.action.started += StartFireL;
            mouseAction_L.action.canceled += EndFireL;
            mouseAction_R.action.started += StartFireR;
            mouseAction_R.action.canceled += EndFireR;
            pauseAction.action.performed += PauseGame;
            pauseAction.action.Enable();
            mouseAction_L.action.Enable();
            mouseAction_R.action.Enable();
            InputService.RegisterInputDeviceChangeListener(this);

            // From here physics only steps when Update calls Physics2D.Simulate.
            Physics2D.simulationMode = SimulationMode2D.Script;
        }
        void OnReciveData_GunRabbit()
        {

            currentBGM = "event:/BGM/GameEvent/Minigame_Gunner";
            SoundService.PlaySFXInstance("minigameBGM", currentBGM, transform.position);
            // The saved high score is clamped to 30..99999, so a saved 12 shows as 30 and a new
            // record needs at least 31 kills.
            count_highScore = Mathf.Clamp(PublicSave.Instance.highScore_GunRabbit,30,99999);
            // Sets the backing field directly, so the setter's restock does not run at start.
            hidenMap = map1;
            degreeOfDifficulty = 0;
            bee.GetComponent<BoxCollider2D>().size = new Vector2(30, 60);
        }

        /// <summary>
        /// Vertical input overrides horizontal in _tempInputDirection, e.g. (0.5, -0.5) gives Down;
        /// movement itself only checks for Stop and uses navigationInput. A zero vector leaves the
        /// direction unchanged.
        /// </summary>
        private void OnNavigate_PlayerMove(Vector2 value)
        {
            if (gameOver)
            {
                return;
            }
                
            if (value.x < 0)
            {
                _tempInputDirection = InputDirection.Left;
            }
            else if (value.x > 0)
            {
                _tempInputDirection = InputDirection.Right;
            }

            if (value.y < 0)
            {
                _tempInputDirection = InputDirection.Down;
            }
            else if (value.y > 0)
            {
                _tempInputDirection = InputDirection.Top;
            }

            navigationInput = value;
        }

        /// <summary>
        /// Cancelling navigation stops movement but leaves navigationInput at its last value.
        /// </summary>
        private void OnNavigate_PlayerStopMove(InputAction.CallbackContext callBackContext)
        {
            _tempInputDirection = InputDirection.Stop;
        }
        private void StartFireL(InputAction.CallbackContext context)
        {
            leftFire = true;
        }
        private void EndFireL(InputAction.CallbackContext context)
        {
            leftFire = false;
        }
        private void StartFireR(InputAction.CallbackContext context)
        {
            rightFire = true;
        }
        private void EndFireR(InputAction.CallbackContext context)
        {
            rightFire = false;
        }
        
        /// <summary>
        /// Toggles pause from the pause action and is ignored after game over. Pausing returns
        /// physics to automatic per-frame simulation, and unpausing gives stepping back to Update.
        /// </summary>
        private void PauseGame(InputAction.CallbackContext context)
        {
            if (gameOver)
            {
                return;
            }

            isPaused = !isPaused;

            if (!isPaused){
                Physics2D.simulationMode = SimulationMode2D.Script;
            }else{
                Physics2D.simulationMode = SimulationMode2D.Update;
            }

            pausePanel.SetActive(isPaused);
        }

        /// <summary>
        /// Sets pause to an explicit value for focus and application-pause events, with the same
        /// physics and panel handling as PauseGame.
        /// </summary>
        private void SetPause(bool value)
        {
            if (gameOver)
            {
                return;
            }
            isPaused = value;

            if (!isPaused) {
                Physics2D.simulationMode = SimulationMode2D.Script;
            }else {
                Physics2D.simulationMode = SimulationMode2D.Update;
            }

            pausePanel.SetActive(isPaused);
        }
        /// <summary>
        /// Moves the bee by navigationInput times moveSpeed each frame, not scaled by frame time,
        /// clamped to the rectangle between LeftTop and RightBottom. Example: at x 100 with input x
        /// 1 and speed 1.5 the bee goes to 101.5 unless that passes RightBottom.
        /// </summary>
        private void OnUpdatePlayerMove()
        {
            if (_tempInputDirection == InputDirection.Stop)
            {
                return;
            }

            float x = 0;
            float y = 0;

            {
                x = Mathf.Clamp(bee.position.x + navigationInput.x * moveSpeed, LeftTop.position.x, RightBottom.position.x);
                // Y uses RightBottom as the lower bound and LeftTop as the upper.
                y = Mathf.Clamp(bee.position.y + navigationInput.y * moveSpeed, RightBottom.position.y, LeftTop.position.y);
            }

            bee.position = new Vector2(x, y);
        }

        /// <summary>
        /// Subscribed only in GameOver, so submit does nothing during a run. After game over it
        /// stores a higher score, unsubscribes itself, hides the dialog and raises the played
        /// event.
        /// </summary>
        private void OnSubmit()
        {
            if (Pause)
            {
                return;
            }
            if (gameOver)
            {
                if (PublicSave.Instance.highScore_GunRabbit < count_highScore)
                {
                    PublicSave.Instance.highScore_GunRabbit = count_highScore;
                }
                UISystem.SubmitEvent -= OnSubmit;
                GameUI.Instance.Dialog.Hide("Dialog_Bee");
                EventService.Trigger("RabbitGamePlayed");
                SoundConfig.SetPauseBGM(false);
            }
        }


        public void OnHit()
        {
            GameOver();
        }

        /// <summary>
        /// Ends the run: sets the flag that stops Update and most input handlers, shows the
        /// game-over panel with the device-specific prompt, returns all live enemies to their pools
        /// and stops the BGM.
        /// </summary>
        private void GameOver()
        {
            UISystem.SubmitEvent += OnSubmit;
            gameOver = true;

            OnSwitchInputDevice(InputService.CurrentInputDevice);

            gameObject_GameOver.SetActive(true);

            DestroyAllEnemy();
            // The kill count is only reset here, so the next run starts from zero kills and
            // difficulty 1.
            count_enemyDown = 0;
            SoundService.DropSFXInstance("minigameBGM", currentBGM);
            SoundService.PlaySFX2D("event:/SFXV2/Minigame/Gameover");
        }

        /// <summary>
        /// Adds a kill and updates the score; the record sound plays at most once per run, the
        /// first time the score passes the high score.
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
                text_HighScore.text = $"HighScore:{count_highScore}";
            }
        }

        /// <summary>
        /// Walks backwards because ReturnEnemy removes each enemy from list_enemy during the loop.
        /// </summary>
        public void DestroyAllEnemy()
        {
            for (int i = list_enemy.Count - 1;i>=0;i--)
            {
                Bee_EnemyCtrl enemy = list_enemy[i];
                ReturnEnemy(enemy);
            }
            list_enemy.Clear();
        }

        /// <summary>
        /// Clears every live enemy at once and plays the bomb animation and sound.
        /// </summary>
        public void BombBOOM()
        {
            DestroyAllEnemy();
            bomb_animator.SetTrigger("Trigger");
            SoundService.PlaySFX2D("event:/SFXV2/Minigame/BigBomb");
        }

        /// <summary>
        /// Picks the first enemy type with probability rate and the second otherwise, reusing a
        /// pooled enemy of that type when one exists; a new instance is parented under this dialog.
        /// </summary>
        private Bee_EnemyCtrl GetEnemy(float rate)
        {
            var select = UnityEngine.Random.Range(0.0f, 1.0f);
            int index = 0;
            if(select <= rate)
            {
                index = 0;
            }
            else
            {
                index = 1;
            }

            if (index == 0)
            {
                if(enemyStacks_1.Count > 0)
                {
                    var enemy = enemyStacks_1.Dequeue();
                    enemy.gameObject.SetActive(true);
                    return enemy;
                }
            }
            else
            {
                if (enemyStacks_2.Count > 0)
                {
                    var enemy = enemyStacks_2.Dequeue();
                    enemy.gameObject.SetActive(true);
                    return enemy;
                }
            }

            return Instantiate(prefab_enemy[index], transform);
        }

        /// <summary>
        /// Deactivates the enemy, parents it under stackRoot, drops it from the live list and
        /// queues it by its Index: 0 goes to the first pool, any other value to the second.
        /// </summary>
        public void ReturnEnemy(Bee_EnemyCtrl enemy)
        {
            int index = enemy.Index;
            if(enemy != null)
            {
                enemy.gameObject.SetActive(false);
                enemy.transform.SetParent(stackRoot);
            }
            list_enemy.Remove(enemy);
            if (index == 0)
            {
                enemyStacks_1.Enqueue(enemy);
            }
            else
            {
                enemyStacks_2.Enqueue(enemy);
            }
        }

        /// <summary>
        /// 地图移动
        /// </summary>
        private void OnUpdate_MapMoving()
        {
            // The two tiles leapfrog: a tile that scrolls to -690 is moved back to 690 and
            // restocked through HidenMap.
            if(map1.transform.localPosition.y <= -690)
            {
                map1.transform.localPosition = new Vector3(0, 690, 0);
                HidenMap = map1;
            }
            if (map2.transform.localPosition.y <= -690)
            {
                map2.transform.localPosition = new Vector3(0, 690, 0);
                HidenMap = map2;
            }
            // Movement uses unscaled time, e.g. a mapMoveSpeed of 200 at 60 frames per second
            // moves both tiles about 3.3 units down per frame.
            map1.transform.localPosition += mapDir * mapMoveSpeed * Time.unscaledDeltaTime;
            map2.transform.localPosition += mapDir * mapMoveSpeed * Time.unscaledDeltaTime;

        }

        /// <summary>
        /// 玩家射击
        /// </summary>
        private async void OnUpdate_Fire()
        {
            // This async method is started every frame; the firing flag keeps later calls from
            // shooting until the awaited delay ends.
            if (firing)
            {
                if (leftFire && !rightFire)
                {
                    firing = false;
                    var bulletInit = IntilizedBullet();
                    bulletInit.transform.position = leftPos.position;

                    // Rotating up by 30 degrees about Z tilts the left shot up and to the left;
                    // the right shot uses -30 for up and to the right.
                    bulletInit.direction = Quaternion.AngleAxis(30, Vector3.forward) * Vector3.up;

                    // Delay in milliseconds shortens with bulletFrequent: 0 gives 300, 5 gives
                    // 250. Task.Delay runs on real time, so it keeps counting while paused.
                    await Task.Delay(300 - bulletFrequent * 10);
                    firing = true;
                }
                else if (!leftFire && rightFire)
                {
                    firing = false;
                    var bulletInit = IntilizedBullet();
                    bulletInit.transform.position = rightPos.position;

                    bulletInit.direction = Quaternion.AngleAxis(-30, Vector3.forward) * Vector3.up;
                    await Task.Delay(300 - bulletFrequent * 10);
                    firing = true;
                }
                else if (leftFire && rightFire)
                {
                    firing = false;
                    var bulletInit = IntilizedBullet();
                    // Firing both sides shoots one bullet straight up from the bee's own position,
                    // set in IntilizedBullet.
                    bulletInit.direction = Vector3.up;

                    await Task.Delay(300 - bulletFrequent * 10);
                    firing = true;
                }
            }

            // The animation follows the held buttons every frame, whether or not a shot was fired.
            if (!leftFire && rightFire)
            {
                beeAnimator.Play("Bee_Player_Right");
            }
            else if (leftFire && rightFire)
            {
                beeAnimator.Play("Bee_Player_Double");
            }
            else if (leftFire && !rightFire)
            {
                beeAnimator.Play("Bee_Player_Left");
            }
            else
            {
                beeAnimator.Play("Bee_Player_Idle");
            }
        }

        /// <summary>
        /// Takes a bullet from the queue or makes one under root_ExplodeBomb, places it at the bee,
        /// sets speed, damage and owner tag from the current stats and activates it.
        /// </summary>
        private Bee_NormalBullet IntilizedBullet()
        {
            Bee_NormalBullet bulletInfo = null;

            void SetBullet(GameObject bullet)
            {
                bullet.transform.position = bee.position;

                bulletInfo = bullet.GetComponent<Bee_NormalBullet>();

                bulletInfo.speed = bulletSpeed;
                bulletInfo.damage = bulletDamage;
                bulletInfo.OwnerTag = "Player";

                bullet.SetActive(true);
            }
            if (bullets.Count == 0)
            {
                // A new bullet is queued at once, so it stays in the queue while in flight.
                GameObject bullet = Instantiate(prefab_NormalBullet, root_ExplodeBomb);

                SetBullet(bullet);

                bullets.Enqueue(bullet);
            }
            else
            {
                GameObject bullet = bullets.Dequeue() as GameObject;
                // If the head is still in flight it goes back to the queue and a new bullet is
                // made and queued too; an inactive head leaves the queue until DestoryBullet
                // requeues it.
                if (bullet.activeSelf)
                {
                    bullets.Enqueue(bullet);
                    bullet = Instantiate(prefab_NormalBullet, root_ExplodeBomb);
                    bullets.Enqueue(bullet);
                }

                SetBullet(bullet);
            }
             
            SoundService.PlaySFX2D("event:/SFXV2/Minigame/Shoot");
            return bulletInfo;
        }

        /// <summary>
        /// Deactivates a bullet and, one frame later, queues it for reuse unless it is already in
        /// the queue, which keeps bullets queued while active from appearing twice.
        /// </summary>
        public async void DestoryBullet(Bee_NormalBullet bullet)
        {
            bullet.gameObject.SetActive(false);

            await Task.Yield();
            if (bullet.gameObject != null && !bullets.Contains(bullet.gameObject))
            {
                bullets.Enqueue(bullet.gameObject);
            }
        }
    }
}
