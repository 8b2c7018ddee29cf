using System;
using Undying;

/// <summary>
/// A lasting decline of Anling (a talent lost to the infection).
/// </summary>
[Serializable]
public class Decline : Effect
{
    public Decline(Guid guid, string id) : base(guid, id)
    {
    }
}
