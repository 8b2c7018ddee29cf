using System.Threading;
using Cysharp.Threading.Tasks;

namespace Undying
{
    /// <summary>
    /// One cough of a character: why, the task that plays it and the source that cancels it.
    /// </summary>
    public class CoughContext
    {
        public CoughType Type { get; set; }

        public CancellationTokenSource TokenSource { get; set; }

        public AsyncLazy CoughTask { get; set; }
    }
}
