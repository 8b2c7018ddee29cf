namespace Undying.Interaction
{
    public interface IInteractItemCollector
    {
    }
}
