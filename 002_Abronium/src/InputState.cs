/*
 * Tracks keyboard and gamepad state for four player slots and turns it into menu-style queries.
 * Update must run once per frame before any query: it copies each slot's current state into the
 * previous arrays and then polls fresh state. Every "new press" check compares the two, so it is
 * true for one update only. The unindexed overloads ask whether any of the four slots matches, and
 * the indexed ones look at a single slot. The stick repeat checks share a per-slot release flag,
 * so a held stick moves a selection once until it is recentred.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;

public sealed class InputState
{
    /// <summary>
    /// Each of these four arrays holds one entry per PlayerIndex, indexed by (int)playerIndex, so
    /// an index outside 0 to 3 throws.
    /// </summary>
    public readonly KeyboardState[] CurrentKeyboard;
    public readonly GamePadState[] CurrentGamePad;
    public readonly KeyboardState[] PreviousKeyboard;
    public readonly GamePadState[] PreviousGamePad;
    public MouseState CurrentMouse;
    public MouseState PreviousMouse;
    public float RepeatDelay;
    /// <summary>
    /// Static, so every InputState shares it, and each constructor replaces it with two fresh
    /// entries, discarding what was stored before.
    /// </summary>
    public static SpawnInfo[] PlayerStates;
    public static Dictionary<int, ButtonSlot> Handlers = new Dictionary<int, ButtonSlot>();
    /// <summary>
    /// Per-slot gate for thumbstick navigation: true means the stick may trigger the next move. It
    /// is cleared by any Check*Repeat that fires and set again only by ResetRepeat.
    /// </summary>
    private bool[] stickReleased;

    public InputState() {
        this.CurrentKeyboard = new KeyboardState[4];
        this.CurrentGamePad = new GamePadState[4];
        this.PreviousKeyboard = new KeyboardState[4];
        this.PreviousGamePad = new GamePadState[4];

        // Every slot starts released, so the first stick push past the threshold counts.
        this.stickReleased = new bool[] { true, true, true, true };

        InputState.PlayerStates = new SpawnInfo[2];
        InputState.PlayerStates[0] = new SpawnInfo();
        InputState.PlayerStates[1] = new SpawnInfo();
    }

    public Vector2 PointerPosition() {
        return Vector2.Zero;
    }

    public bool IsPointerDown() {
        return false;
    }

    public bool IsPointerPressed() {
        return false;
    }

    public void ResetPointer() { }

    public bool IsUp() {
        // True when any slot newly pressed the Up key or D-pad up, or newly pushed the left stick
        // up; the stick is read as a button here, so it also fires only on the update it becomes
        // down.
        return this.IsNewKeyPress(Keys.Up) || this.IsNewButtonPress(Buttons.DPadUp) || this.IsNewButtonPress(Buttons.LeftThumbstickUp);
    }

    public bool IsUp(PlayerIndex playerIndex) {
        return this.IsNewKeyPress(Keys.Up, playerIndex) || this.IsNewButtonPress(Buttons.DPadUp, playerIndex) || this.IsNewButtonPress(Buttons.LeftThumbstickUp, playerIndex);
    }

    public bool IsDown() {
        return this.IsNewKeyPress(Keys.Down) || this.IsNewButtonPress(Buttons.DPadDown) || this.IsNewButtonPress(Buttons.LeftThumbstickDown);
    }

    public bool IsDown(PlayerIndex playerIndex) {
        return this.IsNewKeyPress(Keys.Down, playerIndex) || this.IsNewButtonPress(Buttons.DPadDown, playerIndex) || this.IsNewButtonPress(Buttons.LeftThumbstickDown, playerIndex);
    }

    public bool IsRight() {
        return this.IsNewKeyPress(Keys.Right) || this.IsNewButtonPress(Buttons.DPadRight) || this.IsNewButtonPress(Buttons.LeftThumbstickRight);
    }

    public bool IsRight(PlayerIndex playerIndex) {
        return this.IsNewKeyPress(Keys.Right, playerIndex) || this.IsNewButtonPress(Buttons.DPadRight, playerIndex) || this.IsNewButtonPress(Buttons.LeftThumbstickRight, playerIndex);
    }

    public bool IsLeft() {
        return this.IsNewKeyPress(Keys.Left) || this.IsNewButtonPress(Buttons.DPadLeft) || this.IsNewButtonPress(Buttons.LeftThumbstickLeft);
    }

    public bool IsLeft(PlayerIndex playerIndex) {
        return this.IsNewKeyPress(Keys.Left, playerIndex) || this.IsNewButtonPress(Buttons.DPadLeft, playerIndex) || this.IsNewButtonPress(Buttons.LeftThumbstickLeft, playerIndex);
    }

    public bool IsConfirm() {
        // Keyboard A counts as confirm alongside Space and Enter, and the pad's Start counts as
        // well as A.
        return this.IsNewKeyPress(Keys.Space) || this.IsNewKeyPress(Keys.Enter) || this.IsNewKeyPress(Keys.A) || this.IsNewButtonPress(Buttons.A) || this.IsNewButtonPress(Buttons.Start);
    }

    public bool IsConfirm(PlayerIndex playerIndex) {
        return this.IsNewKeyPress(Keys.Space, playerIndex) || this.IsNewKeyPress(Keys.Enter, playerIndex) || this.IsNewKeyPress(Keys.A, playerIndex) || this.IsNewButtonPress(Buttons.A, playerIndex) || this.IsNewButtonPress(Buttons.Start, playerIndex);
    }

    public bool IsCancel() {
        return this.IsNewKeyPress(Keys.Escape) || this.IsNewKeyPress(Keys.B) || this.IsNewButtonPress(Buttons.B) || this.IsNewButtonPress(Buttons.Back);
    }

    public bool IsCancel(PlayerIndex playerIndex) {
        return this.IsNewKeyPress(Keys.Escape, playerIndex) || this.IsNewKeyPress(Keys.B, playerIndex) || this.IsNewButtonPress(Buttons.B, playerIndex) || this.IsNewButtonPress(Buttons.Back, playerIndex);
    }

    public bool IsPause() {
        // Escape also satisfies IsCancel and Start also satisfies IsConfirm, so one press can
        // answer both a pause check and a menu check in the same update.
        return this.IsNewKeyPress(Keys.Escape) || this.IsNewButtonPress(Buttons.Start);
    }

    /// <summary>
    /// Marks the slot's stick as released once both axes of stick.Move are strictly inside -0.1 to
    /// 0.1; an axis resting at exactly 0.1 keeps it held. This method only ever sets the flag and
    /// never clears it.
    /// </summary>
    public void ResetRepeat(PlayerIndex playerIndex, InputState2 stick) {
        if (stick.Move.Y < 0.1f && stick.Move.Y > -0.1f && stick.Move.X < 0.1f && stick.Move.X > -0.1f) {
            this.stickReleased[(int)playerIndex] = true;
        }
    }

    public bool CheckUpRepeat(PlayerIndex playerIndex, InputState2 stick) {
        // D-pad and arrow key use edge detection, and the stick path fires only while the slot is
        // released and Y exceeds 0.4. Example with ResetRepeat called before each check: Y goes
        // 0.5, 0.5, 0.05, 0.5, so it fires on the first and fourth updates only. A stick between
        // 0.1 and 0.4 neither fires nor rearms.
        if (this.IsNewButtonPress(Buttons.DPadUp, playerIndex) || this.IsNewKeyPress(Keys.Up, playerIndex) || (this.stickReleased[(int)playerIndex] && this.CurrentGamePad[(int)playerIndex].ThumbSticks.Left.Y > 0.4f)) {
            // Any source that fires clears the flag, the D-pad and keys included, so after a D-pad
            // press the stick must recentre before it can move the selection.
            this.stickReleased[(int)playerIndex] = false;
            return true;
        }

        return false;
    }

    /// <summary>
    /// The down, right and left checks mirror CheckUpRepeat, using Y below -0.4, X above 0.4 and X
    /// below -0.4 respectively.
    /// </summary>
    public bool CheckDownRepeat(PlayerIndex playerIndex, InputState2 stick) {
        if (this.IsNewButtonPress(Buttons.DPadDown, playerIndex) || this.IsNewKeyPress(Keys.Down, playerIndex) || (this.stickReleased[(int)playerIndex] && this.CurrentGamePad[(int)playerIndex].ThumbSticks.Left.Y < -0.4f)) {
            this.stickReleased[(int)playerIndex] = false;
            return true;
        }

        return false;
    }

    public bool CheckRightRepeat(PlayerIndex playerIndex, InputState2 stick) {
        if (this.IsNewButtonPress(Buttons.DPadRight, playerIndex) || this.IsNewKeyPress(Keys.Right, playerIndex) || (this.stickReleased[(int)playerIndex] && this.CurrentGamePad[(int)playerIndex].ThumbSticks.Left.X > 0.4f)) {
            this.stickReleased[(int)playerIndex] = false;
            return true;
        }

        return false;
    }

    public bool CheckLeftRepeat(PlayerIndex playerIndex, InputState2 stick) {
        if (this.IsNewButtonPress(Buttons.DPadLeft, playerIndex) || this.IsNewKeyPress(Keys.Left, playerIndex) || (this.stickReleased[(int)playerIndex] && this.CurrentGamePad[(int)playerIndex].ThumbSticks.Left.X < -0.4f)) {
            this.stickReleased[(int)playerIndex] = false;
            return true;
        }

        return false;
    }

    public bool IsConfirm2(PlayerIndex playerIndex) {
        // Narrower confirm that accepts only the A key and the A button, without Space, Enter or
        // Start.
        return this.IsNewKeyPress(Keys.A, playerIndex) || this.IsNewButtonPress(Buttons.A, playerIndex);
    }

    /// <summary>
    /// A player whose pad is not connected is taken to play on the keyboard.
    /// </summary>
    public bool IsUsingKeyboard(PlayerIndex playerIndex) {
        return !this.CurrentGamePad[(int)playerIndex].IsConnected;
    }

    public void Update(float dt) {
        for (int i = 0; i < 4; i++) {
            // Copy first, then poll; reversing the order would make current and previous equal, so
            // no new press would ever be seen. On the first update the previous states are
            // defaults with nothing down, so anything already held counts as a new press.
            this.PreviousKeyboard[i] = this.CurrentKeyboard[i];
            this.PreviousGamePad[i] = this.CurrentGamePad[i];
            this.CurrentKeyboard[i] = Keyboard.GetState((PlayerIndex)i);
            this.CurrentGamePad[i] = GamePad.GetState((PlayerIndex)i);
        }
    }

    public bool IsNewKeyPress(Keys key) {
        // Stops at the first slot that reports the press.
        for (int i = 0; i < 4; i++) {
            if (this.IsNewKeyPress(key, (PlayerIndex)i)) {
                return true;
            }
        }

        return false;
    }

    public bool IsNewKeyPress(Keys key, PlayerIndex playerIndex) {
        // True only on the update where the key went from up to down in this slot.
        return this.CurrentKeyboard[(int)playerIndex].IsKeyDown(key) && this.PreviousKeyboard[(int)playerIndex].IsKeyUp(key);
    }

    /// <summary>
    /// Unlike IsNewKeyPress, this stays true for every update the key is down.
    /// </summary>
    public bool IsKeyHeld(Keys key, PlayerIndex playerIndex) {
        return this.CurrentKeyboard[(int)playerIndex].IsKeyDown(key);
    }

    public bool IsNewButtonPress(Buttons button) {
        for (int i = 0; i < 4; i++) {
            if (this.IsNewButtonPress(button, (PlayerIndex)i)) {
                return true;
            }
        }

        return false;
    }

    public bool IsNewButtonPress(Buttons button, PlayerIndex playerIndex) {
        return this.CurrentGamePad[(int)playerIndex].IsButtonDown(button) && this.PreviousGamePad[(int)playerIndex].IsButtonUp(button);
    }

    /// <summary>
    /// Reads current state only, so it stays true on every update the button is down on any slot.
    /// </summary>
    public bool IsAnyButtonHeld(Buttons button) {
        for (int i = 0; i < 4; i++) {
            if (this.CurrentGamePad[i].IsButtonDown(button)) {
                return true;
            }
        }

        return false;
    }

    public bool IsButtonHeld(Buttons button, PlayerIndex playerIndex) {
        return this.CurrentGamePad[(int)playerIndex].IsButtonDown(button);
    }
}
