// Stand-in for the engine's development console flag: there is no console window here.
namespace UnityEngine
{
    public static partial class Debug
    {
        public static bool developerConsoleVisible { get; set; }
    }
}
