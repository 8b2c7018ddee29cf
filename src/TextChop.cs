/*
 * Inserts manual line breaks into a string and writes the result to the Text on the same object.
 * For Chinese, Japanese and traditional Chinese settings it breaks every charPerLineCn characters;
 * for other languages it wraps whole words at charPerLineEn.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Undying;

/// <summary>
/// 文本换行
/// </summary>
public class TextChop : MonoBehaviour {

    public int charPerLineCn;
    public int charPerLineEn;

    public void Chop(string text) {
        switch(SingletonData.GameSetting._language) {
            case GameLanguage.Chinese:
            case GameLanguage.Japanese:
            case GameLanguage.TradechineseTW:
            case GameLanguage.TradechineseHK:
                ChopCn(text);
                break;
            default:
                ChopEn(text);
                break;
        }
    }

    private void ChopCn(string text) {
        StringBuilder sb = new StringBuilder();
        int lineLength = 0;
        for(int i = 0; i < text.Length; ++ i) {
            sb.Append(text[i]);
            // Every character counts, spaces included: a limit of 2 turns "abcde" into
            // "ab\ncd\ne". A limit of 0 or less never matches, so no breaks are added.
            if(++lineLength == charPerLineCn) {
                sb.Append('\n');
                lineLength = 0;
            }
        }

        GetComponent<Text>().text = sb.ToString();
    }

    private void ChopEn(string text) {
        StringBuilder sb = new StringBuilder();
        int lineLength = 0;
        for(int i = 0; i < text.Length; ) {
            // 下一个单词的长度
            int nextExpandLength = GetNextExpandLength(text,i);

            // 添加单词
            if(charPerLineEn - lineLength >= nextExpandLength || lineLength == 0) {
                // Copies from i up to the next space. Since i sits on the word's leading space, a
                // wrapped line starts with that space: limit 10 turns "hello world" into "hello\n
                // world".
                do{
                    sb.Append(text[i ++]);
                    lineLength++;
                    if(i >= text.Length) break;
                }while(text[i] != ' ');
            }
            else if(lineLength > 0){
                sb.Append('\n');
                lineLength = 0;
            }
            else break;
        }

        GetComponent<Text>().text = sb.ToString();
    }

    private int GetNextExpandLength(string text, int index) {
        int start = index;
        // Returns the length of the run of spaces at index plus the word after it, so " world"
        // counts 6.
        for(; index < text.Length && text[index] == ' '; index ++);
        for(; index < text.Length && text[index] != ' '; index ++);
        return index - start;
    }
}
