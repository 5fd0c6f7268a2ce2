/*
 * Reports connectivity as a synchronous bool.
 */
namespace BrilaNor.Core.Services
{
	public interface INetwork
	{
		bool IsConnected { get; }
	}
}
