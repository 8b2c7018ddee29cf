/*
 * Persistent test component that turns on cheat mode and runs a cooldown of 10, fed by
 * Time.deltaTime. Each time the cooldown runs out, it loads the next level in a four-step cycle:
 * Town, AnLing_House_L1, AnLing_House_L2, then a random entry from levelIds. Each attempt is
 * logged with a running count and the time of day.
 */
using System;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class SwitchLevelTest : MonoBehaviour
    {
        [SerializeField]
        private string[] levelIds;

        private Cooldown _cooldown;


        private int count = 0;
        int step = 0;

        private void Awake()
        {
            // Kept across scene loads, so the counters and the cycle survive each level change it
            // starts.
            DontDestroyOnLoad(gameObject);
        }

        // Start is called before the first frame update
        void Start()
        {
            GameSetting.CheatMode = true;
            _cooldown = new Cooldown(10);
            Debug.Log("测试开始");
            
        }

        // Update is called once per frame
        void Update()
        {
            if (_cooldown.OverTime(Time.deltaTime))
            {

                if (GameStateService.CurrentGameState == GameState.LoadLevel)
                {
                    // Returns before EnterCooldown, so no new switch starts while a level is
                    // loading and the cooldown is not restarted.
                    return;
                }
               
                _cooldown.EnterCooldown();
                count++;
                var targetLevelId = string.Empty;
                switch (step)
                {
                    case 0:
                        targetLevelId = "Town";
                        break;
                    case 1:
                        targetLevelId = "AnLing_House_L1";
                        break;
                    case 2:
                        targetLevelId = "AnLing_House_L2";
                        break;
                    case 3:
                        targetLevelId = levelIds.RandomElement();
                        break;
                }
                
                Debug.Log($"第{count}次测试,目标场景:{targetLevelId}," +
                          $"时间:{DateTime.Now.Hour}:{DateTime.Now.Minute}:{DateTime.Now.Second}");

                
                LevelService.GotoLevelFromSameLocation(string.Empty, string.Empty, targetLevelId, "SpawnPoint_1");
                step++;
                // step runs from 0 to 3 and then wraps to 0, so a random level from levelIds comes
                // every fourth switch.
                if (step > 3)
                {
                    step = 0;
                }
            }
        }
    }
}
