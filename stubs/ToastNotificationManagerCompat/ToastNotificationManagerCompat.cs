// Stand-in for the Windows notification centre, which Microsoft.Toolkit.Uwp.Notifications reaches only in its
// Windows builds (ToastNotificationManagerCompat, ToastContentBuilder.Show). Compiled only into the plain net10.0
// build of 003_ToastNotification. It keeps the content of each shown toast and lets a caller press the toast's
// body or one of its buttons, raising OnActivated with that element's arguments as Windows does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Toolkit.Uwp.Notifications
{
    public class ToastNotificationActivatedEventArgsCompat
    {
        public string Argument { get; internal set; }
    }

    public static class ToastNotificationManagerCompat
    {
        public static event Action<ToastNotificationActivatedEventArgsCompat> OnActivated;

        /// <summary>The content (toast XML) of each toast shown, oldest first.</summary>
        public static List<XElement> Shown { get; } = new();

        public static void Show(this ToastContentBuilder builder)
        {
            Shown.Add(XElement.Parse(builder.GetToastContent().GetContent()));
        }

        /// <summary>Presses the toast's body, or its button at the given index.</summary>
        public static void Press(XElement toast, int? button = null)
        {
            XElement element = button == null ? toast : toast.Descendants("action").ElementAt(button.Value);
            Activate((string)element.Attribute(button == null ? "launch" : "arguments"));
        }

        /// <summary>Raises OnActivated with the given arguments, as Windows does when the user clicks a toast.</summary>
        public static void Activate(string argument)
        {
            OnActivated?.Invoke(new ToastNotificationActivatedEventArgsCompat { Argument = argument ?? "" });
        }
    }
}
