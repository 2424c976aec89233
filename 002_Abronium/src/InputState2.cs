/*
 * Merges keyboard, optional mouse and gamepad state into one snapshot of game actions. For each
 * action the keyboard (and, for some actions, the mouse) is checked first, and the gamepad is read
 * only when none of those inputs was active. A held key therefore overrides the pad for that one
 * action only. Move and Aim come either from WASD and the arrow keys as normalized directions or
 * from the left and right thumbsticks. Scroll-wheel steps are detected against the static
 * LastScrollWheel, so successive snapshots depend on each other through that field.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

public struct InputState2
{
    public Vector2 Move;
    public Vector2 Aim;
    public bool Fire;
    public bool Action;
    public bool Previous;
    public bool Next;
    public bool Sprint;
    public bool Special;
    public bool Use;
    public bool Tool;
    public bool Confirm;
    public Vector2 Spare;

    /// <summary>
    /// Builds a state directly from given values; the parameters take confirm before tool, which
    /// differs from the field order.
    /// </summary>
    public InputState2(Vector2 move, Vector2 aim, bool fire, bool action, bool previous, bool next, bool sprint, bool special, bool use, bool confirm, bool tool)
    {
        this.Move = move;
        this.Aim = aim;
        this.Fire = fire;
        this.Action = action;
        this.Previous = previous;
        this.Next = next;
        this.Sprint = sprint;
        this.Special = special;
        this.Use = use;
        this.Confirm = confirm;
        this.Tool = tool;
        // No parameter supplies Spare, so it is zeroed to give every field a value.
        this.Spare = Vector2.Zero;
    }

    public InputState2(MouseState? mouseState, GamePadState gamePadState, KeyboardState keyboardState)
    {
        // useKeyboard is reused for each action: it is cleared before each group, set when a key
        // or mouse input fires, and decides whether the gamepad is read.
        bool useKeyboard = false;
        Move = Vector2.Zero;
        Spare = Vector2.Zero;

        if (keyboardState.IsKeyDown(Keys.W))
        {
            // W adds +Y and S adds -Y, the same sign convention as the thumbstick value used as
            // the fallback.
            Move += Vector2.UnitY;
            useKeyboard = true;
        }
        if (keyboardState.IsKeyDown(Keys.A))
        {
            Move += Vector2.UnitX * -1;
            useKeyboard = true;
        }
        if (keyboardState.IsKeyDown(Keys.S))
        {
            Move += Vector2.UnitY * -1;
            useKeyboard = true;
        }
        if (keyboardState.IsKeyDown(Keys.D))
        {
            Move += Vector2.UnitX;
            useKeyboard = true;
        }

        if (!useKeyboard)
        {
            //no WASD key pressed, so use gamepad thumbsticks
            GamePadThumbSticks sticks = gamePadState.ThumbSticks;
            // The stick value is taken as is, so partial tilts keep their analog magnitude.
            Move = sticks.Left;
        }
        else
        {
            //one or more WASD keys pressed, so use them
            if (Move.Length() > 0)
                Move.Normalize();
        }

        useKeyboard = false;
        Aim = Vector2.Zero;

        if (keyboardState.IsKeyDown(Keys.Up))
        {
            Aim += Vector2.UnitY;
            useKeyboard = true;
        }
        if (keyboardState.IsKeyDown(Keys.Left))
        {
            Aim += Vector2.UnitX * -1;
            useKeyboard = true;
        }
        if (keyboardState.IsKeyDown(Keys.Down))
        {
            Aim += Vector2.UnitY * -1;
            useKeyboard = true;
        }
        if (keyboardState.IsKeyDown(Keys.Right))
        {
            Aim += Vector2.UnitX;
            useKeyboard = true;
        }

        if (!useKeyboard)
        {
            //no arrow key pressed, so use gamepad thumbsticks
            GamePadThumbSticks sticks = gamePadState.ThumbSticks;
            Aim = sticks.Right;
        }
        else
        {
            //one or more arrow keys pressed, so use them
            if (Aim.Length() > 0)
                Aim.Normalize();
        }

        useKeyboard = false;
        Fire = false;

        if (keyboardState.IsKeyDown(Keys.RightControl))
        {
            Fire = true;
            useKeyboard = true;
        }

        if (!useKeyboard)
        {
            //if right trigger is pressed more than 90%, fire the weapon
            GamePadTriggers trigger = gamePadState.Triggers;
            // The right trigger counts from 0.9 upward, so exactly 0.9 fires.
            Fire = trigger.Right >= 0.9f; ;
        }

        useKeyboard = false;
        Action = false;

        // mouseState may be null, in which case only Space sets Action here; a pressed right mouse
        // button blocks the left trigger just like a key does.
        if (keyboardState.IsKeyDown(Keys.Space) || (mouseState.HasValue && mouseState.Value.RightButton == ButtonState.Pressed))
        {
            Action = true;
            useKeyboard = true;
        }

        if (!useKeyboard)
        {
            //if left trigger is pressed more than 90%, trigger the action
            GamePadTriggers trigger = gamePadState.Triggers;
            Action = trigger.Left >= 0.9f;
        }

        useKeyboard = false;
        Previous = false;

        // PageUp, PageDown and the wheel only count on Normal difficulty; otherwise only the
        // gamepad sets Previous and Next, and LastScrollWheel is not updated.
        if (GameProgress.difficulty == GameProgress.GameDifficulty.Normal)
        {
            if (keyboardState.IsKeyDown(Keys.PageUp))
            {
                Previous = true;
                useKeyboard = true;
            }

            // Storing the new wheel value here means the Next check below compares against it, so
            // one wheel movement cannot set both Previous and Next.
            if (mouseState.HasValue && mouseState.Value.ScrollWheelValue < LastScrollWheel)
            {
                LastScrollWheel = mouseState.Value.ScrollWheelValue;
                Previous = true;
                useKeyboard = true;
            }
        }

        if (!useKeyboard)
        {
            Previous = gamePadState.IsButtonDown(Buttons.DPadLeft);
        }

        useKeyboard = false;
        Next = false;

        if (GameProgress.difficulty == GameProgress.GameDifficulty.Normal)
        {
            if (keyboardState.IsKeyDown(Keys.PageDown))
            {
                Next = true;
                useKeyboard = true;
            }

            if (mouseState.HasValue && mouseState.Value.ScrollWheelValue > LastScrollWheel)
            {
                LastScrollWheel = mouseState.Value.ScrollWheelValue;
                Next = true;
                useKeyboard = true;
            }
        }

        if (!useKeyboard)
        {
            // LeftShoulder sets Next here and also Tool further down, so one press reports both.
            Next = (gamePadState.IsButtonDown(Buttons.DPadRight) || gamePadState.IsButtonDown(Buttons.LeftShoulder));
        }

        useKeyboard = false;
        Sprint = false;

        if (keyboardState.IsKeyDown(Keys.LeftShift))
        {
            Sprint = true;
            useKeyboard = true;
        }

        if (!useKeyboard)
        {
            GamePadButtons buttons = gamePadState.Buttons;
            Sprint = buttons.X == ButtonState.Pressed;
        }

        useKeyboard = false;
        Special = false;

        if (keyboardState.IsKeyDown(Keys.Y))
        {
            Special = true;
            useKeyboard = true;
        }

        if (!useKeyboard)
        {
            GamePadButtons buttons = gamePadState.Buttons;
            Special = buttons.Y == ButtonState.Pressed;
        }

        useKeyboard = false;
        Use = false;

        if (keyboardState.IsKeyDown(Keys.E))
        {
            Use = true;
            useKeyboard = true;
        }

        if (!useKeyboard)
        {
            GamePadButtons buttons = gamePadState.Buttons;
            Use = buttons.RightShoulder == ButtonState.Pressed;
        }

        useKeyboard = false;
        Confirm = false;

        if (keyboardState.IsKeyDown(Keys.Enter))
        {
            Confirm = true;
            useKeyboard = true;
        }

        if (!useKeyboard)
        {
            GamePadButtons buttons = gamePadState.Buttons;
            Confirm = buttons.A == ButtonState.Pressed;
        }

        useKeyboard = false;
        Tool = false;

        if (keyboardState.IsKeyDown(Keys.Q))
        {
            Tool = true;
            useKeyboard = true;
        }

        if (!useKeyboard)
        {
            GamePadButtons buttons = gamePadState.Buttons;
            Tool = buttons.LeftShoulder == ButtonState.Pressed;
        }
    }

    /// <summary>
    /// Built once with every vector zero and every flag false; GetIdle hands out a copy of this
    /// struct.
    /// </summary>
    private static InputState2 idle = new InputState2(Vector2.Zero, Vector2.Zero, false, false, false, false, false, false, false, false, false);

    /// <summary>
    /// Shared by all snapshots and starts at 0: if the wheel total is 120 on the first read, 120
    /// &gt; 0 sets Next once and stores 120, and later snapshots fire only on further scrolling.
    /// </summary>
    public static int LastScrollWheel = 0;

    public static InputState2 GetIdle()
    {
        return idle;
    }
}
