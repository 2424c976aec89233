/*
 * With a 10 by 10 box at the origin, points on the edges and corners count as inside, while points
 * half a unit beyond an edge fall outside.
 */
using Microsoft.Xna.Framework;
using Xunit;

public class HitTestTests
{
    [Fact]
    public void EdgesCountAsInside()
    {
        Assert.True(HitTest.ContainsPoint(new Vector2(10, 10), Vector2.Zero, 10, 10));
        Assert.True(HitTest.ContainsPoint(new Vector2(0, 0), Vector2.Zero, 10, 10));
        Assert.False(HitTest.ContainsPoint(new Vector2(5, 10.5f), Vector2.Zero, 10, 10));
        Assert.False(HitTest.ContainsPoint(new Vector2(-0.5f, 5), Vector2.Zero, 10, 10));
    }
}
