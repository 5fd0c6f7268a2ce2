/*
 * Carries one measurement location under a parent node, with its label, optional position, an Rpm
 * value and a shaft id.
 */
namespace BrilaNor.Core.Models;

public class AdHocRouteMeasurementLocation
{
    public string Id { get; set; }

    public string ParentId { get; set; }

    public string Label { get; set; }

    public string Description { get; set; }

    public long? Position { get; set; }

    public double Rpm { get; set; }

    public string ShaftId { get; set; }
}
