using UnityEngine;

/// <summary>
/// Counts remainTime down by each frame's delta time and destroys the whole GameObject once it
/// drops below zero.
/// </summary>
public class DelayDestroy : MonoBehaviour
{
    public float remainTime;

    private void Update()
    {
        remainTime -= Time.deltaTime;
        // The check is strictly less than zero. A start value of 10 lasts just over 10 seconds,
        // and 0 is destroyed on the first frame with a positive delta.
        if (remainTime < 0)
        {
            Destroy(gameObject);
        }
    }
}
