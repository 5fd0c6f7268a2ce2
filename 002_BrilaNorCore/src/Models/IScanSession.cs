/*
 * A scan session that receives its typed result through SetResult.
 */
namespace BrilaNor.Core.Models;

public interface IScanSession<T>
{
    void SetResult(T result);
}
