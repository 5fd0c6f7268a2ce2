using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Models.SQLite;

namespace BrilaNor.Core.Utils
{
    public class TreeListException : Exception
    {
        public TreeListException(string message) : base(message)
        {
        }
    }

    public static class OrderedTreeListUtils
    {
        /// <summary>
        /// Output follows the route order. Each point is preceded by its asset and, unless it is a
        /// lubrication point, by its parent (its measurement location; a parent asset repeats and is
        /// dropped). Points missing from allPoints are skipped.
        /// </summary>
        public static IList<INode> BuildOrderedTreeList(
            List<SQLiteRoutePoint> expectedOrder,
            Dictionary<string, INode> allPoints)
        {
            var result = new List<INode>(expectedOrder.Count);

            foreach (var routePoint in expectedOrder)
            {
                if (allPoints.TryGetValue(routePoint.PointId, out var point))
                {
                    var parent = FindParentAsset(point, allPoints);
                    result.Add(parent);
                    if (point.PointType is PointType.LubricationPoint)
                    {
                        result.Add(point);
                    }
                    else if (allPoints.TryGetValue(point.ParentId, out var parentMeasurement))
                    {
                        result.Add(parentMeasurement);
                        result.Add(point);
                    }
                }
            }

            // Consecutive points under the same asset each added that asset again, and those
            // repeats are removed here.
            return RemoveDuplicateParentNodes(result);
        }

        /// <summary>
        ///     Returns the parent of node that has type Asset. Throws a <see cref="TreeListException" /> if no asset parent was
        ///     found.
        /// </summary>
        private static INode FindParentAsset(INode node, IReadOnlyDictionary<string, INode> nodes)
        {
            if (!nodes.TryGetValue(node.ParentId, out var parent))
                throw new TreeListException($"parent for node {node.Id} with parent-id {node.ParentId} not found");

            return parent.Type != NodeType.Asset ? FindParentAsset(parent, nodes) : parent;
        }

        /// <summary>
        /// Drops a node only when its Id equals the last asset or measurement location kept: [A,
        /// M1, P1, A, M1, P2] gives [A, M1, P1, P2]. An asset that reappears after a different
        /// asset stays.
        /// </summary>
        private static IList<INode> RemoveDuplicateParentNodes(IList<INode> orderedTreeList)
        {
            var result = new List<INode>();
            INode lastParentAsset = null;
            INode lastParentMeasurement = null;

            foreach (var node in orderedTreeList)
            {
                if (node.Id == lastParentAsset?.Id)
                    continue;

                if (node.Id == lastParentMeasurement?.Id)
                    continue;

                if (node.Type == NodeType.Asset) lastParentAsset = node;

                if (node.Type == NodeType.MeasurementLocation) lastParentMeasurement = node;

                result.Add(node);
            }

            return result;
        }

        /// <summary>
        ///     Takes a list of ordered nodes, groups them by their asset-node, and transforms each group
        ///     into a value T using the specified transform function.
        /// </summary>
        /// <param name="orderedTreeList">The list of ordered nodes to transform into asset groups</param>
        /// <param name="transformFunc">The function used to transform each node-and-children-group</param>
        /// <typeparam name="T">The type to transform each node-group into</typeparam>
        /// <exception cref="TreeListException">E.g. if the orderedTreeList is not organized properly</exception>
        public static List<T> TransformOrderedNodesToAssetGroups<T>(
            IList<INode> orderedTreeList,
            Func<INode, List<INode>, T> transformFunc)
        {
            var assets = new List<T>();

            // Every group must begin with an asset. Its children are all following nodes up to the
            // next asset. An empty list gives an empty result.
            for (var i = 0; i < orderedTreeList.Count; i++)
            {
                var assetNode = orderedTreeList[i];
                if (assetNode.Type != NodeType.Asset)
                    throw new TreeListException("Expected Asset at beginning of ordered node group");

                var measurementChildren = orderedTreeList
                    .Skip(i + 1)
                    .TakeWhile(n => n.Type != NodeType.Asset)
                    .ToList();

                // Skips past the children just taken so the next iteration lands on the next
                // asset.
                i += measurementChildren.Count;

                assets.Add(transformFunc(assetNode, measurementChildren));
            }

            return assets;
        }
    }
}
