/*
 * Shows Windows toast notifications from a JSON payload and reports the user's clicks back as
 * JSON. ShowNotification deserializes the payload into the shared res field. It then builds either
 * an image-only toast or a text toast with two background-activated buttons, depending on
 * extra.pc_show_type. The constructor subscribes a handler to
 * ToastNotificationManagerCompat.OnActivated that reads the "action" argument, fills res.action
 * and res.action_desc, and raises SendEvent with res serialized. The reported button texts
 * therefore come from the payload most recently passed to ShowNotification. Failures go to
 * LogEvent rather than being thrown.
 */
using Microsoft.Toolkit.Uwp.Notifications;
using Newtonsoft.Json;
using System;

namespace ToastNotification
{
    public class Toast
    {
        public delegate void ToastMsgDelegate(string msg);

        /// <summary>
        /// Shared state: ShowNotification overwrites it and the activation handler adds the action
        /// fields before serializing it. It starts with a default Extra, so the handler can read
        /// extra before any payload arrives.
        /// </summary>
        private GmpRes res = new();

        private event ToastMsgDelegate? _SendEvent;
        /// <summary>
        /// The accessors ignore null handlers and skip removal when nothing is subscribed. Raising
        /// goes through the private backing event with a null-conditional call.
        /// </summary>
        public event ToastMsgDelegate SendEvent
        {
            add
            {
                if (value != null)
                {
                    _SendEvent += value;
                }
            }
            remove
            {
                if (_SendEvent == null) return;

                if (value != null)
                    _SendEvent -= value;
            }
        }

        private event ToastMsgDelegate? _LogEvent;
        /// <summary>
        /// Receives diagnostic text, including full exception strings, and uses the same
        /// null-ignoring accessors as SendEvent.
        /// </summary>
        public event ToastMsgDelegate LogEvent
        {
            add
            {
                if (value != null)
                {
                    _LogEvent += value;
                }
            }
            remove
            {
                if (_LogEvent == null) return;

                if (value != null)
                    _LogEvent -= value;
            }
        }
        public Toast()
        {
            // Each Toast instance attaches its own handler, so with two instances a single click
            // raises SendEvent once per instance.
            ToastNotificationManagerCompat.OnActivated += toastArgs =>
            {
                try
                {
                    if (string.IsNullOrWhiteSpace(toastArgs.Argument))
                    {
                        _LogEvent?.Invoke("OnActivated toastArgs.Argument:\"\"");
                        return;
                    }

                    ToastArguments? args = ToastArguments.Parse(toastArgs.Argument);
                    if (args != null)
                    {
                        // Only a non-blank action reaches SendEvent; otherwise the case is logged
                        // and nothing is sent.
                        if (!string.IsNullOrWhiteSpace(args["action"]))
                        {
                            res.action = args["action"];

                            // A button action uses the payload's button text as its description
                            // only when that text is non-blank. Otherwise action_desc keeps
                            // whatever value it already held.
                            if (args["action"] == "OkNotify" && !string.IsNullOrWhiteSpace(res.extra.pc_left_button_text))
                            {
                                res.action_desc = res.extra.pc_left_button_text;
                            }
                            else if (args["action"] == "NoNotify" && !string.IsNullOrWhiteSpace(res.extra.pc_right_button_text))
                            {
                                res.action_desc = res.extra.pc_right_button_text;
                            }
                            else if (args["action"] == "Notification")
                            {
                                res.action_desc = "ȫ����ͼ";
                            }

                            // The whole stored payload is sent along with the action fields, so
                            // receivers get the original fields back together with what was
                            // clicked.
                            string strRes = JsonConvert.SerializeObject(res);
                            _SendEvent?.Invoke(strRes);
                        }
                        else
                        {
                            _LogEvent?.Invoke("ToastNotification args action null");
                        }
                    }
                    else
                    {
                        _LogEvent?.Invoke("ToastNotification args null");
                    }
                }
                catch (Exception ex)
                {
                    _LogEvent?.Invoke("ToastNotificationManagerCompat.OnActivated Exception:" + ex.ToString());
                }
            };
        }

