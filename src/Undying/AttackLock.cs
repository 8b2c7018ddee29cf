/*
 * Keeps named, timed attack locks. Each string channel maps to an AttackLockChannel, created on
 * its first Lock call, that stays locked until its SF.STimer reports overTime. Locking a channel
 * again restarts that channel's timer, so skills sharing one channel keep it locked until the
 * latest lock's time runs out. All callers go through the lazily created shared instance, so they
 * share one dictionary of channels.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Undying {
    //通过Channel自动上锁/解锁
    //使用示例:多个技能因为动画原因有着相同的锁 则可通过锁多放几次的方式来保持同时解锁
    public class AttackLock
    {
        private static AttackLock _instance;

        /// <summary>
        /// Created on the first read of this property; every later read returns the same object and
        /// the same channels.
        /// </summary>
        public static AttackLock instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AttackLock();
                }
                return _instance;
            }

        }

        /// <summary>
        /// Lock state for one channel key: a flag plus the timer that decides when the flag
        /// expires.
        /// </summary>
        public class AttackLockChannel {
            SF.STimer _timer = new SF.STimer();
            bool _lockFlag = false;

            public bool IsLock(){
			
                // Expiry is only noticed here, when the lock is queried; nothing clears the flag
                // in the background.
                if (_lockFlag && _timer.overTime) {
                    _lockFlag = false;
                }
            
                return _lockFlag;
            }
            public void Lock(float time){
                // Restarting with the new time means the most recent Lock call decides when the
                // channel unlocks, whether its time is longer or shorter than what was left.
                _timer.Restart (time);
                _lockFlag  = true;
            }

        }

        //key为channel value为该channel的锁
        Dictionary<string,AttackLockChannel> _channelDict = new Dictionary<string, AttackLockChannel> ();

        public bool IsLock(string channel){

            // Querying an unknown channel adds no entry, and such a channel always reads as
            // unlocked.
            _channelDict.TryGetValue (channel,out var chn);

            if (chn == null)
                return false;

            return chn.IsLock();

        }

        /// <summary>
        /// The first lock on a channel creates and stores its AttackLockChannel; later calls reuse
        /// it.
        /// </summary>
        public void Lock(string channel,float time) {
            _channelDict.TryGetValue(channel, out var chn);
            if (chn == null) {
                chn = new AttackLockChannel();
                _channelDict.Add(channel, chn);
            }
            chn.Lock(time);

        }
    }
}
