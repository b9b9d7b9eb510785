using System.Collections.Generic;

namespace opaccelerlib.OpLog.Model
{
  public class VoRequestBody
  {
    public List<VoEvent> events { get; set; }
  }
}
