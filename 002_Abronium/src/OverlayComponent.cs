using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

/// <summary>
/// A text entry shown over the game for one or more players. Per player slot the state is 0
/// while idle or open, 1 once the entry is finished (A) and 2 once it is dismissed (B); the
/// text stays as it was opened with. Reset closes the slot again.
/// </summary>
public class OverlayComponent : DrawableGameComponent
{
    private const int SlotCount = 4;

    private bool[] open = new bool[SlotCount];
    private int[] states = new int[SlotCount];
    private string[] texts = new string[SlotCount];

    public OverlayComponent(Game game)
        : base(game)
    {
    }

    public void Open(PlayerIndex player, string text)
    {
        int slot = (int)player;
        open[slot] = true;
        states[slot] = 0;
        texts[slot] = text;
        Visible = true;
        Enabled = true;
    }

    public bool IsVisibleFor(PlayerIndex player)
    {
        return Visible && open[(int)player];
    }

    public int[] GetStates()
    {
        return states;
    }

    public string[] GetTexts()
    {
        return texts;
    }

    /// <summary>
    /// Closes the slot; the overlay hides when no slot is open.
    /// </summary>
    public void Reset(int slot)
    {
        open[slot] = false;
        states[slot] = 0;
        texts[slot] = null;
        Visible = Enabled = System.Array.IndexOf(open, true) >= 0;
    }

    public override void Update(GameTime gameTime)
    {
        for (int slot = 0; slot < SlotCount; slot++)
        {
            if (!open[slot] || states[slot] != 0)
                continue;
            GamePadState pad = GamePad.GetState((PlayerIndex)slot);
            if (pad.IsButtonDown(Buttons.A))
                states[slot] = 1;
            else if (pad.IsButtonDown(Buttons.B))
                states[slot] = 2;
        }
        base.Update(gameTime);
    }
}
