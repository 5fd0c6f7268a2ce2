/*
 * Holds the display data for one functional-location row, which FLSelectionListPresenter fills in.
 */
namespace BrilaNor.Core.Presenters
{
    public class FunctionalLocationViewModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public double Progress { get; set; }
        public string Breadcrumbs { get; set; }
    }
}
