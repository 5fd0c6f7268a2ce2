namespace BrilaNor.Core.Api
{
    /// <summary>
    /// The backend environment in use; Prod unless set otherwise.
    /// </summary>
    public static class SelectedStage
    {
        public static Stage Stage { get; set; } = Stage.Prod;
    }
}
