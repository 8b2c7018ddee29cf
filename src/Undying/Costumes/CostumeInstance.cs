/*
 * Pairs a costume's config entry with the scene object spawned for it. Destroy removes that object
 * and clears the reference, so a later call does nothing.
 */
using UnityEngine;

namespace Undying.Costumes
{
    public class CostumeInstance
    {
        public CostumeInfo costumeInfo;
        public GameObject costumeObj;

        public CostumeInstance(CostumeInfo info, GameObject costumeObject)
        {
            costumeInfo = info;
            costumeObj = costumeObject;
        }

        public void Destroy()
        {
            if (costumeObj != null)
            {
                UnityEngine.Object.Destroy(costumeObj);
                costumeObj = null;
            }
        }
    }
}
