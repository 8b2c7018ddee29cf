/*
 * Runs an arcade minigame in which a player sprite moves inside two corner markers and drops
 * bombs, while enemies spawn from random points on a timer set by wave data. The score rises each
 * time CountEnemyDown is called. OnReciveData, registered with the base UI in Awake, resets state,
 * subscribes the input handlers and switches 2D physics to script mode. Update then steps physics
 * by hand and advances waves, spawning and movement, unless the game is over, paused or the window
 * is unfocused. OnHit ends the run; a later submit stores the high score in PublicSave and hides
 * the dialog. OnDisable undoes the subscriptions and destroys pooled enemies and bombs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Undying;
using Undying.MiniGame.RabbitApocalypse;
using Undying.Service;
using Undying.Sound;
using Undying.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class Dialog_Dentist : MonoBehaviour,IInputDeviceChangeListener
{
    [SerializeField] private InputActionProperty spaceAction;
    [SerializeField] private InputActionProperty pauseAction;

    #region Player

    /// <summary>
    /// Current facing; while it is Stop, OnUpdatePlayerMove does no movement.
    /// </summary>
    InputDirection _tempInputDirection = InputDirection.Stop;

    private float timeCount_atk;
    [SerializeField] public float moveSpeed;
    /// <summary>
    /// DropBomb compares BombDropedCount against this cap, which OnReciveData_SuperBombFarmer sets
    /// to 1; the count is reset to 0 in OnReciveData.
    /// </summary>
    [SerializeField] public int DropedBombLimit;

    [Header("Atk")]
    bool _pressAtk = false;
    private int tempAtk = 1;
    private float temp_Z;
    private float count_chargeFlash;

    #endregion

    [Header("Dentist")]
    [SerializeField]public Transform dentist;
    [SerializeField] private Animator dentistAnimator;

    [Header("UI")]
    [SerializeField] Text text_Count;
    [SerializeField] Text text_HighScore;
    [SerializeField] GameObject gameObject_GameOver;
    [SerializeField] Text text_GameOver;
    [SerializeField] GameObject pausePanel;
    /// <summary>
    /// Score of the current run, reset to zero in GameOver rather than in OnReciveData.
    /// </summary>
    private int count_enemyDown = 0;
    /// <summary>
    /// Best score shown on screen; CountEnemyDown raises it live and OnSubmit copies it into the
    /// save if it is higher.
    /// </summary>
    int count_highScore = 0;

    [Header("Bomb")]
    [SerializeField] public Transform root_ExplodeBomb;
    [SerializeField] private GameObject prefab_ExplodeBomb;
    Stack<GameObject> stackBomb = new Stack<GameObject>();
    [SerializeField] private Animator bomb_animator;

    [Header("Enemy")]
    [SerializeField] Dentist_EnemyGenPoint[] genPoints;
    [SerializeField] Dentist_EnemyCtrl[] prefab_enemy;
    [SerializeField] private Transform stackRoot;
    [NonSerialized] float genEnemy_timeCount = 0f;
    private bool gameOver = false;
        
    /// <summary>
    /// Two pools of inactive enemies, one per prefab, chosen by the enemy's Index in ReturnEnemy.
    /// </summary>
    Stack<Dentist_EnemyCtrl> enemyStacks_1 = new Stack<Dentist_EnemyCtrl>();
    Stack<Dentist_EnemyCtrl> enemyStacks_2 = new Stack<Dentist_EnemyCtrl>();

    /// <summary>
    /// Enemies currently in play, so DestroyAllEnemy can return them all to the pools.
    /// </summary>
    List<Dentist_EnemyCtrl> list_enemy = new List<Dentist_EnemyCtrl>();
    /// <summary>
    /// Seconds between spawns, set to waveTime / enemyCount; a 10 s wave with 5 enemies spawns one
    /// every 2 s.
    /// </summary>
    private float interval_spawnEnemy = 1f;

    [Header("WaveData")]
    [SerializeField] RabbitApocalypseData[] waveDatas;
    private float timeCount_wave;
    private int index_wave;

    private bool breakedRecord = false;


    private string currentBGM;

    [Header("PlayerAttribute")]
    [SerializeField] public int BombDropedCount;
    [Header("角色移动边界")]
    [SerializeField]Transform LeftTop;
    [SerializeField]Transform RightBottom;

    private int degreeOfDifficulty;
    private bool rightFire;
    private bool leftFire;

    /// <summary>
    /// Fills the game over prompt with the button label for the active device; any other device
    /// value leaves the text unchanged.
    /// </summary>
    public void OnSwitchInputDevice(InputDeviceModel curDevice)
    { 
        switch (curDevice)
        {
            case InputDeviceModel.Keyboard:
                text_GameOver.text = string.Format(LanguageService.GetTranslation("UI_ArcadeGame_CtrDes_03"), "X");
                break;
            case InputDeviceModel.Xbox:
                text_GameOver.text = string.Format(LanguageService.GetTranslation("UI_ArcadeGame_CtrDes_03"), "A");
                break;
            case InputDeviceModel.PS:
                text_GameOver.text = string.Format(LanguageService.GetTranslation("UI_ArcadeGame_CtrDes_03"), "B");
                break;
            case InputDeviceModel.Nintendo:
                text_GameOver.text = string.Format(LanguageService.GetTranslation("UI_ArcadeGame_CtrDes_03"), "F");
                break;
        }
    }
    
    public static Dialog_Dentist Instance {
        get; private set;
    }

    /// <summary>
    /// Besides setting the singleton, this hands CheckGameOver to UIService so other UI can query
    /// whether the run has ended.
    /// </summary>
    private void Awake() {
        Instance = this;

        GetComponent<SF.BaseUI>().AddReciveDataHandler(new SF.BaseUI.OnReciveData(OnReciveData));

        UIService.CheckArcadeGameOverImpl = CheckGameOver;
    }

    private void OnEnable() {
    }

    /// <summary>
    /// Removes the handlers that OnReciveData and GameOver added and returns physics to automatic
    /// stepping. The child loops can index forward because Destroy is deferred to the end of the
    /// frame, so childCount does not shrink during the loop.
    /// </summary>
    private void OnDisable() {
        spaceAction.action.performed -= DropBomb;
        spaceAction.action.Disable();
        pauseAction.action.performed -= PauseGame;
        pauseAction.action.Disable();
        UISystem.SubmitEvent -= OnSubmit;
        UISystem.NavigateEvent -= OnNavigate_PlayerMove;
        InputService.PlayerInput.UI.Navigate.canceled -= OnNavigate_PlayerStopMove;
        Physics2D.simulationMode = SimulationMode2D.Update;
        
        for (int i=0;i<stackRoot.childCount;i++)
        {
            Destroy(stackRoot.GetChild(i).gameObject);
        }

        for (int i=0;i<root_ExplodeBomb.childCount;i++)
        {
            Destroy(root_ExplodeBomb.GetChild(i).gameObject);
        }

        InputService.UnregisterInputDeviceChangeListener(this);
    }

    bool isPaused = false;
    public bool Paused => isPaused;

    Vector2 nacigationInput;
    bool moving;

    /// <summary>
    /// The early returns freeze waves, spawning, movement and physics together.
    /// </summary>
    private void Update() {
        if (gameOver) {
            return;
        }
        if(isPaused)
        {
            return;
        }
        if(!Application.isFocused)
        {
            return;
        }
        // Unscaled time keeps physics running whatever Time.timeScale is; this depends on the
        // Script mode set in OnReciveData, so physics is not also stepped automatically.
        Physics2D.Simulate(Time.unscaledDeltaTime);
        OnUpdate_Wave();
        OnUpdateGenEnemy();
        OnUpdatePlayerMove();
    }

    /// <summary>
    /// Losing focus pauses and shows the pause panel; regaining focus unpauses. SetPause ignores
    /// both once the game is over.
    /// </summary>
    private void OnApplicationFocus(bool hasFocus) {
        SetPause(!hasFocus);
    }

    private bool CheckGameOver() {
        return gameOver;
    }

    #region Temp OLD Cody 

    private void OnApplicationPause(bool pauseStatus) {
        SetPause(pauseStatus);
    }

    private void OnDestroy() {
        Instance = null;
    }

    /// <summary>
    /// Returns every live enemy to the pools and plays the big bomb animation and sound.
    /// </summary>
    public void BombBOOM() {
        DestroyAllEnemy();
        bomb_animator.SetTrigger("Trigger");
        SoundService.PlaySFX2D("event:/SFXV2/Minigame/BigBomb");
    }

    #endregion

    /// <summary>
    /// Resets a run: it starts the music, clears the pools and the live list, restarts at wave 0,
    /// and then subscribes the input handlers.
    /// </summary>
    private void OnReciveData(object[] args) {
        OnReciveData_SuperBombFarmer();

        gameObject_GameOver.SetActive(false);
        text_Count.text = "Score:";
        // Clamping means the shown target is never below 30; a saved value of 12 displays as 30.
        // This overwrites the unclamped value set just above.
        count_highScore = Mathf.Clamp(PublicSave.Instance.highScore_SuperBombFarmer,30, 99999);
        text_HighScore.text = $"HighScore:{count_highScore}";
        dentist.transform.localPosition = Vector3.zero;
        enemyStacks_1.Clear();
        enemyStacks_2.Clear();
        list_enemy.Clear();
        BombDropedCount = 0;
        index_wave = 0;
        // Requires at least one wave entry. If enemyCount is 0, the float division gives an
        // infinite interval, so after the first spawn no more enemies appear in that wave.
        timeCount_wave = waveDatas[index_wave].waveTime;
        interval_spawnEnemy = waveDatas[index_wave].waveTime / waveDatas[index_wave].enemyCount;
        genEnemy_timeCount = 0;
        gameOver = false;
        breakedRecord = false;

        // Handlers are added each time data arrives, while OnDisable removes one of each.
        UISystem.NavigateEvent += OnNavigate_PlayerMove;
        InputService.PlayerInput.UI.Navigate.canceled += OnNavigate_PlayerStopMove;

        spaceAction.action.performed += DropBomb;
        spaceAction.action.Enable();

        pauseAction.action.performed += PauseGame;
        pauseAction.action.Enable();

        InputService.RegisterInputDeviceChangeListener(this);

        Physics2D.simulationMode = SimulationMode2D.Script;
    }

    private void OnReciveData_SuperBombFarmer() {
        currentBGM = "event:/BGM/GameEvent/Minigame_bomb";
        SoundService.PlaySFXInstance("minigameBGM", currentBGM, this.transform.position);

        count_highScore = PublicSave.Instance.highScore_SuperBombFarmer;

        // The player's collider size is fixed here on every start.
        dentist.GetComponent<BoxCollider2D>().size = new Vector2(63.4f,65f);

        DropedBombLimit = 1;

        // Starts at 1 because GetComponentsInChildren returns the root's own RectTransform first,
        // so only the leftover bombs under it are destroyed.
        for (int i = 1; i < root_ExplodeBomb.GetComponentsInChildren<RectTransform>().Length; i++)
        {
            Destroy(root_ExplodeBomb.GetComponentsInChildren<RectTransform>()[i].gameObject);
        }
    }

    private void OnNavigate_PlayerMove(Vector2 value) {
        if (gameOver) {
            return;
        }
        if (isPaused)
        {
            return;
        }
        // The vertical test runs after the horizontal one, so diagonal input such as (1, 1) ends
        // facing Top with the Up animation.
        if (value.x < 0)
        {
            _tempInputDirection = InputDirection.Left;
            dentistAnimator.Play("Dentist_Player_Left");
        }
        else if (value.x > 0)
        {
            _tempInputDirection = InputDirection.Right;
            dentistAnimator.Play("Dentist_Player_Right");
        }
        if (value.y < 0)
        {
            _tempInputDirection = InputDirection.Down;
            dentistAnimator.Play("Dentist_Player_Down");
        }
        else if (value.y > 0)
        {
            _tempInputDirection = InputDirection.Top;
            dentistAnimator.Play("Dentist_Player_Up");
        }

        // The raw vector is kept and applied every frame by OnUpdatePlayerMove until Navigate is
        // cancelled.
        nacigationInput = value;

        // The step sound starts once per movement and is stopped in OnNavigate_PlayerStopMove.
        if(!moving)
        {
            SoundService.PlaySFX2D("event:/SFXV2/Minigame/Step");
            moving = true;
        }
    }

    /// <summary>
    /// Runs when Navigate is cancelled, meaning input was released.
    /// </summary>
    private void OnNavigate_PlayerStopMove(InputAction.CallbackContext callBackContext)
    {
            if(moving)
            {
                moving = false;
                SoundPlayer.StopInstance("event:/SFXV2/Minigame/Step");
            }

            _tempInputDirection = Undying.MiniGame.RabbitApocalypse.InputDirection.Stop;
            dentistAnimator.Play("New State");
    }

    private void DropBomb(InputAction.CallbackContext context) {
        if (gameOver) {
            return;
        }
        if (isPaused)
        {
            return;
        }
       // The bomb is placed at the player's world position under root_ExplodeBomb.
       if(BombDropedCount < DropedBombLimit)
        {
          var bomb= GameObject.Instantiate(prefab_ExplodeBomb,root_ExplodeBomb);
          bomb.transform.position = dentist.transform.position;
          BombDropedCount++;

          SoundPlayer.PlayOneShot2D("event:/SFXV2/Minigame/Place");
        }
    }

    /// <summary>
    /// Each frame the player moves by input times moveSpeed, with no delta time, and is clamped to
    /// the marker rectangle.
    /// </summary>
    private void OnUpdatePlayerMove() {
        if(_tempInputDirection == InputDirection.Stop)
        {
            return;
        }

        float x = 0;
        float y = 0;
        x = Mathf.Clamp(dentist.position.x + nacigationInput.x * moveSpeed, LeftTop.position.x, RightBottom.position.x);
        y = Mathf.Clamp(dentist.position.y + nacigationInput.y * moveSpeed, RightBottom.position.y, LeftTop.position.y);
        dentist.position = new Vector2(x, y);
    }

    /// <summary>
    /// Subscribed only in GameOver, so submits before that never reach here. It unsubscribes
    /// itself, so a single submit closes the dialog.
    /// </summary>
    private void OnSubmit() {

        if (gameOver) {
            if(PublicSave.Instance.highScore_SuperBombFarmer < count_highScore)
            {
                PublicSave.Instance.highScore_SuperBombFarmer = count_highScore;
            }
            UISystem.SubmitEvent -= OnSubmit;
            Undying.GameUI.Instance.Dialog.Hide("Dialog_Dentist");
            EventService.Trigger("RabbitGamePlayed");
            SoundConfig.SetPauseBGM(false);
            return;
        }
    }

    /// <summary>
    /// Public entry that ends the run.
    /// </summary>
    public void OnHit() {
        GameOver();
    }

    /// <summary>
    /// Destroys RA_EnemyCtrl objects under the spawn points, a different type from the pooled
    /// Dentist_EnemyCtrl.
    /// </summary>
    private void ClearEnemy() {
        for (int i = 0; i < genPoints.Length; i++) {
            foreach (var v in genPoints[i].GetComponentsInChildren<RA_EnemyCtrl>()) {
                Destroy(v.gameObject);
            }
        }
    }


    /// <summary>
    /// Toggles pause, whereas SetPause assigns it. Unpausing returns physics to Script mode so
    /// Update's manual stepping takes over again.
    /// </summary>
    private void PauseGame(InputAction.CallbackContext context) {
        if (gameOver) {
            return;
        }
        isPaused = !isPaused;

        if (!isPaused) {
            Physics2D.simulationMode = SimulationMode2D.Script;
        } else {
            Physics2D.simulationMode = SimulationMode2D.Update;
        }
        
        pausePanel.SetActive(isPaused);
    }

    private void SetPause(bool value)
    {
        if (gameOver) {
            return;
        }
        isPaused = value;

        if (!isPaused) {
            Physics2D.simulationMode = SimulationMode2D.Script;
        } else {
            Physics2D.simulationMode = SimulationMode2D.Update;
        }
        
        pausePanel.SetActive(isPaused);
    }

    /// <summary>
    /// Subscribing OnSubmit and refreshing the prompt text come before the flag is set. The live
    /// enemies then go back to the pools and the music instance is dropped.
    /// </summary>
    private void GameOver() {
        UISystem.SubmitEvent += OnSubmit;

        OnSwitchInputDevice(InputService.CurrentInputDevice);

        gameOver = true;
        gameObject_GameOver.SetActive(true);
        DestroyAllEnemy();
        count_enemyDown = 0;
        ClearEnemy();

        SoundService.DropSFXInstance("minigameBGM", currentBGM);
        SoundService.PlaySFX2D("event:/SFXV2/Minigame/Gameover");
    }

    /// <summary>
    /// The timer starts at 0 after a reset, so the first enemy spawns on the first frame.
    /// GetEnemy(0.7f) makes about 70% of spawns the first type.
    /// </summary>
    void OnUpdateGenEnemy() {
        genEnemy_timeCount -= Time.unscaledDeltaTime;
        if (genEnemy_timeCount <= 0) {
            var go = GetRandomGenPoint().SpawnEnemy(GetEnemy(0.7f));

            genEnemy_timeCount = interval_spawnEnemy;
            list_enemy.Add(go);
        }
    }

    Dentist_EnemyGenPoint GetRandomGenPoint() {
        return genPoints[UnityEngine.Random.Range(0, genPoints.Length)];
    }

    public void DestroyAllEnemy() {

        // Iterates backwards because ReturnEnemy removes each enemy from list_enemy.
        for (int i = list_enemy.Count - 1; i >= 0; i--) {
            ReturnEnemy(list_enemy[i]);
        }

        list_enemy.Clear();

    }

    public void CountEnemyDown() {
        if (gameOver) {
            return;
        }
        count_enemyDown++;
        text_Count.text = "Score: " + count_enemyDown.ToString();

        if (count_enemyDown > count_highScore) {
            if (!breakedRecord) {
                SoundService.PlaySFX2D("event:/SFXV2/Minigame/BreakRecord");
                breakedRecord = true;
            }
            count_highScore = count_enemyDown;
            text_HighScore.text = $"HighScore:{count_highScore}";
        }
    }

    Dentist_EnemyCtrl GetEnemy(float rate) {
        // A roll of 0.85 exceeds 0.7 and picks prefab 1; a roll of 0.3 picks prefab 0.
        float odd = UnityEngine.Random.Range(0f, 1f);
        int enemyNum = 0;
        if (odd <= rate) {
            enemyNum = 0;
        } else {
            enemyNum = 1;
        }

        if (enemyNum == 0) {
            if (enemyStacks_1.Count > 0) {

               var enemy= enemyStacks_1.Pop();
                enemy.gameObject.SetActive(true);

                return enemy;
            }
        } else {
            if (enemyStacks_2.Count > 0) {
                var enemy = enemyStacks_2.Pop();
                enemy.gameObject.SetActive(true);

                return enemy;
            }
        }

        // Used only when that type's pool is empty; new enemies are parented to this dialog.
        return UnityEngine.Object.Instantiate(prefab_enemy[enemyNum], this.transform);
    }

    /// <summary>
    /// Hides the enemy, moves it under stackRoot, removes it from the live list and pushes it on
    /// the pool for its Index: 0 goes to the first stack and any other value to the second.
    /// </summary>
    public void ReturnEnemy(Dentist_EnemyCtrl enemy) {
        int index = enemy.Index;
        if (enemy != null) {
            enemy.gameObject.SetActive(false);
            enemy.transform.SetParent(stackRoot);
        }

        if (list_enemy.Contains(enemy)) {
            list_enemy.Remove(enemy);
        }

        if (index == 0) {
            enemyStacks_1.Push(enemy);
        } else {
            enemyStacks_2.Push(enemy);
        }
    }

    /// <summary>
    /// At the last entry the clamp keeps the index there, so with 3 waves it runs 0, 1, 2, 2… and
    /// the final wave repeats.
    /// </summary>
    void OnUpdate_Wave() {
        timeCount_wave -= Time.unscaledDeltaTime;
        if (timeCount_wave <= 0) {
            index_wave = Mathf.Clamp(index_wave + 1, 0, waveDatas.Length - 1);
            timeCount_wave = waveDatas[index_wave].waveTime;
            interval_spawnEnemy = waveDatas[index_wave].waveTime / waveDatas[index_wave].enemyCount;
        }
    }

    /// <summary>
    /// Per-wave settings from the Inspector: the wave's length in seconds and how many enemies
    /// spawn over it.
    /// </summary>
    [Serializable]
    class RabbitApocalypseData {
        public float waveTime;
        public int enemyCount;
    }
}
