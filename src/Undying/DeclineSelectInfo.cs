using System;

namespace Undying
{
    /// <summary>
    /// The two declines the decline select window offers, one of which is taken.
    /// </summary>
    [Serializable]
    public class DeclineSelectInfo
    {
        public string option1;

        public string option2;
    }
}
