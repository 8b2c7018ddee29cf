/*
 * Holds the head, body and suit costume ids chosen for one character and converts them to and from
 * a save record. A new instance starts with the default ids. Load replaces any null or empty saved
 * id with the matching default.
 */
using UnityEngine.AddressableAssets;

namespace Undying.Costumes
{
    public class CharacterCostumes
    {
        public static string DefaultHeadId = "000_H";
        public static string DefaultBodyId = "000_B";
        public static string DefaultSuitId = "000_S";

        public string HeadId;
        public string BodyId;
        public string SuitId;

        public CharacterCostumes()
        {
            HeadId = DefaultHeadId;
            BodyId = DefaultBodyId;
            SuitId = DefaultSuitId;
        }

        public static bool IsDefaultItem(string costumeId)
        {
            // Null, empty or any id starting with "000" counts as default, so "000_H" and "000_X"
            // both return true.
            return string.IsNullOrEmpty(costumeId) || costumeId.StartsWith("000");
        }

        void EnsureNotEmpty()
        {
            if (string.IsNullOrEmpty(HeadId))
                HeadId = DefaultHeadId;
            if (string.IsNullOrEmpty(BodyId))
                BodyId = DefaultBodyId;
            if (string.IsNullOrEmpty(SuitId))
                SuitId = DefaultSuitId;
        }

        public void Load(CharacterCostumesData data)
        {
            HeadId = data.HeadId;
            BodyId = data.BodyId;
            SuitId = data.SuitId;
            EnsureNotEmpty();
        }

        public CharacterCostumesData Save()
        {
            var data = new CharacterCostumesData();
            data.HeadId = HeadId;
            data.BodyId = BodyId;
            data.SuitId = SuitId;
            return data;
        }
    }
}
