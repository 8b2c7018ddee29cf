/*
 * Places a sprite icon at one of three fixed heights above its parent and eases the sprite's alpha
 * toward a target value set by SetAlpha, at a rate scaled by speed.
 */
using UnityEngine;

public class IconOnTheHead : MonoBehaviour
{
    public enum iconHeight
    {
        low,normal,high
    }
    public SpriteRenderer _sprite;
    public float speed;
    float curAlpha;
     
    public void SetAlpha(float alpha)
    {
        curAlpha= alpha;
    }
    public void SetIconHeight(iconHeight height)
    {
        switch (height)
        {
            case iconHeight.low:
                transform.localPosition = new Vector3(0, 1.1f, 0);
                break;
            case iconHeight.normal:
                transform.localPosition = new Vector3(0, 2.1f, 0);
                break;
            case iconHeight.high:
                transform.localPosition=new Vector3(0, 3.1f, 0);
                break;
        }
    }
    private void FixedUpdate()
    {
        if (_sprite.color.a!= curAlpha)
        {
            Color color = _sprite.color;
            // In FixedUpdate, Time.deltaTime is the fixed step, so each step covers deltaTime
            // times speed of the remaining gap.
            color.a = Mathf.Lerp(color.a,curAlpha,Time.deltaTime*speed);
            _sprite.color=color;
        }
    }
}
