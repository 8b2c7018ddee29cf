// Stand-in for UnityEngine.U2D and the 2D animation sprite library: assets that hold sprites by name.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.U2D
{
    public partial class SpriteAtlas : Object
    {
        internal readonly List<Sprite> sprites = new List<Sprite>();

        // A copy of the packed sprite of that name, as the engine hands out; null when the atlas has none.
        public Sprite GetSprite(string name)
        {
            var s = sprites.FirstOrDefault(x => x != null && x.name == name);
            return s == null ? null : Instantiate(s);
        }
    }
}

namespace UnityEngine.Experimental.U2D.Animation
{
    public partial class SpriteLibrary : Behaviour
    {
        internal readonly Dictionary<(string, string), Sprite> sprites = new Dictionary<(string, string), Sprite>();

        public Sprite GetSprite(string category, string label) => sprites.TryGetValue((category, label), out var s) ? s : null;
    }
}
