namespace SF
{
    /// <summary>
    /// The one instance of a plain class, made on first use.
    /// </summary>
    public static class PureSingleton<T> where T : class, new()
    {
        private static T _instance;

        public static T Instance => _instance ??= new T();
    }
}
