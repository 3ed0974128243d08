using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;



namespace PostPros
{
    /// <summary>
    /// Flags for node types.
    /// </summary>
    [Flags]
    public enum NodeType
    {
        Image = 0x1,
        Color = 0x2,
        Number = 0x4
    }

    public static class NodeTypeUtil
    {
        /// <summary>
        /// IEnumerable of all possible node types
        /// </summary>
        /// <returns>IEnumerable of all single node types, for iteration purposes.</returns>
        private static IEnumerable<NodeType> allNodeTypes()
        {
            foreach (NodeType n in Enum.GetValues(typeof(NodeType)))
            {
                yield return n;
            }
        }

        /// <summary>
        /// Used for input nodes; gets the possible types for the current node
        /// </summary>
        /// <param name="type">First type to merge.</param>
        /// <param name="other">Second type to merge with.</param>
        /// <returns>The intersection of the the given node types: the possible types between both node types.</returns>
        public static NodeType GetIntersection(this NodeType type, NodeType other)
        {
            // Starts at zero, the empty type; disjoint inputs give zero back.
            NodeType result = new NodeType();
            // Tests one flag at a time, so the result is the bitwise AND limited to known flags,
            // e.g. Image|Color with Color|Number gives Color.
            foreach (NodeType check in allNodeTypes()) {
                if ((type & check) == check && (other & check) == check) {
                    result |= check;

                }
            }
            return result;
        }

        /// <summary>
        /// Checks for any matching node types
        /// </summary>
        /// <param name="type">First type</param>
        /// <param name="other">Second type</param>
        /// <returns>Whether the two node types have any matches.</returns>
        public static bool Matches(this NodeType type, NodeType other)
        {
            // True when the two types share at least one flag; zero never matches anything.
            foreach (NodeType check in allNodeTypes()) {
                if ((type & check) == check && (other & check) == check) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Get colors for the given node type; used to display color.
        /// </summary>
        /// <param name="type">node type to color</param>
        /// <returns>List of colors to be displayed</returns>
        public static Color[] GetColors(this NodeType type)
        {
            //Linq is strange.
            return (from t in allNodeTypes() where type.Matches(t) select t.nodeTypeColor()).ToArray();
        }

        /// <summary>
        /// Get the color for a single node type.
        /// </summary>
        /// <param name="type">Node type to color</param>
        /// <returns>Color for the given node type.</returns>
        /// <exception cref="Exception">Throws an exception if the node type is unknown.</exception>
        private static Color nodeTypeColor(this NodeType type)
        {
            // Only single flags are accepted here; a combined or zero value reaches default and
            // throws.
            switch (type)
            {
                case NodeType.Color:
                    return Colors.Green;
                case NodeType.Image:
                    return Colors.Yellow;
                case NodeType.Number:
                    return Colors.Gray;
                default:
                    throw new Exception();
            }
        }
        
    };
}
