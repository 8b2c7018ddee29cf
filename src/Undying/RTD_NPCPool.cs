/*
 * Declares an empty class with no fields or methods.
 */
using SF;
using UnityEngine;

namespace Undying
{
    public class RTD_NPCPool
    {
    }
}
