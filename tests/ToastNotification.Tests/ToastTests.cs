using Microsoft.Toolkit.Uwp.Notifications;
using Newtonsoft.Json.Linq;
using System.Xml.Linq;

namespace ToastNotification.Tests
{
    // One class: the notification-centre stand-in is static, so these tests must not run in parallel.
    public class ToastTests
    {
        /// <summary>
        /// pc_show_type "0" gives a text toast with buttons and logo; "1" gives a picture toast.
        /// </summary>
        const string TextNotice = """
            {"msg_id":7,"title":"Weekend event","content":"Double points","image_url":"https://example.com/logo.png",
             "extra":{"pc_left_button_text":"Join now","pc_right_button_text":"Not now","pc_show_type":"0"}}
            """;

        readonly Toast toast = new Toast();
        readonly List<string> sent = new();
        readonly List<string> logged = new();

        public ToastTests()
        {
            // Each test gets its own Toast and lists, but shown notifications collect in a shared
            // static list.
            toast.SendEvent += sent.Add;
            toast.LogEvent += logged.Add;
        }

        XElement ShowOne(string json)
        {
            // Counts are compared before and after, because earlier tests leave notifications in
            // the shared list.
            int before = ToastNotificationManagerCompat.Shown.Count;
            toast.ShowNotification(json);
            // An empty log means the notice was handled without error.
            Assert.Empty(logged);
            Assert.Equal(before + 1, ToastNotificationManagerCompat.Shown.Count);
            return ToastNotificationManagerCompat.Shown[^1];
        }

        static string[] Texts(XElement shown) => shown.Descendants("text").Select(t => t.Value).ToArray();

        [Fact]
        public void TextToastHasTitleBodyBothButtonsAndLogo()
        {
            XElement shown = ShowOne(TextNotice);

            // A click on the body carries action=Notification.
            Assert.Equal("action=Notification", (string)shown.Attribute("launch"));
            Assert.Equal(new[] { "Weekend event", "Double points" }, Texts(shown));
            XElement logo = shown.Descendants("image").Single();
            Assert.Equal("https://example.com/logo.png", (string)logo.Attribute("src"));
            Assert.Equal("appLogoOverride", (string)logo.Attribute("placement"));
            Assert.Equal("circle", (string)logo.Attribute("hint-crop"));
            var buttons = shown.Descendants("action")
                .Select(a => ((string)a.Attribute("content"), (string)a.Attribute("arguments"), (string)a.Attribute("activationType")));
            // The left button gets OkNotify and the right NoNotify. Both activate in the
            // background.
            Assert.Equal(new[] { ("Join now", "action=OkNotify", "background"), ("Not now", "action=NoNotify", "background") }, buttons);
        }

        [Fact]
        public void PictureToastHasTitleAndInlinePictureOnly()
        {
            XElement shown = ShowOne("""{"msg_id":8,"title":"New season","big_picture":"https://example.com/s.jpg","extra":{"pc_show_type":"1"}}""");

            Assert.Equal("action=Notification", (string)shown.Attribute("launch"));
            Assert.Equal(new[] { "New season" }, Texts(shown));
            XElement picture = shown.Descendants("image").Single();
            Assert.Equal("https://example.com/s.jpg", (string)picture.Attribute("src"));
            // The picture is inline: it has no placement, unlike the logo.
            Assert.Null(picture.Attribute("placement"));
            Assert.Empty(shown.Descendants("action"));
        }

        [Fact]
        public void TextToastWithoutButtonTextsIsStillShown()
        {
            // Without "extra", and with an "extra" that has no button texts: the buttons get empty texts.
            foreach (string json in new[] {
                """{"msg_id":9,"title":"t","content":"c","image_url":"https://example.com/l.png"}""",
                """{"msg_id":9,"title":"t","content":"c","image_url":"https://example.com/l.png","extra":{"unique_id":"u"}}""" })
            {
                XElement shown = ShowOne(json);
                // Missing button texts still give both buttons, with empty content.
                Assert.Equal(new[] { "", "" }, shown.Descendants("action").Select(a => (string)a.Attribute("content")));
            }
        }

        [Fact]
        public void MsgIdZeroShowsNothingAndIsLogged()
        {
            int before = ToastNotificationManagerCompat.Shown.Count;
            // msg_id 0 shows nothing and logs the value.
            toast.ShowNotification(TextNotice.Replace("\"msg_id\":7", "\"msg_id\":0"));

            Assert.Equal(before, ToastNotificationManagerCompat.Shown.Count);
            Assert.Equal(new[] { "ShowNotification res.msg_id:0" }, logged);
        }

        [Fact]
        public void MalformedJsonIsLoggedNotThrown()
        {
            int before = ToastNotificationManagerCompat.Shown.Count;
            // Truncated JSON: the exception is caught and logged with its type name.
            toast.ShowNotification("{\"msg_id\":7,\"title\":");

            Assert.Equal(before, ToastNotificationManagerCompat.Shown.Count);
            Assert.StartsWith("ShowNotification Exception:Newtonsoft.Json.", Assert.Single(logged));
        }

        [Fact]
        public void ClicksOnButtonsAndBodyAreSentWithActionAndDescription()
        {
            XElement shown = ShowOne(TextNotice);

            // Press with an index presses that button; Press without one clicks the body.
            ToastNotificationManagerCompat.Press(shown, 0);
            ToastNotificationManagerCompat.Press(shown, 1);
            ToastNotificationManagerCompat.Press(shown);

            Assert.Empty(logged);
            JObject[] results = sent.Select(JObject.Parse).ToArray();
            // The "action=" prefix is stripped from the argument. action_desc is the button's
            // text, and msg_id and title come from the notice shown.
            Assert.Equal(new[] { "OkNotify", "NoNotify", "Notification" }, results.Select(r => (string)r["action"]));
            Assert.Equal("Join now", (string)results[0]["action_desc"]);
            Assert.Equal("Not now", (string)results[1]["action_desc"]);
            Assert.All(results, r => Assert.Equal(7, (long)r["msg_id"]));
            Assert.All(results, r => Assert.Equal("Weekend event", (string)r["title"]));
        }

        [Fact]
        public void ClickWithEmptyArgumentIsLogged()
        {
            ShowOne(TextNotice);

            // An empty argument sends nothing and is logged in quotes.
            ToastNotificationManagerCompat.Activate("");

            Assert.Empty(sent);
            Assert.Equal(new[] { "OnActivated toastArgs.Argument:\"\"" }, logged);
        }

        [Fact]
        public void TestNotificationSendsItsSample()
        {
            // Sends one event with action Notification through SendEvent.
            toast.TestNotification();

            Assert.Contains("\"action\":\"Notification\"", Assert.Single(sent));
        }
    }
}
