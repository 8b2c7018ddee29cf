/*
 * Declares an equipment instance type that adds nothing to its EquipmentInstance base.
 */
using UnityEngine;

namespace Undying
{
    public class GameBoyInstance : EquipmentInstance
    {
        
    }
}
