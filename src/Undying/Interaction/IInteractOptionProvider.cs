namespace Undying.Interaction
{
    public interface IInteractOptionProvider
    {
    }
}
