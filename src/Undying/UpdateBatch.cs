/*
 * Declares an empty UpdateBatch class with no members.
 */
using UnityEngine;

namespace Undying
{
    public class UpdateBatch
    {
    }
}
