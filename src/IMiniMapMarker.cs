using Undying;
using UnityEngine;

/// <summary>
/// A marker on the minimap for something in the world; when its owner is out of sight the
/// marker's out-of-sight arrow is shown instead.
/// </summary>
public interface IMiniMapMarker
{
    IMinimapActor Owner { get; }

    Vector3 Position { get; }

    Vector3 LocalPosition { get; }

    float EulerY { get; }

    Transform MarkerOutOfSight { get; set; }

    bool ShouldShow { get; }

    bool IgnoreDistance { get; }

    bool isImportant { get; }

    void SetMarkerActive(bool active);

    void SetLocalPosition(Vector3 position);

    void SetLocalRotation(Quaternion rotation);
}

/// <summary>
/// A part of the minimap that is revealed once the player has explored it.
/// </summary>
public interface IMiniMapProxy
{
    string UniqueId { get; }

    void SetExploreState(bool explored);
}
