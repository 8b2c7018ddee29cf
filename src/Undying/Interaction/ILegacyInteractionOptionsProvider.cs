namespace Undying.Interaction
{
    public interface ILegacyInteractionOptionsProvider
    {
    }
}
