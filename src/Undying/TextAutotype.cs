/*
 * Reveals a line of rich text one visible character at a time and keeps the supported tags
 * balanced, so each partial string is valid markup. DoRunLine is a coroutine that raises
 * onLinePreStart, then onLineUpdate with each growing string, then onLineEnd. It also stores the
 * text, so that DoRunLineImmediately can later publish the full line in one step. The two tag
 * checkers parse a tag that starts at a '<' and report where it ends.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions; 
using UnityEngine;

namespace Undying
{
    public class TextAutotype
    {
        public UnityEventString           onLinePreStart;
        public UnityEventString           onLineUpdate;
        public UnityEngine.Events.UnityEvent onLineEnd;
        public UnityEngine.Events.UnityEvent onDialogComplete;
        public UnityEventString           onFirstLine;

        /// <summary>
        /// These tags are matched by exact name, after the spaces inside the brackets have been
        /// removed.
        /// </summary>
        private readonly string[] simpleTags = { "b", "i" };
        /// <summary>
        /// These tags match when the bracket content contains the name, so &lt;color=#fff&gt; and
        /// &lt;size=20&gt; both match. Speed tags are consumed and never reach the output.
        /// </summary>
        private readonly string[] paramTags  = { "size", "color" , "speed"};

        private string _currWholeText;

        public TextAutotype()
        {
            onLinePreStart   = new UnityEventString();
            onLineUpdate     = new UnityEventString();
            onLineEnd        = new UnityEngine.Events.UnityEvent();
            onDialogComplete = new UnityEngine.Events.UnityEvent();
            onFirstLine      = new UnityEventString();
        }

        /// <summary>
        /// textSpeed is the delay in seconds before each visible character. Zero or less publishes
        /// wholeText unchanged in one update, tags included. WaitForSecondsRealtime makes the
        /// timing ignore Time.timeScale.
        /// </summary>
        public IEnumerator DoRunLine(string preStartText, string wholeText, float textSpeed, bool _isZombieLanguage)
        {
            _currWholeText = wholeText;

            onLinePreStart?.Invoke(preStartText);

            if (textSpeed > 0)
            {
                float speed = textSpeed;

                string tag  = "";
                string tagWithoutParam = "";

                bool delaySetDefaultSpeed = false;

                // prefixes[j] and postfixes[j] describe the same open tag and are always added and
                // removed together. disposableFixed holds markers that are emitted once, ahead of
                // the next visible character.
                var prefixes        = new List<string>();
                var postfixes       = new List<string>();
                var disposableFixed = new List<string>();

                // Zombie speech first plays a preamble of GetZombieLanguageCount steps, and step i
                // shows i + 1 tokens. With a count of 3, the updates carry 1, 2 and then 3 tokens,
                // each after one delay.
                if (_isZombieLanguage)
                {
                    var tempbuilder = new StringBuilder();
                    int count       = DialogueService.GetZombieLanguageCount();
                    for (int i = 0; i < count; i++)
                    {
                        tempbuilder.Clear();
                        for (int c = 0; c <= i; c++)
                        {
                            string token = DialogueService.GetZombieLanguageSingle();
                            tempbuilder.Append(token);
                        }
                        onLineUpdate?.Invoke(tempbuilder.ToString());

                        yield return new WaitForSecondsRealtime(speed);
                    }
                }

                // This builder is never cleared. Each visible character is appended wrapped in all
                // the open tags, so for <b>ab</b> the updates are <b>a</b> and then
                // <b>a</b><b>b</b>.
                var stringBuilder = new StringBuilder();

                for (int i = 0; i < wholeText.Length; i++)
                {
                    if (wholeText[i] == '<')
                    {
                        var gt = -1;
                        if (CheckIsPostfixTag(i, ref wholeText, out gt, out tag))
                        {
                            for (int j = 0; j < postfixes.Count; j++)
                            {
                                // This closes the first open tag with this name. A closing tag
                                // with no open match changes nothing.
                                if (postfixes[j] == "</" + tag + ">")
                                {
                                    prefixes.RemoveAt(j);

                                    postfixes.RemoveAt(j);

                                    break;
                                }
                            }

                            // The speed is reset only after the next visible character, so that
                            // character still waits at the tagged delay.
                            if (tag.Contains("speed"))
                            {
                                delaySetDefaultSpeed = true;
                            }

                            // Scanning resumes after the '>', so the tag's own characters are
                            // never typed.
                            i = gt;
                        }
                        else if (CheckIsPrefixTag(i, ref wholeText, out gt, out tag, out tagWithoutParam))
                        {
                            if (tag.Contains("speed"))
                            {
                                // The tag has its spaces removed, so for speed=0.05, skipping the
                                // six characters of "speed=" leaves 0.05. The invariant culture
                                // reads the dot as the decimal point.
                                speed = float.Parse(tag.Substring(6, tag.Length - 6), CultureInfo.InvariantCulture);
                            }
                            else if (tag == "GameHighScore")
                            {
                                // This marker is emitted once, ahead of the next visible
                                // character, and is never closed.
                                disposableFixed.Add("<GameHighScore>");
                            }
                            else
                            {
                                prefixes.Add("<" + tag + ">");

                                // tagWithoutParam is the bare tag name, so "<color=#fff>" is closed
                                // with "</color>".
                                postfixes.Add("</" + tagWithoutParam + ">");
                            }

                            i = gt;
                        }
                    }
                    else
                    {
                        yield return new WaitForSecondsRealtime(speed);

                        foreach (var s in prefixes)
                        {
                            stringBuilder.Append(s);
                        }

                        for (int j = disposableFixed.Count - 1; j >= 0; j--)
                        {
                            stringBuilder.Append(disposableFixed[j]);
                            disposableFixed.RemoveAt(j);
                        }

                        stringBuilder.Append(wholeText[i]);
                        // length marks the end of the character, so postfixLength below counts
                        // only the closing tags appended for it. With <b> open, postfixLength is
                        // 4.
                        var length = stringBuilder.Length;

                        for (int j = postfixes.Count - 1; j >= 0; j--)
                        {
                            stringBuilder.Append(postfixes[j]);
                        }

                        var postfixLength = stringBuilder.Length - length;
                        var content       = stringBuilder.ToString();

                        int count = DialogueService.GetZombieLanguageCount();

                        if (_isZombieLanguage)
                        {
                            var unseenBuilder = new StringBuilder();
                            // Noise tokens pad the line, but never more than the part of wholeText
                            // left after this character, less postfixLength. For example, 20
                            // characters, i = 5 and no open tags give min(count, 14). A value
                            // below 1 adds nothing. The noise goes into content and not into the
                            // builder, so the next update replaces it.
                            var noiseCount    = Mathf.Min(count, wholeText.Length - 1 - postfixLength - i);
                            unseenBuilder.Clear();
                            for (var k = 0; k < noiseCount; k++)
                            {
                                var token = DialogueService.GetZombieLanguageSingle();
                                unseenBuilder.Append(token);
                            }
                            content += unseenBuilder.ToString();
                        }

                        onLineUpdate?.Invoke(content);

                        if (delaySetDefaultSpeed)
                        {
                            speed             = textSpeed;
                            delaySetDefaultSpeed = false;
                        }
                    }
                }
            }
            else
            {
                onLineUpdate?.Invoke(wholeText);
            }

            onLineEnd?.Invoke();

            yield return new WaitForEndOfFrame();
        }

        /// <summary>
        /// Publishes the text last given to DoRunLine in one update and then raises onLineEnd, so
        /// DoRunLine must have run first. It does not stop a running DoRunLine. Only speed tags are
        /// stripped, and every other character is copied, so the other markup stays in place.
        /// </summary>
        public void DoRunLineImmediately()
        {
            var builder = new StringBuilder();

            for (var i = 0; i < _currWholeText.Length; i++)
            {
                if (_currWholeText[i] == '<')
                {
                    var gt = -1;
                    var tag = "";
                    if (CheckIsPostfixTag(i, ref _currWholeText, out gt, out tag))
                    {
                        // A closing tag other than speed falls through and is copied as plain
                        // characters.
                        if (tag == "speed")
                        {
                            i = gt;
                            continue;
                        }
                    }
                    else
                    {
                        var tagWithoutParam = "";
                        if (CheckIsPrefixTag(i, ref _currWholeText, out gt, out tag, out tagWithoutParam))
                        {
                            if (tagWithoutParam == "speed")
                            {
                                i = gt;
                                continue;
                            }
                        }
                    }
                }

                builder.Append(_currWholeText[i]);
            }

            onLineUpdate?.Invoke(builder.ToString());
            onLineEnd?.Invoke();
        }

        /// <summary>
        /// Scans from the '&lt;' at lt to a '&gt;' and tests the content, with spaces removed,
        /// against the simple tags, then the parameter tags, then GameHighScore. For
        /// &lt;color=red&gt;, gt is the index of the '&gt;', tag is "color=red" and tagWithoutParam
        /// is "color".
        /// </summary>
        private bool CheckIsPrefixTag(int lt, ref string wholeText, out int gt, out string tag, out string tagWithoutParam)
        {
            for (int i = lt + 1; i < wholeText.Length; i++)
            {
                if (wholeText[i] == '>')
                {
                    var residueContent = Regex.Replace(wholeText.Substring(lt + 1, i - lt - 1), " ", "");

                    foreach (var t in simpleTags)
                    {
                        if (residueContent == t)
                        {
                            gt            = i;
                            tag           = residueContent;
                            tagWithoutParam = residueContent;
                            return true;
                        }
                    }

                    foreach (var t in paramTags)
                    {
                        if (residueContent.Contains(t))
                        {
                            gt            = i;
                            tag           = residueContent;
                            tagWithoutParam = t;
                            return true;
                        }
                    }

                    if (residueContent == "GameHighScore")
                    {
                        gt            = i;
                        tag           = residueContent;
                        tagWithoutParam = residueContent;
                        return true;
                    }
                }
            }

            gt  = -1;
            tag = "";
            tagWithoutParam = "";
            return false;
        }

        /// <summary>
        /// Accepts only closing tags, where the content must be '/' followed by a simple or
        /// parameter tag name. tag returns that name without the slash.
        /// </summary>
        private bool CheckIsPostfixTag(int lt, ref string wholeText, out int gt, out string tag)
        {
            for (int i = lt + 1; i < wholeText.Length; i++)
            {
                if (wholeText[i] == '>')
                {
                    var residueContent = Regex.Replace(wholeText.Substring(lt + 1, i - lt - 1), " ", "");

                    foreach (var t in simpleTags)
                    {
                        if (residueContent == "/" + t)
                        {
                            gt  = i;
                            tag = t;
                            return true;
                        }
                    }

                    foreach (var t in paramTags)
                    {
                        if (residueContent == "/" + t)
                        {
                            gt  = i;
                            tag = t;
                            return true;
                        }
                    }
                }
            }

            gt  = -1;
            tag = "";
            return false;
        }
    }
}
