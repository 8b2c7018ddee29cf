/*
 * Holds inspector-set data for a map point: its type, a distance and a direction with the points
 * they refer to, follow-on points, and four per-side integers.
 */
using UnityEngine;

public class PointInfo : MonoBehaviour
{
    public enum PointType { SingleInfo = 0, DoubleInfo = 1, Home = 2 }
    public PointType type;

    [Range(1, 10)]
    public int _distanceRange;//設置距離的範圍 (給放在" 方向 "的Point用)

    public int _distanceInfo;//被設置的距離，距離中心點的資訊
    public PointInfo _distanceInfoFor;

    public Vector2 _directionInfo;//被設置的方向，方向中心點的資訊
    public PointInfo _directionInfoFor;

    public PointInfo _postDistanceInfo;
    public PointInfo _postDirectionInfo;

    public int _northSence;
    public int _southSence;
    public int _westSence;
    public int _eastSence;
}
