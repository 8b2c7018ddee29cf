/*
 * Watches a UI Text and, whenever its text or font size changes, re-wraps it so that a line does
 * not begin with one of the listed closing punctuation marks. It lays the text out with a
 * TextGenerator and, for each such line, looks at the character before it. If that character falls
 * in the listed code point ranges, a space is inserted before the last word of the previous line,
 * so that word can move down with the punctuation. Each edit rewrites the component's text and
 * lays it out again, so later lines are checked against the new wrapping.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Text.RegularExpressions;

public class JustifyText : MonoBehaviour
{
    private Text textComponent;

    private string currTextValue;

    private int initialFontSize;

    private string wordRegex = @"\w+(?=(\W|$))";  // 匹配完整单词的正则表达式
    
    /// <summary>
    /// Membership is tested one char at a time with Contains, so the separating spaces also count
    /// as members.
    /// </summary>
    private readonly string specialCharacters = ") ] ｝ 〕 〉 》 」 』 】 〙 〗 〟 ’ ” ｠» ヽ ヾ  ‐ ゠ – 〜 ? ! ‼ ⁇ ⁈ ⁉ ・ 、 % , . : ; 。 ！ ？ ］ ） ： ； ＝ } ¢ ° † ‡ ℃ 〆 ％ ， ．";

    private readonly string emptyString = " ";

    private void Start()
    {
        textComponent = GetComponent<Text>();
        currTextValue = textComponent.text;
        initialFontSize = textComponent.fontSize;
    }

    private void Update()
    {
        // Runs when the text or font size differs from the stored values.
        if (currTextValue != textComponent.text || initialFontSize != textComponent.fontSize)
        {
            JustifyTheText();
            // Storing the text after justifying means the component's own edits do not trigger
            // another pass on the next frame.
            currTextValue = textComponent.text;
            initialFontSize = textComponent.fontSize;
        }
    }

    public void JustifyTheText()
    {
        TextGenerator generator = new TextGenerator();
        RectTransform rectTransform = textComponent.GetComponent<RectTransform>();
        // The settings use the current rect size, so the wrapping matches what the Text component
        // draws.
        TextGenerationSettings settings = textComponent.GetGenerationSettings(rectTransform.rect.size);
        generator.Populate(textComponent.text, settings);

        // lineCount is reread on every pass, so lines created by an inserted space are visited
        // too.
        for (int i = 0; i < generator.lineCount; i++)
        {
            int lineStartIndex = generator.lines[i].startCharIdx;
            if (lineStartIndex < textComponent.text.Length)
            {
                char firstLetter = textComponent.text[lineStartIndex];
                if (specialCharacters.Contains(firstLetter) && lineStartIndex > 0)
                {
            
                    int previousLetterInd = lineStartIndex - 1;
                    char previousLetter = textComponent.text[previousLetterInd];
                    // True when the preceding character lies in any of the listed ranges.
                    // Characters outside them, such as CJK ideographs, take the else branch.
                    var isWesternCharacter = (previousLetter >= 0x0020 && previousLetter <= 0x02AF) || // Latin
                                             (previousLetter >= 0x0370 && previousLetter <= 0x0482) || // Greek
                                             (previousLetter >= 0x0500 && previousLetter <= 0x052F) || // Cryllic
                                             (previousLetter >= 0x0590 && previousLetter <= 0x05FF) || // Hebrew
                                             (previousLetter >= 0x0600 && previousLetter <= 0x077F) || // Arabic    
                                             (previousLetter >= 0x0900 && previousLetter <= 0x0D7F) || // Indian
                                             (previousLetter >= 0x0E00 && previousLetter <= 0x0E7F) || // Thai
                                             (previousLetter >= 0x3041 && previousLetter <= 0x3096) || // Hiragana
                                             (previousLetter >= 0x30A1 && previousLetter <= 0x30FA) || // Katakana
                                             (previousLetter >= 0x0600 && previousLetter <= 0x077F) ||
                                             (previousLetter >= 0x0900 && previousLetter <= 0x0D7F) ||
                                             (previousLetter >= 0x0E00 && previousLetter <= 0x0E7F) ||
                                             (previousLetter >= 0x3041 && previousLetter <= 0x3096) ||
                                             (previousLetter >= 0x30A1 && previousLetter <= 0x30FA) ||
                                             (previousLetter >= 0x0600 && previousLetter <= 0x077F);
                                          
                    if (isWesternCharacter)
                    {
                        var previousLineStart = generator.lines[i - 1].startCharIdx;
                        var previousLine = textComponent.text.Substring(previousLineStart, lineStartIndex - previousLineStart);
                        var regex = new Regex(wordRegex);
                        Match match = regex.Match(previousLine);
                        while (match.Success && match.NextMatch().Success) match = match.NextMatch();
                        if (match.Success)
                        {
                            int length = match.Length;
                            int startIndex = previousLineStart + match.Index;
                            // The added space before that word gives the generator a break point
                            // there, so the word can wrap onto the next line together with the
                            // punctuation. The text is laid out again before the loop continues.
                            textComponent.text = textComponent.text.Insert(startIndex, emptyString);
                            generator.Populate(textComponent.text, settings);
                        }
                    }
                    
                    else
                    {
                        if (previousLetter == ' ')
                        {
                            textComponent.text = textComponent.text.Remove(previousLetterInd, 1);
                            generator.Populate(textComponent.text, settings);
                        }
                    }
                }
            }
        }
    }
}
