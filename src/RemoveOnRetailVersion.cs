/*
 * As soon as it awakes, destroys the GameObject it sits on, together with that object's children.
 */
using UnityEngine;

public class RemoveOnRetailVersion : MonoBehaviour
{
    private void Awake()
    {
        Destroy(gameObject);
    }
}
