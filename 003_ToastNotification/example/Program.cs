using Microsoft.Toolkit.Uwp.Notifications;
using System;

namespace ToastNotification.Example
{
    /// <summary>
    /// Shows a text toast and a picture toast, presses the text toast's OK button through the
    /// notification-centre stand-in, and prints what SendEvent and LogEvent gave.
    /// </summary>
    class Program
    {
        const string TextNotice = "{\"msg_id\":1001,\"title\":\"Weekend event\",\"content\":\"Double points until Sunday\","
            + "\"image_url\":\"https://example.com/logo.png\",\"click_type\":\"inner\","
            + "\"extra\":{\"pc_left_button_text\":\"Join now\",\"pc_right_button_text\":\"Not now\",\"pc_show_type\":\"0\"}}";
        const string PictureNotice = "{\"msg_id\":1002,\"title\":\"New season\",\"big_picture\":\"https://example.com/season.jpg\","
            + "\"extra\":{\"pc_show_type\":\"1\"}}";

        static void Main()
        {
            Toast toast = new Toast();
            toast.SendEvent += msg => Console.WriteLine("SendEvent: " + msg);
            toast.LogEvent += msg => Console.WriteLine("LogEvent: " + msg);

            // A msg_id of 0 shows nothing and is logged. A click reports the message shown last,
            // so the text toast comes after the picture toast.
            toast.ShowNotification("{\"msg_id\":0}");
            toast.ShowNotification(PictureNotice);
            toast.ShowNotification(TextNotice);
            foreach (var shown in ToastNotificationManagerCompat.Shown)
                Console.WriteLine("Shown: " + shown);

            // Press the text toast's first button (OK).
            ToastNotificationManagerCompat.Press(ToastNotificationManagerCompat.Shown[1], 0);
        }
    }
}
