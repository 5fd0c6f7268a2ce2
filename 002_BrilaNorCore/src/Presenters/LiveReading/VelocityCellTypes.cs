/*
 * Row kinds for the velocity settings list, covering machine size and mount choices.
 */
namespace BrilaNor.Core.Presenters.LiveReading
{
	public enum VelocityCellTypes
	{
		None,
		LargeMachine,
		MediumMachine,
		RigidMount,
		FlexibleMount,
		DangerThresholds,
		AlertThresholds,
		Description,
		Section
	}
}
