/*
 * Draws a line through a list of anchor transforms, refreshed every frame in both edit mode and
 * play mode.
 */
using System.Collections.Generic;
using UnityEngine;

//锚线
[ExecuteAlways]
public class AnchorLine : MonoBehaviour
{
    [SerializeField]
    private LineRenderer lineRenderer;
    //锚点transform列表
    [SerializeField]
    private List<Transform> anchors = new List<Transform>();

    void Start()
    {

    }

    void Update()
    {
        if (lineRenderer == null || anchors ==null)
            return;
        lineRenderer.positionCount = anchors.Count;
        for (int i = 0; i < anchors.Count; i++)
        {
            // A null anchor leaves its point at whatever position that index already held.
            if (anchors[i] == null)
                continue;
            lineRenderer.SetPosition(i, anchors[i].position);
        }
    }
}
