/*
 * Hands the machine info screen its content and two mount-type texts.
 */
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters.LiveReading
{
	public interface IMachineInfoView
	{
		void OnUpdateView(XString content, XString rigidText, XString flexibleText);
	}
}
