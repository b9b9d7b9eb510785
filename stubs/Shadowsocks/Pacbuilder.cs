// Stand-in for the shadowsocks client's proxy-rule builder: it keeps the rules (one per entry) that the web proxy
// is to apply; no PAC script is served from them.
namespace shadowsocks_cssharp
{
    public class Pacbuilder
    {
        public List<string> Rules { get; private set; } = new();

        public void SetRuler(List<string> rules)
        {
            Rules = new List<string>(rules);
        }
    }
}
