/*
 * Maps two exact, case-sensitive string codes to MachineState values; any other string, null
 * included, matches no case and yields null.
 */
namespace BrilaNor.Core.Models;

public static class MachineStateConverter
{
    private const string MustBeOff = "must_be_off";
    private const string MustBeOn  = "must_be_on";
	
	public static MachineState? Parse(string s)
	{
		switch (s)
		{
			case MustBeOff: return MachineState.mustBeOff;
			case MustBeOn: return MachineState.mustBeOn;
		}

		return null;
	}
}
