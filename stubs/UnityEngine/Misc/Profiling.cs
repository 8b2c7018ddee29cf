// Stand-in for UnityEngine.Profiling: samples are not measured here.
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static void BeginSample(string name)
        {
        }

        public static void EndSample()
        {
        }
    }
}
