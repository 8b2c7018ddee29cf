// Stand-in for UnityEngine.U2D and the 2D animation sprite library: assets that hold sprites by name.
namespace UnityEngine.U2D
{
    public partial class SpriteAtlas : Object
    {
    }
}

namespace UnityEngine.Experimental.U2D.Animation
{
    public partial class SpriteLibrary : Behaviour
    {
    }
}
