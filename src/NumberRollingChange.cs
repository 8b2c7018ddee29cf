/*
 * Animates a rolling number column by sliding a root of digit labels 30 units per value, and
 * creates extra labels when a value goes past those already built. When the value reaches zero, a
 * separate transform pulses in scale after a delay. All tweens use SetUpdate(true), so they run on
 * unscaled time.
 */
using DG.Tweening;
using Cysharp.Threading.Tasks;
using System.Threading.Tasks;
using UnityEngine;

public class NumberRollingChange : MonoBehaviour
{
    public GameObject _text;
    public Transform _root;
    public Transform _zero;

    private int maxValue = 9;
    /// <summary>
    /// Starting at 999 means a first call with any other value animates.
    /// </summary>
    private int pastValue = 999;
    public async void ChangeNumber(int value)
    {
        if (value != pastValue)
        {
            if(value <= maxValue)
            {            
                _root.DOLocalMoveY(value * -30, 0.5f).SetUpdate(true);              
            }
            else
            {
                // With maxValue 9 and value 12, labels 10, 11 and 12 are created at y 300, 330 and
                // 360, maxValue becomes 12, and the root moves to -360.
                for (int i = maxValue + 1; i < value+1; i++)
                {                
                    GameObject go = Instantiate(_text, _root);
                    go.transform.localPosition = new Vector3(go.transform.localPosition.x, 30 * i, 0);
                    go.GetComponent<UnityEngine.UI.Text>().text = i.ToString();
                    
                }
                maxValue = value;
                _root.DOLocalMoveY(value * -30, 0.5f).SetUpdate(true);
            }
            if (value == 0)
            {
                // The pulse waits 500 ms, grows to 0.75 and then settles back at 0.5.
                await Task.Delay(500);
                _zero.DOScale(new Vector3(0.75f, 0.75f, 0.75f), 0.3f).SetUpdate(true).OnComplete(() =>
                {
                    _zero.DOScale(new Vector3(0.5f, 0.5f, 0.5f), 0.2f).SetUpdate(true);
                });
                
            }
           
            pastValue = value;
        }
       
        
    }
    
}
