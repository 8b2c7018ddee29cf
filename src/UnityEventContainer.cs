/*
 * Holds a UnityEvent set in the Inspector; Call invokes it.
 */
using UnityEngine;
using UnityEngine.Events;

public class UnityEventContainer : MonoBehaviour
{
    [SerializeField] UnityEvent unityEvent = null;
  
    public void Call()
    {
        unityEvent.Invoke();
    }
}
