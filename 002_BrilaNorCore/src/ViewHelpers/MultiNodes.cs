using BrilaNor.Core.Models;
using System.Collections.Generic;
using System.Linq;

namespace BrilaNor.Core.ViewHelpers
{
    /// <summary>
    /// A measurement location shown as one node; its points are the sub-nodes' points.
    /// </summary>
    public class MeasurementLocation : MultiNode
    {
        private readonly INode mlNode;

        public MeasurementLocation(INode mlNode, List<MultiNode> subNodes)
            : base(subNodes.SelectMany(n => n.Nodes).ToList())
        {
            this.mlNode = mlNode;
            SubNodes = subNodes;
        }

        public List<MultiNode> SubNodes { get; }

        public override INode Node => mlNode;
        public override string Name => mlNode.Name;
    }

    /// <summary>
    /// Points measured together by one QuickCollect reading.
    /// </summary>
    public class QCMultiNode : MultiNode
    {
        public QCMultiNode(IEnumerable<INode> points) : base(points)
        {
        }
    }

    /// <summary>
    /// An asset shown as a node of its own before its points.
    /// </summary>
    public class AssetNode : MultiNode
    {
        public AssetNode(INode asset) : base(new[] { asset })
        {
        }

        public override string AssetId => Node.Id;
    }
}
