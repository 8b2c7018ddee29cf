/*
 * Keeps a serialized reference to a CommonInventory on a scene component.
 */
using Undying.Inventory;
using UnityEngine;
using DG.Tweening;

public class AOTRef : MonoBehaviour
{
    public CommonInventory commonInventory;
}
