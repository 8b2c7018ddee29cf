public interface IDurableSource
{
}
