using System.Threading;

namespace opaccelerlib
{
  public static class MutexHelper
  {
    // Held for the life of the process, so the name stays taken until it ends.
    private static Mutex singleton;

    /// <summary>
    /// True when another process already holds the named mutex (the caller then quits).
    /// </summary>
    public static bool SingletonPattern(string name)
    {
      singleton = new Mutex(true, name, out bool createdNew);
      return !createdNew;
    }
  }
}
