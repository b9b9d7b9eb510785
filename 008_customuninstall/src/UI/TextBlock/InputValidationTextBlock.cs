using System.Windows.Controls;

namespace custom_uninstall.UI.TextBlock
{
    /// <summary>
    /// Base of the form's input boxes; the look and the input parts come from each subclass's template
    /// (ComboxInputValidationTextBlock's "filter_combox", for example).
    /// </summary>
    public class InputValidationTextBlock : Control
    {
    }
}
