/*
 * A presenter's lifecycle: set up the view, connect and disconnect listeners, and in the async
 * form populate data with a boolean result.
 */
namespace BrilaNor.Core.Presenters;
using System.Threading.Tasks;
public interface IPresenterLifecycle
{
    void InitView();
    void ConnectListeners();
    void DisconnectListeners();
}
public interface IPresenterLifecycleAsync : IPresenterLifecycle
{
    Task<bool> Populate();
}
