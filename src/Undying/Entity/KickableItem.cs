using System.Collections;
using UnityEngine;
using SF;
using Undying.Service;


namespace Undying.Entity
{
    /// <summary>
    /// 可踢动ITEM类
    /// </summary>
    public class KickableItem : MonoBehaviour
    {
        [Header("激活条件")] public float radius = 3;
        public float initDelaySec = 2f;

        [SerializeField] bool _onlyPlayOnceAtHit = false;

        /// <summary>
        /// A zero frequency restarts the sound timer at about zero, so sounds would repeat almost
        /// every step.
        /// </summary>
        [SerializeField, Tooltip("Must > 0")]
        float _soundFrequency = 0;
        [SerializeField] float _soundFreOffset = 0;


        [SerializeField]string _soundId = "event:/SFXV2/CharPlayerInteract/Knockable";
         float _volumn = 1;
        
        [SerializeField][Tooltip("最后一次触碰?秒后，清除仇恨")]
         float _soundDestroyDelay = 5;
        

         SF.STimer _timerForSound = new STimer();
        
        /// <summary>
        /// 持续一段时间
        /// </summary>
         SF.STimer _timerForClearHate = new STimer();
        
        [SerializeField] SearchTargetController _soundTargetUser;

        Rigidbody rigid = null;
        bool _lastStateIsSleep = false;

        Collider[] result = new Collider[1];
        bool _turnOn = false;
        public LayerMask layer;
        Coroutine delayCoroutine;
        bool _start = false;
        void Awake()
        {
            //初始化可索敌点
            _soundTargetUser.InitSearchTargets(transform, SearchDetectorUserType.Unknown);
            //关闭
            _soundTargetUser.ClearAndCloseHatred();

            rigid = GetComponent<Rigidbody>();
            _lastStateIsSleep = rigid.IsSleeping();
            // Objects are not active sound sources until initDelaySec has passed, which skips
            // settling at scene start.
            delayCoroutine = StartCoroutine(startDelay());
            
            // Starting the clear timer here means hatred stays closed until the first collision
            // turns it on.
            _timerForClearHate.Restart(_soundDestroyDelay);

            _soundCooldown = new Cooldown(1);
            // Entering cooldown at once mutes collisions during the first second, such as objects
            // landing at spawn.
            _soundCooldown.EnterCooldown();
        }

        IEnumerator startDelay()
        {
            yield return new WaitForSeconds(initDelaySec);
            _start = true;
        }


        void FixedUpdate()
        {
            //冷却倒计时
            _soundCooldown.OverTime(Time.fixedDeltaTime);
            
            //声音播放完成
            if (_timerForClearHate.overTime && _turnOn)
            {
                _turnOn = false;
                _soundTargetUser.ClearAndCloseHatred();
            }
        }
        
        void FixedUpdateLegacy()
        {
            if(!_start)
            {
                return;
            }

            if(!rigid)
            {
                return;
            }

            
            var resultNum = Physics.OverlapSphereNonAlloc(transform.position, radius, result,layer.value);
            if (resultNum == 0)
            {
                return;
            }
            
            if(_lastStateIsSleep != rigid.IsSleeping())
            {
                _lastStateIsSleep = rigid.IsSleeping();
                if(!_lastStateIsSleep)
                {
                    _volumn = rigid.velocity.magnitude;
                    if(_volumn >= 1)
                    {
                        _volumn = 1;
                    }

                    _timerForSound.Restart(_soundFrequency + Random.Range(-_soundFreOffset,_soundFreOffset));

                    _timerForClearHate.Restart(_soundDestroyDelay);

                    _turnOn =true;

                    //允许被索敌
                    _soundTargetUser.EnableHatred(true);
                    //已发出声音，立刻刷新仇恨列表
                    _soundTargetUser.RefreshHatred();
                    FXService.CreateAnyFX("VFX_Gameplay_Sound",transform.position,transform);
                    
                    //声音
                    _ = SoundService.PlaySFX3DOneShot(_soundId,this.transform.position);
                }
                else
                {
                    _soundTargetUser.EnableHatred(false);
                }

            }

            if(!_lastStateIsSleep && _timerForSound.overTime && !_onlyPlayOnceAtHit)
            {
                _volumn = rigid.velocity.magnitude;
                //声音最大为1
                if(_volumn >= 1)
                {
                    _volumn = 1;
                }

                _turnOn =true;

                _timerForSound.Restart(_soundFrequency + Random.Range(-_soundFreOffset,_soundFreOffset));

                _timerForClearHate.Restart(_soundDestroyDelay);
            }

            if(_timerForClearHate.overTime && _turnOn)
            {
                _turnOn =false;
                _soundTargetUser.ClearAndCloseHatred();


                //关闭第二次开始
                _start = false;
                if(delayCoroutine!=null)
                {
                    StopCoroutine(delayCoroutine);
                }
                delayCoroutine = StartCoroutine(startDelay());
            }
        }

        private Cooldown _soundCooldown;
        /// <summary>
        /// Each hit at most once per second opens and refreshes hatred right away so nearby enemies
        /// notice the sound.
        /// </summary>
        private void OnCollisionEnter(Collision other)
        {
            if (_soundCooldown.IsOver == false)
            {
                return;
            }

            _soundCooldown.EnterCooldown();
            
            _soundTargetUser.EnableHatred(true);
            _soundTargetUser.RefreshHatred();
            // Volume is the impact speed clamped to at most 1.
            _volumn = rigid.velocity.magnitude;
            //声音最大为1
            if(_volumn >= 1)
            {
                _volumn = 1;
            }

            _turnOn =true;

            _timerForClearHate.Restart(_soundDestroyDelay);

            var thiz = this.transform;
            FXService.CreateAnyFX("VFX_Gameplay_Sound",thiz.position,thiz);
                    
            //声音
            _ = SoundService.PlaySFX3DOneShot(_soundId,this.transform.position);
        }
    }
}
