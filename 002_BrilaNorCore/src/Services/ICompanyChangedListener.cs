/*
 * Callback that receives the changed company's id and name.
 */
namespace BrilaNor.Core.Services
{
    public interface ICompanyChangedListener
	{
		void OnCompanyChanged(string id, string name);
	}
}
