using System;

namespace Undying.Actor
{
    [Serializable]
    public class OreActor
    {
    }
}
