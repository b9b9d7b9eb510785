using System.Collections.Concurrent;

namespace crosshair
{
    /// <summary>
    /// On .NET 6+ the Windows Forms build generates this class; net48 needs it written out.
    /// </summary>
    internal static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }

    /// <summary>
    /// Members that .NET 6+ has and net48 lacks.
    /// </summary>
    internal static class NetFrameworkCompat
    {
        public static T FirstOrDefault<T>(this IEnumerable<T> source, Func<T, bool> predicate, T defaultValue)
        {
            foreach (var item in source)
            {
                if (predicate(item))
                {
                    return item;
                }
            }
            return defaultValue;
        }

        public static void Clear<T>(this ConcurrentBag<T> bag)
        {
            while (bag.TryTake(out _))
            {
            }
        }
    }
}
