using System.Threading;

namespace updater.Tools
{
    public static class MutexHelper
    {
        // Held for the life of the process.
        private static Mutex singleton;

        /// <summary>
        /// True when another process already holds the named mutex.
        /// </summary>
        public static bool SingletonPattern(string name)
        {
            singleton = new Mutex(true, name, out bool createdNew);
            return !createdNew;
        }
    }
}
