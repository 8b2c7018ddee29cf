// Stand-in for the engine's audio: sources keep what is set on them; nothing is heard.
namespace UnityEngine
{
    public partial class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1f;
    }

    public partial class AudioClip : Object
    {
    }
}
