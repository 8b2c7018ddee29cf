/*
 * Collects the PatrolPoint components of this object's children once, in Awake, and exposes them
 * in child order through GetPoints.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary> 巡逻点根节点 </summary>
public class PatrolPointRoot : MonoBehaviour
{
    private List<PatrolPoint> points = new List<PatrolPoint>();
    public List<PatrolPoint> GetPoints => points;

    private void Awake()
    {
        RefreshPoint();
    }

    private void RefreshPoint()
    {
        points.Clear();
        int count = transform.childCount;
        for (int i = 0; i < count; i++)
        {
            // Only direct children are checked. Children without a PatrolPoint are skipped, and so
            // are deeper descendants.
            if (transform.GetChild(i).TryGetComponent(out PatrolPoint p))
            {
                points.Add(p);
            }
        }
    }
}
