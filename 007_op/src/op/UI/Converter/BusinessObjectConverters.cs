using opaccelerlib.OpLog.Model;
using System;

namespace op.UI.Converter
{
    public static class BusinessObjectConverters
    {
        /// <summary>
        /// The minute of the game-start check (counted from 0) in which the game was seen started; the fifth
        /// and later ones count as the fifth.
        /// </summary>
        public static BIGameStartStatusType GetCurrentStatus(int ticks)
        {
            return (BIGameStartStatusType)Math.Clamp(ticks, 0, (int)BIGameStartStatusType.第5分钟);
        }
    }
}
