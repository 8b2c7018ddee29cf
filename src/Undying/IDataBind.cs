namespace Undying
{
    /// <summary>
    /// A part that is handed the context it works with (an agent, ...).
    /// </summary>
    public interface IDataBind<in T>
    {
        void Bind(T context);
    }
}
