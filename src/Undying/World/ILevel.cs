using System;
using System.Collections.Generic;
using Undying.Actor;

namespace Undying.World
{
    /// <summary>
    /// A level's saved state: its actors, kept by their serialized ids.
    /// </summary>
    public interface ILevel
    {
        Dictionary<Guid, IActor> Actors { get; }

        string GetLevelId();

        IActor GetActor(Guid serializeId);

        bool HasActor(Guid serializeId);

        void AddActor(IActor actor);
    }
}
