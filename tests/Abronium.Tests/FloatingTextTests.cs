/*
 * Checks that adding a key a second time keeps the first entry. It also checks that an entry is
 * still active after 8 s of updates and is gone from the manager after 9 s.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

public class FloatingTextTests
{
    [Fact]
    public void EntryIsKeptOncePerKeyAndRemovedAfterItsLifetime()
    {
        // The font has no glyphs; the test uses it only to build the manager.
        SpriteFont font = new SpriteFont(null, new List<Rectangle>(), new List<Rectangle>(), new List<char>(), 10, 0, new List<Vector3>(), null);
        FloatingTextManager manager = new FloatingTextManager(font, new Vector2(100, 200));
        manager.AddEntry(OuterFixture.Msg1, "");
        FloatingText first = manager[OuterFixture.Msg1];
        manager.AddEntry(OuterFixture.Msg1, "");
        Assert.Same(first, manager[OuterFixture.Msg1]);

        for (int i = 0; i < 8; i++)
        {
            manager.UpdateEntries(1f);
        }
        Assert.True(first.isActive);
        manager.UpdateEntries(1f);
        Assert.Empty(manager);
    }
}
