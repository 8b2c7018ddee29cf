/*
 * Asset holding the three cover sprites KeySettingButton uses for its non-Normal states.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "UndyingUI/KeySettingSprites")]
public class KeySettingSprites : ScriptableObject
{
    public Sprite ChangingKeySprite;
    public Sprite ChangedKeySprite;
    public Sprite EmptyKeySprite;
}
