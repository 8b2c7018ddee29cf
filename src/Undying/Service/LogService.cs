using System;

namespace Undying.Service
{
    /// <summary>
    /// Labelled game log. The log system assigns the *Impl delegates when it loads and filters
    /// and prints the messages; before that, messages are dropped.
    /// </summary>
    public static class LogService
    {
        public static Action<string, string[]> LogImpl;
        public static Action<string, string[]> LogErrorImpl;

        public static void Log(string content, params LogLabelType[] labels)
        {
            LogImpl?.Invoke(content, ToNames(labels));
        }

        public static void LogError(string content, params LogLabelType[] labels)
        {
            LogErrorImpl?.Invoke(content, ToNames(labels));
        }

        private static string[] ToNames(LogLabelType[] labels)
        {
            if (labels == null || labels.Length == 0)
            {
                return null;
            }

            return Array.ConvertAll(labels, label => label.ToString());
        }
    }
}
