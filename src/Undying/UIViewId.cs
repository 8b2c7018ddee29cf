using System;

namespace Undying
{
    /// <summary>
    /// A view's address: its category and its name.
    /// </summary>
    [Serializable]
    public struct UIViewId
    {
        public string Category;
        public string Name;
    }
}
