/*
 * Says whether the machine must be off or on, as a lubrication point requires.
 */
namespace BrilaNor.Core.Models;
public enum MachineState
{
    mustBeOff,
    mustBeOn,
}
