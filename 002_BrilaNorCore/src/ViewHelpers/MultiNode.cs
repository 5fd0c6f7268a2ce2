/*
 * Wraps hierarchy nodes into display nodes. GetMeasurementLocations first splits the nodes into
 * quick-collect groups and wraps each group as a QCMultiNode or a plain MultiNode. It then folds
 * every node whose parent is a measurement location into a MeasurementLocation built around that
 * parent. Most properties read the first wrapped node, while equality compares the ordered ids of
 * all wrapped nodes.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrilaNor.Core.ViewHelpers
{
    /// <summary>
    /// Used to hide groups of CP spots within QuickCollect
    /// from the UI and present as a single node.
    /// Copied from BrilaNor.
    /// </summary>
    public class MultiNode
    {
        /// <summary>
        /// Keeps input order. A measurement location takes the place of its own entry and absorbs
        /// every node whose ParentId equals its PointId, and those children are dropped from the
        /// top level. ToDictionary throws if two measurement locations share a PointId.
        /// </summary>
        private static IEnumerable<MultiNode> GroupByMeasurementLocation(IEnumerable<MultiNode> multiNodes)
        {
            var list = multiNodes.ToList();
            var parentIdGrouping = list.GroupBy(n => n.Node.ParentId);
            var mls = list.Where(mn => mn.Type == NodeType.MeasurementLocation).ToDictionary(n => n.PointId);
            return list.ToList().Aggregate(new List<MultiNode>(), (list, node) =>
            {
                if (mls.ContainsKey(node.Node.ParentId))
                {
                    // points under a measurement location are grouped into it, don't change the list
                    return list;
                }
                else if (node.Type == NodeType.MeasurementLocation)
                {
                    // A location with no children gets an empty point list rather than null.
                    var measurePoints = parentIdGrouping.FirstOrDefault(g => g.Key == node.PointId) is var g && g != null
                                     ? g.ToList()
                                     : new List<MultiNode>();
                    var ml = new MeasurementLocation(node.Node, measurePoints);
                    return list.Append(ml).ToList();
                }
                else
                {
                    return list.Append(node).ToList();
                }
            });
        }

        public static List<MultiNode> GroupingQuickCollectPoints(IEnumerable<INode> nodes)
        {
            var qcGroups = QuickCollectUtils.GroupQuickCollectPoints(nodes);
            return qcGroups.Select(group => WithPoints(group)).ToList();
        }

        public static List<MultiNode> GetMeasurementLocations(IEnumerable<INode> points)
        {
            return GroupByMeasurementLocation(GroupingQuickCollectPoints(points)).ToList();
        }

        /// <summary>
        /// Skips nodes whose LocationId is null, and gives null if no node has one.
        /// </summary>
        public string LocationId => Nodes.Select(node => node.LocationId)
                                         .FirstOrDefault(id => id != null);

        /// <summary>
        /// For example, tags "A","A" give a QCMultiNode, while "A","B" or "A","" give a MultiNode.
        /// An empty set also gives a MultiNode, because Distinct yields zero tags.
        /// </summary>
        private static MultiNode WithPoints(IEnumerable<INode> points)
            => points.All(point => !string.IsNullOrEmpty(point.QuickCollectTag)) &&
               points.Select(point => point.QuickCollectTag).Distinct().Count() == 1
            ? new QCMultiNode(points)
            : new MultiNode(points);

        protected MultiNode(IEnumerable<INode> hierarchyNodes)
        {
            this.Nodes = hierarchyNodes;
        }

        public bool IsQuickCollectMeasurement
        {
            get
            {
                if (Nodes.Any(node => node.MeasurementType == MeasurementType.Temperature))
                    // Temperature node actually has a Qc tag as of this writing, but still just treat it as a QC node
                    return true;
                // Unlike WithPoints, an empty-string tag counts as a shared tag here. With no
                // nodes the tag is null and the result is false.
                string commonQcTag = Nodes.FirstOrDefault()?.QuickCollectTag;
                return commonQcTag != null && Nodes.All(node => node.QuickCollectTag == commonQcTag);
            }
        }

        public bool IsSignatureMeasurement()
            => Node.MeasurementType == MeasurementType.Acceleration ||
               Node.MeasurementType == MeasurementType.Envelope2 ||
               Node.MeasurementType == MeasurementType.Envelope3 ||
               Node.MeasurementType == MeasurementType.Velocity;


        /// <summary>
        /// Throws when Nodes is empty, and so does every property built on Node.
        /// </summary>
        public virtual INode Node => Nodes.First();
        public IEnumerable<INode> Nodes { get; }

        public virtual string Name => Node.Name;
        public virtual string AssetId => Node.ParentId;
        public virtual string PointId => Node.Id;
        public string Label => Node.Label;

        public NodeType Type => Node.Type;

        public IEnumerable<string> AllNodeIds => Nodes.Select(node => node.Id);

        /// <summary>
        /// True for an empty Nodes sequence, since All holds when there is nothing to check.
        /// </summary>
        public bool IsUnsupported => Nodes.All(node => node.IsUnsupported);

        /// <summary>
        /// Order matters, so the same ids in a different order are not equal.
        /// </summary>
        public override bool Equals(object obj)
            => obj is MultiNode other && other.AllNodeIds.SequenceEqual(AllNodeIds);

        /// <summary>
        /// Equal id sequences join to the same string, so the hash agrees with Equals.
        /// </summary>
        public override int GetHashCode()
            => string.Join("", AllNodeIds).GetHashCode();
    }
}
