/*
 * Shows a point name and trend plots given as PlotModelBuilder objects.
 */
namespace BrilaNor.Core.Presenters;
using System.Collections.Generic;
using BrilaNor.Core.Plots;

public interface ITrendView
{
    void SetPointName(string pointName);
    void SetTrends(List<PlotModelBuilder> trends);
}
