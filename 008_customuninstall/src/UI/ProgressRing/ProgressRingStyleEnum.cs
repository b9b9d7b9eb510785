using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace custom_uninstall.UI.ProgressRing
{
    /// <summary>
    /// Every member is numbered by position, from 0 to 7, so inserting one shifts the values of all
    /// that follow.
    /// </summary>
    public enum ProgressRingStyleEnum
    {
        RotatingPlaneProgressRingStyle,

        DoubleBounceProgressRingStyle,

        WaveProgressRingStyle,

        WanderingCubesProgressRingStyle,

        PulseProgressRingStyle,

        ChasingDotsProgressRingStyle,

        ThreeBounceProgressRingStyle,

        CircleProgressRingStyle,

    }
}
