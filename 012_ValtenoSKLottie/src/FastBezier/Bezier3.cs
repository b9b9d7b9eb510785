using CommunityToolkit.WinUI.Lottie.Animatables;

namespace Valteno.SKLottie.FastBezier;

/// <summary>
/// Cubic bezier through 3D points, for motion along a curved path.
/// </summary>
public class Bezier3(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
{
    public Vector3 GetPointByT(double t)
    {
        var u = 1 - t;
        return p0 * (u * u * u) + p1 * (3 * u * u * t) + p2 * (3 * u * t * t) + p3 * (t * t * t);
    }
}
