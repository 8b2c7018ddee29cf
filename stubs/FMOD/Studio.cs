// Stand-in for the FMOD Studio API (namespace FMOD.Studio): event instances, descriptions, buses and the studio system, keeping what is set.
using System.Collections.Generic;

namespace FMOD.Studio
{
    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE,
    }

    public enum PLAYBACK_STATE
    {
        PLAYING,
        SUSTAINING,
        STOPPED,
        STARTING,
        STOPPING,
    }

    /// <summary>The event an instance is made from: its path and id.</summary>
    public struct EventDescription
    {
        internal string path;
        internal GUID id;

        public bool isValid() => path != null;

        public RESULT getPath(out string value)
        {
            value = path;
            return path != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT createInstance(out EventInstance instance)
        {
            instance = path != null ? new EventInstance(new EventInstance.State(this)) : default;
            return path != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }
    }

    /// <summary>
    /// A handle to one playing event. No sound is made: the instance keeps its state, volume,
    /// pause flag, parameters and 3D attributes. Calls on a default or released handle return
    /// ERR_INVALID_HANDLE, as the real API does.
    /// </summary>
    public struct EventInstance
    {
        internal sealed class State
        {
            public EventDescription description;
            public PLAYBACK_STATE playbackState = PLAYBACK_STATE.STOPPED;
            public bool paused;
            public float volume = 1f;
            public ATTRIBUTES_3D attributes;
            public bool released;
            public readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
            public State(EventDescription description) { this.description = description; }
        }

        private State state;

        internal EventInstance(State state) { this.state = state; }

        private bool Valid => state != null && !state.released;

        public bool isValid() => Valid;

        // Drops this copy's hold on the instance: afterwards the handle is invalid.
        public void clearHandle() => state = null;

        /// <summary>
        /// The state goes straight to PLAYING; FMOD reports STARTING until its next update.
        /// </summary>
        public RESULT start()
        {
            if (!Valid) return RESULT.ERR_INVALID_HANDLE;
            state.playbackState = PLAYBACK_STATE.PLAYING;
            return RESULT.OK;
        }

        /// <summary>
        /// Any mode stops at once here; in FMOD, ALLOWFADEOUT passes through STOPPING while the
        /// fade plays out.
        /// </summary>
        public RESULT stop(STOP_MODE mode)
        {
            if (!Valid) return RESULT.ERR_INVALID_HANDLE;
            state.playbackState = PLAYBACK_STATE.STOPPED;
            return RESULT.OK;
        }

        /// <summary>
        /// The handle turns invalid at once here, even while playing; FMOD keeps a released
        /// instance alive until it has stopped.
        /// </summary>
        public RESULT release()
        {
            if (!Valid) return RESULT.ERR_INVALID_HANDLE;
            state.released = true;
            return RESULT.OK;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE value)
        {
            value = Valid ? state.playbackState : PLAYBACK_STATE.STOPPED;
            return Valid ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setPaused(bool paused)
        {
            if (!Valid) return RESULT.ERR_INVALID_HANDLE;
            state.paused = paused;
            return RESULT.OK;
        }

        public RESULT getPaused(out bool paused)
        {
            paused = Valid && state.paused;
            return Valid ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setVolume(float volume)
        {
            if (!Valid) return RESULT.ERR_INVALID_HANDLE;
            state.volume = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume)
        {
            volume = Valid ? state.volume : 0f;
            return Valid ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            if (!Valid) return RESULT.ERR_INVALID_HANDLE;
            state.parameters[name] = value;
            return RESULT.OK;
        }

        /// <summary>
        /// A parameter that was never set gives ERR_EVENT_NOTFOUND and 0 here; FMOD gives the
        /// parameter's default value when the event defines it.
        /// </summary>
        public RESULT getParameterByName(string name, out float value)
        {
            value = 0f;
            if (!Valid) return RESULT.ERR_INVALID_HANDLE;
            return state.parameters.TryGetValue(name, out value) ? RESULT.OK : RESULT.ERR_EVENT_NOTFOUND;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
        {
            if (!Valid) return RESULT.ERR_INVALID_HANDLE;
            state.attributes = attributes;
            return RESULT.OK;
        }
    }

    /// <summary>The studio system: keeps the global parameters.</summary>
    public class System
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            parameters[name] = value;
            return RESULT.OK;
        }

        public RESULT getParameterByName(string name, out float value)
        {
            return parameters.TryGetValue(name, out value) ? RESULT.OK : RESULT.ERR_EVENT_NOTFOUND;
        }
    }
}
