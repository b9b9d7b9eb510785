/*
 * Builds a proxy server setting from its connection values and optional plugin, turning an
 * optional rule text into the rule list of its Pacbuilder. It keeps a header value, which stays at
 * its default when the argument is blank.
 */
using Shadowsocks.Model;
using shadowsocks_cssharp;
using System;
using System.Linq;
using op.Extension;
using System.Runtime.Versioning;

namespace op.AcceleService.Model
{
    [SupportedOSPlatform("windows")]
    public class WebHookConfig : Server, IAccConfig
    {
        public WebHookConfig(string _server, int _port, string _method, string _password,  string ruler = "", string head = "", string pluginName = "", string pluginOption = "")
        {
            server = _server;
            server_port = _port;
            method = _method;
            password = _password;
            if (!string.IsNullOrWhiteSpace(ruler))
            {
                var rulers = ruler.Split("\n").ToList();
                rulers = rulers.Select((x) => x.Replace("\r", "")).ToList();
                // Lines starting with @@@ mark exclusions: each one, with the prefix stripped,
                // removes from the list every line that ContainsEx matches against it, before the
                // rest go to SetRuler.
                var linkRule = rulers?.ToList()?.FindAll(x => x.StartsWith("@@@"))?.Select(x => { return x.Replace("@@@", ""); })?.ToList();
                if (linkRule != null)
                {
                    linkRule.ForEach(r => {
                        rulers.RemoveAll(x => x.ContainsEx(r));
                    });
                }

                // Ruler already exists here, because property initializers run before the
                // constructor body.
                Ruler.SetRuler(rulers);
            }

            if (!string.IsNullOrWhiteSpace(head))
            {
                ZmHead = head;
            }
            plugin = pluginName;
            plugin_opts = pluginOption;
        }
        public Pacbuilder Ruler { get; set; } = new Pacbuilder();
        public string ZmHead { get; set; } = "dradevo.pc.site";
    }
}
