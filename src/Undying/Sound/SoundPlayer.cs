using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

namespace Undying.Sound
{
    /// <summary>
    /// Plays the game's FMOD events: one-shots (at a place, on an object, or flat), and long
    /// sounds kept as instances, by event (dic) or by holder and event (singleDic), so they can
    /// be moved on, stopped and re-levelled. Other sound objects registered here are counted in
    /// hashSet_Instance.
    /// </summary>
    public static class SoundPlayer
    {
        private const string ProgressParameter = "Progress";
        private const string MainMenuBGM = "event:/BGM/MainMenu";

        public static readonly Dictionary<string, EventInstance> dic = new Dictionary<string, EventInstance>();
        public static readonly Dictionary<string, Dictionary<string, EventInstance>> singleDic =
            new Dictionary<string, Dictionary<string, EventInstance>>();
        public static readonly HashSet<object> hashSet_Instance = new HashSet<object>();

        public static void PlayOneShot(string eventPath, Vector3 position)
        {
            if (string.IsNullOrEmpty(eventPath))
            {
                return;
            }

            var instance = RuntimeManager.CreateInstance(eventPath);
            instance.set3DAttributes(RuntimeUtils.To3DAttributes(position));
            instance.setVolume(SoundConfig.SoundEffectVolume);
            instance.start();
            instance.release();
        }

        /// <summary>
        /// A one-shot that follows nothing: at the listener. A volume of 0 or more replaces the
        /// effects volume.
        /// </summary>
        public static void PlayOneShot2D(string eventPath, float volume = -1f)
        {
            if (string.IsNullOrEmpty(eventPath))
            {
                return;
            }

            var instance = RuntimeManager.CreateInstance(eventPath);
            instance.setVolume(volume >= 0f ? volume : SoundConfig.SoundEffectVolume);
            instance.start();
            instance.release();
        }

        public static void PlayOneShotAttached(string eventPath, GameObject target)
        {
            PlayOneShot(eventPath, target != null ? target.transform.position : Vector3.zero);
        }

        /// <summary>
        /// Plays the event's kept instance at the place, starting it when it is not playing; the
        /// progress (0 or more) goes to its progress parameter.
        /// </summary>
        public static void PlayWithInstance(string eventPath, Vector3 position, float progress = -1f)
        {
            if (!dic.TryGetValue(eventPath, out var instance) || !IsPlaying(instance))
            {
                instance = CreateInstance(eventPath);
                dic[eventPath] = instance;
                instance.start();
            }

            Place(instance, position, progress);
        }

        /// <summary>
        /// The holder's instance of the event, kept, placed and started when not playing.
        /// </summary>
        public static void PlayWithInstance(string holder, string eventPath, Vector3 position, float progress)
        {
            CreateAndPlayWithInstance(holder, eventPath, position, progress);
        }

        public static EventInstance CreateAndPlayWithInstance(string holder, string eventPath, Vector3 position, float progress)
        {
            var instance = GetHolderInstance(holder, eventPath);
            Place(instance, position, progress);
            return instance;
        }

        /// <summary>
        /// The holder's flat (non-positioned) instance of the event.
        /// </summary>
        public static EventInstance PlayWith2DInstance(string holder, string eventPath, float progress)
        {
            var instance = GetHolderInstance(holder, eventPath);
            if (progress >= 0f)
            {
                instance.setParameterByName(ProgressParameter, progress);
            }

            return instance;
        }

        /// <summary>
        /// Stops and forgets the holder's instance of the event.
        /// </summary>
        public static void DropInstance(string holder, string eventPath)
        {
            if (singleDic.TryGetValue(holder, out var byEvent) && byEvent.TryGetValue(eventPath, out var instance))
            {
                Release(instance);
                byEvent.Remove(eventPath);
            }
        }

        /// <summary>
        /// Stops and forgets the event's kept instance.
        /// </summary>
        public static void StopInstance(string eventPath)
        {
            if (dic.TryGetValue(eventPath, out var instance))
            {
                Release(instance);
                dic.Remove(eventPath);
            }
        }

        /// <summary>
        /// Stops the kept crafting and cooking sounds.
        /// </summary>
        public static void RemoveCraftInstance()
        {
            foreach (var eventPath in new List<string>(dic.Keys))
            {
                if (eventPath.Contains("Craft") || eventPath.Contains("Cooking"))
                {
                    StopInstance(eventPath);
                }
            }
        }

        public static void RemoveAllInstance()
        {
            foreach (var instance in dic.Values)
            {
                Release(instance);
            }

            foreach (var byEvent in singleDic.Values)
            {
                foreach (var instance in byEvent.Values)
                {
                    Release(instance);
                }
            }

            dic.Clear();
            singleDic.Clear();
        }

        public static void SetAllInstanceVolume(float volume)
        {
            foreach (var instance in AllInstances())
            {
                instance.setVolume(volume);
            }
        }

        /// <summary>
        /// Silences the kept instances while held; released, they take the effects volume again.
        /// </summary>
        internal static void SetAllInstancePaused(bool paused)
        {
            SetAllInstanceVolume(paused ? 0f : SoundConfig.SoundEffectVolume);
        }

        public static void AddInstance(object soundInstance)
        {
            hashSet_Instance.Add(soundInstance);
        }

        public static void RemoveInstance(object soundInstance)
        {
            hashSet_Instance.Remove(soundInstance);
        }

        /// <summary>
        /// A new, unstarted instance of the main menu music at the place.
        /// </summary>
        public static EventInstance CreateMainMenuBGM(Vector3 position)
        {
            var instance = RuntimeManager.CreateInstance(MainMenuBGM);
            instance.set3DAttributes(RuntimeUtils.To3DAttributes(position));
            instance.setVolume(SoundConfig.BGMVolume);
            return instance;
        }

        private static EventInstance GetHolderInstance(string holder, string eventPath)
        {
            if (!singleDic.TryGetValue(holder, out var byEvent))
            {
                byEvent = new Dictionary<string, EventInstance>();
                singleDic[holder] = byEvent;
            }

            if (!byEvent.TryGetValue(eventPath, out var instance) || !IsPlaying(instance))
            {
                instance = CreateInstance(eventPath);
                byEvent[eventPath] = instance;
                instance.start();
            }

            return instance;
        }

        private static EventInstance CreateInstance(string eventPath)
        {
            var instance = RuntimeManager.CreateInstance(eventPath);
            instance.setVolume(SoundConfig.SoundEffectVolume);
            return instance;
        }

        private static void Place(EventInstance instance, Vector3 position, float progress)
        {
            instance.set3DAttributes(RuntimeUtils.To3DAttributes(position));
            if (progress >= 0f)
            {
                instance.setParameterByName(ProgressParameter, progress);
            }
        }

        private static bool IsPlaying(EventInstance instance)
        {
            instance.getPlaybackState(out var state);
            return state != PLAYBACK_STATE.STOPPED;
        }

        private static void Release(EventInstance instance)
        {
            instance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            instance.release();
        }

        private static IEnumerable<EventInstance> AllInstances()
        {
            foreach (var instance in dic.Values)
            {
                yield return instance;
            }

            foreach (var byEvent in singleDic.Values)
            {
                foreach (var instance in byEvent.Values)
                {
                    yield return instance;
                }
            }
        }
    }
}
