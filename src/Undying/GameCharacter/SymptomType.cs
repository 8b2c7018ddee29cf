namespace Undying.GameCharacter
{
    /// <summary>
    /// Symptom ids that the code names; the inspector lists them by name.
    /// </summary>
    public enum SymptomType
    {
        SymptomActivation
    }
}
