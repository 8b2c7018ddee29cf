/*
 * One digit of a code input, changed by up and down buttons and shown in a text; SetSelect toggles
 * its arrows and highlight.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPasswordNum : MonoBehaviour
{
    [SerializeField] private Button upBtn;
    [SerializeField] private Button downBtn;
    [SerializeField] private Text numText;
    [SerializeField] GameObject hightlight;
    private int num;
    public int Num
    {
        get { return num; }
        set
        {
            // Out-of-range values snap to the opposite end instead of wrapping by modulo: 10 or 15
            // become 0, and -1 or -4 become 9.
            var wrappedValue = value;
            if (value > 9)
                wrappedValue = 0;
            else if (value < 0)
                wrappedValue = 9;

            num = wrappedValue;
            numText.text = num.ToString();
        }
    }

    public void SetSelect(bool select)
    {
        upBtn.gameObject.SetActive(select);
        downBtn.gameObject.SetActive(select);
        hightlight.SetActive(select);
    }

    public void OnUpButton()
    {
        Num += 1;
    }

    public void OnDownButton()
    {
        Num -= 1;
    }
}
