namespace Undying.Actor
{
    /// <summary>
    /// The FX a platform plays where its work is done; the name is the FX's id.
    /// </summary>
    public enum WorkDoneFxId
    {
        None
    }
}
