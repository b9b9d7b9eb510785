/*
 * Wraps a Lottie polystar as animatable values for point count, position, rotation, outer radius
 * and outer roundness. Inner radius and inner roundness are wrapped only when the source provides
 * them, otherwise they stay null. Setting CurrentFrame pushes the frame to every wrapper that
 * exists, and StarType is read from the kept source object.
 */
using CommunityToolkit.WinUI.Lottie.LottieData;
using Valteno.SKLottie.Animatable;

namespace Valteno.SKLottie.Content;

internal class SklPolystar : SklShape, IFramed
{
    private double _frame;
    /// <summary>
    /// Kept only so StarType can be read from the source.
    /// </summary>
    private readonly Polystar _polystar;

    public SklPolystar(Polystar polystar)
        : base(polystar)
    {
        _polystar = polystar;

        Points = new SklAnimatableDouble(polystar.Points);
        Position = new SklAnimatableVector3(polystar.Position);
        Rotation = new SklAnimatableDouble(polystar.Rotation);
        
        // When the source has no inner radius, InnerRadius stays null. Callers must check for null
        // before reading it.
        if (polystar.InnerRadius is not null)
        {
            InnerRadius = new SklAnimatableDouble(polystar.InnerRadius);
        }
        
        OuterRadius = new SklAnimatableDouble(polystar.OuterRadius);
        
        // Handled the same way as inner radius: with no source value, InnerRoundness stays null.
        if (polystar.InnerRoundness is not null)
        {
            InnerRoundness = new SklAnimatableDouble(polystar.InnerRoundness);
        }
        
        OuterRoundness = new SklAnimatableDouble(polystar.OuterRoundness);
    }

    public override double CurrentFrame
    {
        get => _frame;
        set
        {
            _frame = value;
            Points.CurrentFrame = value;
            Position.CurrentFrame = value;
            Rotation.CurrentFrame = value;
            // These null checks match the optional construction above. Without them, a polystar
            // that has no inner values would throw on every frame change.
            if (InnerRadius is not null) 
                InnerRadius.CurrentFrame = value;
            OuterRadius.CurrentFrame = value;
            if (InnerRoundness != null) 
                InnerRoundness.CurrentFrame = value;
            OuterRoundness.CurrentFrame = value;
        }
    }

    public Polystar.PolyStarType StarType => _polystar.StarType;

    public SklAnimatableDouble Points { get; }

    public SklAnimatableVector3 Position { get; }

    public SklAnimatableDouble Rotation { get; }
    
    public SklAnimatableDouble? InnerRadius { get; }
    
    public SklAnimatableDouble OuterRadius { get; }
    
    public SklAnimatableDouble? InnerRoundness { get; }
    
    public SklAnimatableDouble OuterRoundness { get; }
}
