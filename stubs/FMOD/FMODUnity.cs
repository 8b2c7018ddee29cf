// Stand-in for FMOD's Unity integration (namespace FMODUnity): RuntimeManager, RuntimeUtils, EventReference and StudioEventEmitter.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    [Serializable]
    public struct EventReference
    {
        public GUID Guid;
        public string Path;

        public bool IsNull => Guid.IsNull;
    }

    /// <summary>
    /// Holds the studio system and makes event instances. No banks are loaded: an event path
    /// stands for itself and its id is derived from the path, so the same path always gives the
    /// same id.
    /// </summary>
    public static class RuntimeManager
    {
        private static FMOD.Studio.System studioSystem;
        private static readonly Dictionary<GUID, string> paths = new Dictionary<GUID, string>();

        public static FMOD.Studio.System StudioSystem => studioSystem ??= new FMOD.Studio.System();

        public static GUID PathToGUID(string path)
        {
            if (string.IsNullOrEmpty(path)) return default;
            byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(path));
            var id = new GUID(new Guid(hash));
            paths[id] = path;
            return id;
        }

        public static EventDescription GetEventDescription(string path) => new EventDescription { path = path, id = PathToGUID(path) };

        /// <summary>
        /// An id not recorded by an earlier path lookup gives a default, invalid description here,
        /// so CreateInstance returns an invalid handle. FMOD's RuntimeManager throws
        /// EventNotFoundException instead.
        /// </summary>
        public static EventDescription GetEventDescription(GUID id)
        {
            return paths.TryGetValue(id, out string path) ? new EventDescription { path = path, id = id } : default;
        }

        public static EventInstance CreateInstance(string path)
        {
            GetEventDescription(path).createInstance(out EventInstance instance);
            return instance;
        }

        public static EventInstance CreateInstance(GUID id)
        {
            GetEventDescription(id).createInstance(out EventInstance instance);
            return instance;
        }

        public static EventInstance CreateInstance(EventReference reference)
        {
            // A reference with a null id is looked up by its path here; FMOD's CreateInstance for
            // an EventReference goes by the id alone.
            return reference.Guid.IsNull ? CreateInstance(reference.Path) : CreateInstance(reference.Guid);
        }
    }

    public static class RuntimeUtils
    {
        public static VECTOR ToFMODVector(this Vector3 v) => new VECTOR { x = v.x, y = v.y, z = v.z };

        public static ATTRIBUTES_3D To3DAttributes(Vector3 position)
        {
            return new ATTRIBUTES_3D
            {
                position = position.ToFMODVector(),
                forward = Vector3.forward.ToFMODVector(),
                up = Vector3.up.ToFMODVector(),
            };
        }
    }

    /// <summary>A component that plays one event while it is enabled.</summary>
    public class StudioEventEmitter : MonoBehaviour
    {
        public EventReference EventReference;
        protected EventInstance instance;

        public EventInstance EventInstance => instance;

        public bool IsPlaying()
        {
            if (!instance.isValid()) return false;
            instance.getPlaybackState(out PLAYBACK_STATE state);
            return state != PLAYBACK_STATE.STOPPED;
        }

        public void Play()
        {
            if (!instance.isValid()) instance = RuntimeManager.CreateInstance(EventReference);
            instance.set3DAttributes(RuntimeUtils.To3DAttributes(transform.position));
            instance.start();
        }

        public void Stop()
        {
            if (!instance.isValid()) return;
            instance.stop(STOP_MODE.ALLOWFADEOUT);
            instance.release();
            instance = default;
        }

        protected virtual void OnEnable() => Play();
        protected virtual void OnDisable() => Stop();
    }
}
