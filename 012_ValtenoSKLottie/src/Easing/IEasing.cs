/*
 * Maps a progress value p to an eased progress value.
 */
namespace Valteno.SKLottie.Easing;

public interface IEasing
{
    double Easing(double p);
}
