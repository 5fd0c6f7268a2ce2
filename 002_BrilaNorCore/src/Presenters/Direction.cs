/*
 * Direction of a move between nodes: backward, forward or none.
 */
namespace BrilaNor.Core.Presenters;

public enum Direction
{
    Backward,
    Forward,
    None,
}
