/*
 * Tracks additional info: none yet, downloading, or present.
 */
namespace BrilaNor.Core.Presenters;
public enum AdditionalInfoState
{
	None,
	Downloading,
	HasAdditionalInfo
}
