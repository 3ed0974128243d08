/*
 * Checks the flag helpers on NodeType: GetIntersection returns the bitwise overlap of two types,
 * and Matches is true only when that overlap is not empty.
 */
using PostPros;
using Xunit;

namespace PostPros.Tests
{
    public class NodeTypeUtilTests
    {
        [Fact]
        public void IntersectionKeepsSharedFlagsAndDisjointTypesGiveNone()
        {
            Assert.Equal(NodeType.Color, (NodeType.Image | NodeType.Color).GetIntersection(NodeType.Color | NodeType.Number));
            Assert.Equal((NodeType)0, NodeType.Image.GetIntersection(NodeType.Number));
        }

        [Fact]
        public void TypesMatchOnlyWhenTheyShareAFlag()
        {
            Assert.True((NodeType.Color | NodeType.Image).Matches(NodeType.Image));
            Assert.False(NodeType.Color.Matches(NodeType.Image | NodeType.Number));
            // An empty type matches nothing, not even another empty type.
            Assert.False(((NodeType)0).Matches((NodeType)0));
        }
    }
}
