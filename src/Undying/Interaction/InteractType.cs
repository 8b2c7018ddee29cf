namespace Undying.Interaction
{
    /// <summary>
    /// Interactions named in code rather than in data; the name is the interaction's id.
    /// </summary>
    public enum InteractType
    {
        InteractData_SpecialRepair_Boat
    }
}
