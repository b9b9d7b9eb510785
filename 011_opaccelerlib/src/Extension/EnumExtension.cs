using System;
using System.ComponentModel;
using System.Reflection;

namespace opaccelerlib.Extension
{
  public static class EnumExtension
  {
    /// <summary>
    /// The value's [Description], or its name when it has none.
    /// </summary>
    public static string GetDescription(this Enum value)
    {
      var field = value.GetType().GetField(value.ToString());
      return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
    }
  }
}
