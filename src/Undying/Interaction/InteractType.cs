namespace Undying.Interaction
{
    /// <summary>
    /// Interactions whose interaction-table id is their name.
    /// </summary>
    public enum InteractType
    {
        InteractData_SpecialRepair_Boat
    }
}
