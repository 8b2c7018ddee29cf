/*
 * Keeps a static list of every enabled BodyPart, adding each one on enable and removing it on
 * disable.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Undying
{
    public class BodyPart : MonoBehaviour
    {
        public static List<BodyPart> BodyParts = new();

        private void OnEnable()
        {
            BodyParts.Add(this);
        }

        private void OnDisable()
        {
            BodyParts.Remove(this);
        }
    }
}
