namespace BrilaNor.Core.SQLite
{
	/// <summary>
	/// The id of a route instance; prints as the bare id, so it logs as one.
	/// </summary>
	public sealed record RouteId(string Id)
	{
		public override string ToString() => Id;
	}
}
