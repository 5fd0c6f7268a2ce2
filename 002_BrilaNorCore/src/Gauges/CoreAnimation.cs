/*
 * Interpolates a double linearly: start 10, end 20 and eased progress 0.125 give 11.25.
 */
namespace BrilaNor.Core.Gauges;

public class CoreAnimation: CoreAnimatedProperty<double>
{
    public CoreAnimation(double startValue, double endValue) : base(startValue, endValue)
    {
    }

    public override double Interpolate(double animationProgress)
    {
        return startValue + (endValue - startValue)*animationProgress;
    }
}
