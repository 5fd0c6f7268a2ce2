/*
 * Asynchronously reports whether the time check passes.
 */
namespace BrilaNor.Core.Services
{
	public interface ITimeCheckService
	{
		Task<bool> IsTimeOK();
	}
}
