/*
 * Produces the list of unsynced measurements and a CSV string asynchronously.
 */
namespace BrilaNor.Core.Services.DebugSupport;

public interface IDebugSupportService
{
    Task<IEnumerable<UnsyncedMeasurement>> GetUnsyncedMeasurements();
    Task<string> GetCSV();
}
