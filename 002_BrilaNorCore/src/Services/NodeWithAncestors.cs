/*
 * Immutable record that carries a node together with its list of ancestor nodes.
 */
using BrilaNor.Core.Models;
using System.Collections.Generic;
using System.Text.Json;

namespace BrilaNor.Core.Services;

/// <summary>
/// The list is held by reference, so later changes to it remain visible.
/// </summary>
public record NodeWithAncestors(INode Node, List<INode> Ancestors);
