/*
 * Checks how InputState reports a press for one player or for any player. Slot n of the state
 * arrays belongs to PlayerIndex n+1. A press counts only while the previous state lacks it, while
 * held checks read only the current state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

public class InputStateTests
{
    [Fact]
    public void KeyPressCountsOnceAndOnlyForItsPlayer()
    {
        InputState input = new InputState();
        // Up held in slot 1 is a press for player Two and for the call with no player, but not for
        // player One.
        input.CurrentKeyboard[1] = new KeyboardState(Keys.Up);
        Assert.True(input.IsUp());
        Assert.True(input.IsUp(PlayerIndex.Two));
        Assert.False(input.IsUp(PlayerIndex.One));
        Assert.True(input.IsKeyHeld(Keys.Up, PlayerIndex.Two));

        // Copying the state into Previous turns it into a hold: IsUp fails but IsKeyHeld still
        // holds.
        input.PreviousKeyboard[1] = input.CurrentKeyboard[1];
        Assert.False(input.IsUp());
        Assert.True(input.IsKeyHeld(Keys.Up, PlayerIndex.Two));
    }

    [Fact]
    public void ButtonPressCountsOnceAndStickTiltIsADirection()
    {
        InputState input = new InputState();
        // A left stick Y of -0.9 reads as down. Player Four has pad input, so IsUsingKeyboard is
        // false for Four but true for player One, who has no input at all.
        input.CurrentGamePad[3] = new GamePadState(new Vector2(0, -0.9f), Vector2.Zero, 0, 0, Buttons.A);
        Assert.True(input.IsDown());
        Assert.True(input.IsConfirm(PlayerIndex.Four));
        Assert.False(input.IsUsingKeyboard(PlayerIndex.Four));
        Assert.True(input.IsUsingKeyboard(PlayerIndex.One));
        Assert.True(input.IsButtonHeld(Buttons.A, PlayerIndex.Four));

        input.PreviousGamePad[3] = input.CurrentGamePad[3];
        Assert.False(input.IsConfirm());
        Assert.True(input.IsAnyButtonHeld(Buttons.A));
        Assert.True(input.IsButtonHeld(Buttons.A, PlayerIndex.Four));
    }

    [Fact]
    public void StickRepeatFiresOnceUntilTheStickIsCentred()
    {
        InputState input = new InputState();
        // The stick is tilted up by 0.5, both on the pad and in the InputState2 passed along.
        InputState2 tilted = new InputState2 { Move = new Vector2(0, 0.5f) };
        input.CurrentGamePad[0] = new GamePadState(new Vector2(0, 0.5f), Vector2.Zero, 0, 0, new Buttons[0]);
        Assert.True(input.CheckUpRepeat(PlayerIndex.One, tilted));

        // After a reset with the tilted state, the same tilt no longer repeats. A DPadUp press
        // still counts. A reset with a centred InputState2 arms the tilt again.
        input.ResetRepeat(PlayerIndex.One, tilted);
        Assert.False(input.CheckUpRepeat(PlayerIndex.One, tilted));

        input.CurrentGamePad[0] = new GamePadState(new Vector2(0, 0.5f), Vector2.Zero, 0, 0, Buttons.DPadUp);
        Assert.True(input.CheckUpRepeat(PlayerIndex.One, tilted));

        input.CurrentGamePad[0] = new GamePadState(new Vector2(0, 0.5f), Vector2.Zero, 0, 0, new Buttons[0]);
        input.ResetRepeat(PlayerIndex.One, new InputState2());
        Assert.True(input.CheckUpRepeat(PlayerIndex.One, tilted));
    }
}
