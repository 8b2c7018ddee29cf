/*
 * Holds a list of nests assigned in the inspector and returns that same list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Undying.Animal
{
    public class NestGroup : MonoBehaviour
    {
        [SerializeField] private List<NestBehaviour> nests;

        public List<NestBehaviour> GetNests()
        {
            return nests;
        }
    }
}
