/*
 * Holds a boat-preparation actor's level, required items and whether all preparation is done.
 */
using System.Collections.Generic;

namespace Undying.Actor
{
    public class BoatPrepareActor : GameActor
    {
        public BoatPrepareLevel level;
        public List<BoatItemRequirement> itemRequirements;
        public bool isAllPrepareDone;


    }
}
