/*
 * Extension that hands text to a TextChop on the same object; if there is none, the Text is left
 * unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using Undying;

public static class TextExtendChop
{
    public static void SetChopText(this Text textComponent, string text)
    {
        if (textComponent.TryGetComponent(out TextChop textChop))
        {
            textChop.Chop(text);
        }
    }
}