        /// <summary>
        /// Raises SendEvent with a fixed sample payload without showing any toast, so subscribers
        /// can be exercised directly.
        /// </summary>
        public void TestNotification()
        {
            string testRes = "{\"uqid\":null,\"pkgname\":null,\"msg_id\":1082446270,\"title\":\"<2024����ҹ��>��ʽ����!��������!\",\"content\":\"\",\"image_url\":\"https://cdn.dradevo.net/user/header/default/12.png\",\"click_type\":\"inner\",\"click_url\":\"game detail page/gamepkg=pc 787\",\"extra\":{\"pc_left_button_text\":\"\",\"pc_right_button_text\":\"\",\"pc_show_type\":\"1\",\"unique_id\":null},\"small_picture\":\"\",\"big_picture\":\"C:\\\\Users\\\\user\\\\AppData\\\\Locallldradevoerdevlimages\\\\l17052jpg\",\"origin_picture\":\"https://cdn.dradevo.net//17052.jpg\",\"action\":\"Notification\",\"action_desc\":\"�����ͼ\"}";
            _SendEvent?.Invoke(testRes);
        }

        public void ShowNotification(string ress)
        {
            try
            {
                if (ress == null)
                {
                    _LogEvent?.Invoke("ShowNotification ress null");
                    return;
                }


                res = JsonConvert.DeserializeObject<GmpRes>(ress);

                // A msg_id of 0, which includes JSON that omits msg_id, stops before any toast is
                // shown, even though res has already been replaced.
                if (res.msg_id == 0)
                {
                    _LogEvent?.Invoke("ShowNotification res.msg_id:" + res.msg_id.ToString());
                    return;
                }

                // The value "1" gives a title plus big_picture as an inline image. Any other
                // value, including the default "0", gives the title, content, two buttons and a
                // circular logo from image_url.
                if (res.extra.pc_show_type == "1")
                {
                    // The body argument "Notification" makes a click on the toast itself reach the
                    // handler's third branch.
                    new ToastContentBuilder()
                        .SetToastDuration(ToastDuration.Long)
                        .AddArgument("action", "Notification")
                        .AddText(res.title)
                        .AddInlineImage(new Uri(res.big_picture))
                        .Show();
                }
                else
                {
                    // The buttons carry the actions OkNotify and NoNotify, which the activation
                    // handler matches to pick the matching button text.
                    new ToastContentBuilder()
                        .SetToastDuration(ToastDuration.Long)
                        .AddArgument("action", "Notification")
                        .AddText(res.title)
                        .AddText(res.content)
                        .AddButton(new ToastButton()
                           .SetContent(res.extra.pc_left_button_text)
                           .AddArgument("action", "OkNotify")
                           .SetBackgroundActivation())
                        .AddButton(new ToastButton()
                            .SetContent(res.extra.pc_right_button_text)
                            .AddArgument("action", "NoNotify")
                            .SetBackgroundActivation())
                        .AddAppLogoOverride(new Uri(res.image_url), ToastGenericAppLogoCrop.Circle)
                        .Show();
                }
            }
            catch (Exception ex)
            {
                // A bad JSON payload, or a null or malformed image path rejected by Uri, ends up
                // here and is logged.
                _LogEvent?.Invoke("ShowNotification Exception:" + ex.ToString());
            }


        }

    }

    /// <summary>
    /// Field names match the JSON keys, because the type is both deserialized from the incoming
    /// payload and serialized back out on activation.
    /// </summary>
    struct GmpRes
    {
        public string? uqid;
        public string? pkgname;
        public long msg_id;
        public string? title;
        public string? content;
        public string? image_url;
        public string? click_type;
        public string? click_url;
        public Extra extra = new();
        public string? small_picture;
        public string? big_picture;
        public string? origin_picture;
        public string? action;
        public string? action_desc;
        [JsonConstructor]
        public GmpRes() { }
    }

    /// <summary>
    /// The constructor defaults to empty button texts and show type "0". A payload without extra
    /// therefore gets the two-button layout with blank button captions.
    /// </summary>
    struct Extra
    {
        public string pc_left_button_text;
        public string pc_right_button_text;
        public string pc_show_type;
        public string? unique_id;

        [JsonConstructor]
        public Extra()
        {
            pc_left_button_text = "";
            pc_right_button_text = "";
            pc_show_type = "0";
            unique_id = "";
        }
    }
}
