using System.Collections.Generic;

namespace SF
{
    /// <summary>
    /// Data of one kind looked up by id; an unknown id gives the type's default (null).
    /// </summary>
    public class _GeneralData<T>
    {
        public Dictionary<string, T> Dict { get; } = new Dictionary<string, T>();

        public T this[string id] => Dict.TryGetValue(id, out T data) ? data : default;
    }
}
