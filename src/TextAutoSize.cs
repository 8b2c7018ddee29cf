/*
 * Shrinks a UI Text's font size one point at a time until the generator can show every character
 * except color tag markup. Whenever the text changes, it starts again from the font size read in
 * Start.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;

public class TextAutoSize : MonoBehaviour
{
    private Text textComponent;

    private string currTextValue;

    private RectTransform rectTransform;

    private TextGenerator generator;

    private int initialFontSize;

    private string richColorStart = @"<color=(.*?)>";
    
    private string richColorEnd = @"</color>";

    private int richLableLength;
    
    private void Start()
    {
        textComponent = GetComponent<Text>();
        rectTransform = textComponent.GetComponent<RectTransform>();
        currTextValue = textComponent.text;
        generator = new TextGenerator();
        initialFontSize = textComponent.fontSize;
        if (!String.IsNullOrEmpty(currTextValue))
        {
            GetRichTextLenght();
            UpdateTextSize();
        }
    }

    /// <summary>
    /// Counts the characters of &lt;color=...&gt; and &lt;/color&gt; tags.
    /// "&lt;color=red&gt;Hi&lt;/color&gt;" has 21 characters, 19 of them in tags, so 2 must be
    /// visible.
    /// </summary>
    private void GetRichTextLenght()
    {
        richLableLength = 0;
        Regex rx = new Regex(richColorStart);
        MatchCollection collection = rx.Matches(textComponent.text);

        for (int i = 0; i < collection.Count; i++)
        {
            if (collection[i].Length > 0)
            {
                richLableLength += collection[i].Length;
            }
        }
        Regex rx2 = new Regex(richColorEnd);
        MatchCollection collection2 = rx2.Matches(textComponent.text);

        for (int i = 0; i < collection2.Count; i++)
        {
            if (collection2[i].Length > 0)
            {
                richLableLength += collection2[i].Length;
            }
        }
    }

    private void Update()
    {
        if (currTextValue != textComponent.text)
        {
            // Resetting first lets a shorter text grow back to the initial size.
            textComponent.fontSize = initialFontSize;
            GetRichTextLenght();
            UpdateTextSize();
        }
    }

    private void UpdateTextSize()
    {
        TextGenerationSettings generationSettings = textComponent.GetGenerationSettings(rectTransform.rect.size);
        generator.Populate(textComponent.text, generationSettings);

        // Each shrink recurses once, so the depth is at most the starting font size. Shrinking
        // stops at size 1 even if the text still does not fit.
        if (generator.characterCountVisible < textComponent.text.Length - richLableLength && textComponent.fontSize > 1)
        {
            textComponent.fontSize = textComponent.fontSize - 1;
            UpdateTextSize();
        }

        else
        {
            // Reached once the text fits or the size reaches 1, so Update reruns only when the
            // text changes again.
            currTextValue = textComponent.text;
        }
    }
}
