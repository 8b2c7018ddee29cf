using UnityEngine;

public class SpawnPoint : MonoBehaviour
{
    [SerializeField]
    string id;

    [SerializeField]
    bool worldMap;

    [SerializeField]
    Transform partnerAnchor;

    /// <summary>
    /// 是否是世界地图的刷新点
    /// </summary>
    public bool WorldMap => worldMap;

    /// <summary>
    /// 刷新点ID
    /// </summary>
    public string Id => id;

    /// <summary>
    /// 主角刷新点坐标
    /// </summary>
    public Vector3 MainPlayerPosition => transform.position;

    /// <summary>
    /// 主角朝向
    /// </summary>
    public Vector3 MainPlayerFaceTo => transform.forward;

    /// <summary>
    /// 角色刷新点坐标
    /// </summary>
    public Vector3 PartnerPosition => partnerAnchor ? partnerAnchor.position : MainPlayerPosition;

    /// <summary>
    /// 角色朝向
    /// </summary>
    public Vector3 PartnerFaceTo => partnerAnchor ? partnerAnchor.forward : MainPlayerFaceTo;
}
