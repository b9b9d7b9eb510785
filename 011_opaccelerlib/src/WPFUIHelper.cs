using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace opaccelerlib
{
  public static class WPFUIHelper
  {
    /// Every element of type T below parent in the visual tree, depth first.
    public static IEnumerable<T> GetChildObjects<T>(DependencyObject parent) where T : DependencyObject
    {
      for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
      {
        var child = VisualTreeHelper.GetChild(parent, i);
        if (child is T t)
          yield return t;
        foreach (var grandChild in GetChildObjects<T>(child))
          yield return grandChild;
      }
    }
  }
}
