using opaccelerlib.NetService.Model;
using System;
using System.IO;

namespace op.Extension
{
    public static class GameInfoExtension
    {
        /// <summary>
        /// Where the game is found when the user set no path: its desktop shortcut, "" when there is none.
        /// </summary>
        public static string GetGamePath(this OPGameInfo game)
        {
            if (string.IsNullOrWhiteSpace(game?.Shortcut))
                return "";
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), game.Shortcut);
            return File.Exists(path) ? path : "";
        }
    }
}
