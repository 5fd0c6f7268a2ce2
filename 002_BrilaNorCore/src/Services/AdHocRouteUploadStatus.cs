namespace BrilaNor.Core.Services
{
	/// <summary>
	/// Whether an ad hoc route upload runs, and how far it has come (0 to 1).
	/// </summary>
	public class AdHocRouteUploadStatus
	{
		public AdHocRouteUploadStatus(bool isRunning)
		{
			InProgress = isRunning;
		}

		public AdHocRouteUploadStatus(double progress)
		{
			InProgress = true;
			Progress = progress;
		}

		public bool InProgress { get; }
		public double Progress { get; }
	}
}
