namespace Valteno.SKLottie.Easing;

/// <summary>
/// CSS-style cubic-bezier easing from (0,0) to (1,1) with handles (x1,y1) and (x2,y2): returns y where x equals
/// the progress.
/// </summary>
public class SklCubicBezierEasing(double x1, double y1, double x2, double y2) : IEasing
{
    public double Easing(double p)
    {
        // x(t) rises from 0 to 1 while x1 and x2 lie in 0..1, so bisection finds the t where x(t) = p.
        double low = 0, high = 1, t = p;
        for (var i = 0; i < 50; i++)
        {
            t = (low + high) / 2;
            if (Bezier(t, x1, x2) < p)
                low = t;
            else
                high = t;
        }

        return Bezier(t, y1, y2);
    }

    private static double Bezier(double t, double c1, double c2)
    {
        var u = 1 - t;
        return 3 * u * u * t * c1 + 3 * u * t * t * c2 + t * t * t;
    }
}
