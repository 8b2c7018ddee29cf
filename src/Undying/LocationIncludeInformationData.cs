/*
 * Serializable record pairing a location id with its list of location information entries.
 */
using System;
using System.Collections.Generic;
using Undying.World;

namespace Undying
{
    [Serializable]
    public class LocationIncludeInformationData
    {
        public string locationId;
        public List<LocationInformation> Informations;
    }
}
