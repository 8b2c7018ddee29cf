// Stand-in for Odin Inspector's attributes (Sirenix.OdinInspector): inspector hints that change nothing at run time.
using System;

namespace Sirenix.OdinInspector
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class ButtonAttribute : Attribute
    {
        public ButtonAttribute()
        {
        }

        public ButtonAttribute(string name)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class TitleGroupAttribute : Attribute
    {
        public TitleGroupAttribute(string title, string subtitle = null)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class ShowInInspectorAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class LabelTextAttribute : Attribute
    {
        public LabelTextAttribute(string text)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class MinValueAttribute : Attribute
    {
        public MinValueAttribute(double minValue)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class SuffixAttribute : Attribute
    {
        public SuffixAttribute(string suffix)
        {
        }
    }
}
