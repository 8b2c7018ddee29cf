using UnityEngine;
using DG.Tweening;
using Undying.GameData;
using Undying.Item;
using Undying.Service;

/// <summary>
/// Component with empty Start and Update; it holds no state and reacts to nothing.
/// </summary>
public class INPCAttriubteObserver : MonoBehaviour
{
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
	}
}
