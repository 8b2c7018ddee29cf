namespace Undying
{
    public interface IPlantPlatformBehaviour
    {
    }
}
