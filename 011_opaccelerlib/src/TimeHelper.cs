using System;

namespace opaccelerlib
{
  public static class TimeHelper
  {
    /// Milliseconds since 1970-01-01 UTC, from this machine's clock.
    public static long GetLocalTimestamp()
    {
      return DateTimeOffset.Now.ToUnixTimeMilliseconds();
    }
  }
}
