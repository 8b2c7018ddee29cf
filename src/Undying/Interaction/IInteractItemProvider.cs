namespace Undying.Interaction
{
    public interface IInteractItemProvider
    {
    }
}
