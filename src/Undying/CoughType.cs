namespace Undying
{
    /// <summary>
    /// Why a character coughs.
    /// </summary>
    public enum CoughType
    {
        Symptom,
        Fog,
        PoisonFog
    }
}
