/*
 * Tuning asset for the mother's performance states: virus-state colors, run-switch timers, tip
 * display time, madness and weakness tip keys and timings, and animation and movement speeds. The
 * values are plain serialized fields edited in the inspector. The defaults written here apply to
 * newly created assets, while existing assets keep their saved values.
 */
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Conf/MotherPerformStateConfig")]
    public class MotherPerformStateConfig : ScriptableObject
    {
        [Header("Virus State")]
        public Color colorVirus_1_0;
        public Color colorVirus_1_1;
        public Color colorVirus_2_0;
        public Color colorVirus_2_1;
        public Color colorVirus_3_0;
        public Color colorVirus_3_1;

        [Header("SwitchIdex")]
        public float timer_Run1ToRun2;
        public float timer_Run2ToRun1;
        
        [Header("General")]
        public float time_TipShow = 5f;
        
        [Header("Madness")]

        public string tipKey_EnterMadness = "Warauarawhahdao";
        [Tooltip("每隔N秒自动攻击")] public float time_AutoAtk = 5f;
        [Tooltip("每隔N秒改变方向")] public float time_ChangeDirection = 10f;
        public float damage_madAtk = 5f;

        [Header("Weak")]
        public string tipKey_EnterWeak = "I'm Weak";

        [Header("Animation.WalkSpeed")]
        public float animSpeed_normal_run = 1f;
        public float animSpeed_normal_walk = 1f;
        public float animSpeed_weak_walk = 1f;
        public float animSpeed_mad_run = 1;
        
        public float animSpeed_Sneak = 1.2f;
        public float runSpeed_Normal = 3.6f;
        public float runSpeed_LowState = 2.8f;
        public float speed_crossFadeIndex = 2f;
    }
}
