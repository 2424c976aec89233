/*
 * Shows a modal settings screen with two horizontal sliders, one for settings.textScale and one
 * for settings.uiScale, each stepped by 0.05 within 0 to 1. Assets load on a worker thread started
 * by LoadContent, which calls the base LoadContent only after they have loaded. HandleInput moves
 * the selection and changes values, using LRTimer and dragArrowField to repeat a held left or
 * right input, while Update counts that timer down. Draw lays out the window, the sliders and a
 * footer prompt around the viewport center. Closing the screen raises OnMenuClosed for handlers
 * added through AddExitedHandler.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FloodedRenderEngine.Drawing;
using System.Threading;
using Abronium;

public sealed class VolumeMenuScreen : GameScreen
{
    private Texture2D window;
    private Texture2D marker;
    private Texture2D part;
    private Texture2D mc;
    private Effect gradient;
    /// <summary>
    /// Total elapsed draw time, used by CreateOffset as the angle source for the animated gradient.
    /// </summary>
    private float removeFade = 0.0f;
    /// <summary>
    /// Index of the highlighted row: 0 for text scale, 1 for UI scale.
    /// </summary>
    private int selectedEntry = 0;
    private GameProgress settings;
    /// <summary>
    /// Delay before the next repeated left or right step while an arrow is held; Update resets it
    /// to 0.5 whenever no arrow is held.
    /// </summary>
    private float LRTimer = 0.0f;
    private bool dragArrowField = false;
    private PlayerIndex playerIndex;
    private event EventHandler<EventArgs> OnMenuClosed;

    public VolumeMenuScreen()
    {
        SetFocused(true);
        settings = GameHost.Config;
        // The controlling player is read from the config entry at index 4; the other constructor
        // takes it as an argument instead.
        playerIndex = (PlayerIndex)settings[4].SettingValue;
        SetTransitionOnTime(System.TimeSpan.FromSeconds(0.5));
        SetTransitionOffTime(System.TimeSpan.FromSeconds(0.5));
    }

    public VolumeMenuScreen(PlayerIndex index)
    {
        playerIndex = index;
        SetFocused(true);
        settings = GameHost.Config;
        SetTransitionOnTime(System.TimeSpan.FromSeconds(0.5));
        SetTransitionOffTime(System.TimeSpan.FromSeconds(0.5));
    }

    public void AddExitedHandler(EventHandler<EventArgs> handler)
    {
        OnMenuClosed += handler;
    }

    public void RemoveExitedHandler(EventHandler<EventArgs> handler)
    {
        OnMenuClosed -= handler;
    }

    public override void LoadContent()
    {
        // Loading runs off the calling thread, and InitializeContent calls base.LoadContent only
        // after the five assets are assigned.
        Thread i = new Thread(InitializeContent);
        i.Start();
    }

    public override void UnloadContent()
    {
        window = null;
        this.marker = null;
        this.part = null;
        this.mc = null;
        this.gradient = null;
        base.UnloadContent();
    }

    public override void HandleInput(InputState input)
    {
        PlayerIndex index = playerIndex;

        // The branches are exclusive and checked in order, so one input is handled per call. Up
        // and Down clamp selectedEntry to 0 or 1 but still play the cue.
        if (input.IsNewKeyPress(Keys.Down, index) || input.IsNewButtonPress(Buttons.DPadDown, index) || input.IsNewButtonPress(Buttons.LeftThumbstickDown, index))
        {
            if (selectedEntry < 1)
                selectedEntry++;
            SoundManager.PlayCue2(EventCategory.UI_menu, StringDecoder.GetString(279173526));
            dragArrowField = false;
        }
        else if (input.IsNewKeyPress(Keys.Up, index) || input.IsNewButtonPress(Buttons.DPadUp, index) || input.IsNewButtonPress(Buttons.LeftThumbstickUp, index))
        {
            if (selectedEntry > 0)
                selectedEntry--;
            SoundManager.PlayCue2(EventCategory.UI_menu, StringDecoder.GetString(279173526));
            dragArrowField = false;
        }
        //RIGHT PRESSED
        else if ((input.IsNewKeyPress(Keys.Right, index) || input.IsNewButtonPress(Buttons.DPadRight, index) || input.IsNewButtonPress(Buttons.LeftThumbstickRight, index))
             || (input.IsKeyHeld(Keys.Right, index) || input.IsButtonHeld(Buttons.DPadRight, index) || input.IsButtonHeld(Buttons.LeftThumbstickRight, index))
             && LRTimer == 0.0f)
        {
            if (selectedEntry == 0)
            {
                // Adds 0.05 while below 1, else pins the value to exactly 1. A value just under 1
                // can step slightly past it, and the next press sets it back to 1.
                if (settings.textScale < 1.0f)
                    settings.textScale += 0.05f;
                else
                    settings.textScale = 1.0f;

                SoundManager.ApplyGlobalVariables();
            }
            else if (selectedEntry == 1)
            {
                if (settings.uiScale < 1.0f)
                    settings.uiScale += 0.05f;
                else
                    settings.uiScale = 1.0f;

                SoundManager.ApplyGlobalVariables();
                SoundManager.PlayCue2(EventCategory.UI_menu, StringDecoder.GetString(279173562));
            }
            // Timing trace: idle Update leaves the timer at 0.5, so the first press sets 0.5.
            // Later frames fall to the held branch, which sets dragArrowField, and Update counts
            // down. After 0.5 s the held step fires at timer 0 and sets 0.05, so repeats follow
            // every 0.05 s.
            if (LRTimer == 0.0f)
                LRTimer = 0.05f;
            else
                LRTimer = 0.5f;
        }
        //LEFT PRESSED
        else if ((input.IsNewKeyPress(Keys.Left, index) || input.IsNewButtonPress(Buttons.DPadLeft, index) || input.IsNewButtonPress(Buttons.LeftThumbstickLeft, index))
             || (input.IsKeyHeld(Keys.Left, index) || input.IsButtonHeld(Buttons.DPadLeft, index) || input.IsButtonHeld(Buttons.LeftThumbstickLeft, index))
             && LRTimer == 0.0f)
        {
            if (selectedEntry == 0)
            {
                // Mirror of the right branch: subtracts 0.05 while above 0, else pins the value to
                // 0.
                if (settings.textScale > 0.0f)
                    settings.textScale -= 0.05f;
                else
                    settings.textScale = 0.0f;

                SoundManager.ApplyGlobalVariables();
            }
            else if (selectedEntry == 1)
            {
                if (settings.uiScale > 0.0f)
                    settings.uiScale -= 0.05f;
                else
                    settings.uiScale = 0.0f;

                SoundManager.ApplyGlobalVariables();
                SoundManager.PlayCue2(EventCategory.UI_menu, StringDecoder.GetString(279173562));
            }

            if (LRTimer == 0.0f)
                LRTimer = 0.05f;
            else
                LRTimer = 0.5f;
        }
        else if (input.IsNewButtonPress(Buttons.B, index) || input.IsNewKeyPress(Keys.Escape, index) || input.IsNewKeyPress(Keys.B, index) || input.IsNewButtonPress(Buttons.Back, index))
        {
            // Global variables are applied again on close, then the handlers are raised only if
            // the screen is not already exiting, so a second close press during the exit
            // transition does not notify twice.
            SoundManager.ApplyGlobalVariables();
            if (OnMenuClosed != null && !IsExiting())
                OnMenuClosed(this, System.EventArgs.Empty);
            ExitScreen();
        }
        else if (input.IsKeyHeld(Keys.Right, index) || input.IsButtonHeld(Buttons.DPadRight, index) || input.IsButtonHeld(Buttons.LeftThumbstickRight, index))
        {
            // Reached while an arrow is held and LRTimer is still above 0; it keeps Update
            // counting the repeat delay down.
            dragArrowField = true;
        }
        else if (input.IsKeyHeld(Keys.Left, index) || input.IsButtonHeld(Buttons.DPadLeft, index) || input.IsButtonHeld(Buttons.LeftThumbstickLeft, index))
        {
            dragArrowField = true;
        }
        else
        {
            // No arrow is held, so Update resets the repeat delay to 0.5.
            dragArrowField = false;
        }
    }

    public override void Update(float delta, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        if (dragArrowField)
        {
            // Counts down only while an arrow is held and stops at 0, which lets the held branch
            // in HandleInput fire.
            LRTimer = System.Math.Max(0.0f, LRTimer - delta);
        }
        else
        {
            LRTimer = 0.5f;
        }

        base.Update(delta, otherScreenHasFocus, coveredByOtherScreen);
    }

    public override void Draw(float delta)
    {
        // Darkens the screens below with up to 90% of the transition alpha.
        GetScreenManager().FadeScreen(GetTransitionAlpha() * 0.9f, 1);

        float scale = 0.5f;
        Viewport v = GetScreenManager().GetGraphicsDevice().Viewport;
        Vector2 p = new Vector2(v.Width, v.Height);
        // Top-left of the first row: the window is centered in the viewport, then offset by (50,
        // 85).
        Vector2 center = (p - new Vector2(window.Width, window.Height)) / 2 + new Vector2(50, 85);
        Rectangle rect = new Rectangle((int)center.X, 335, 510, 1);
        Color tint = new Color(255, 255, 255) * GetTransitionAlpha();

        // The gradient parameter takes the animated offset scaled by a quarter, so it moves within
        // a small circle.
        gradient.Parameters[StringDecoder.GetString(279171581)].SetValue(CreateOffset(delta, 0.8f) * 0.25f);

        // An empty request that applies the gradient effect to the HUD layer before the window is
        // drawn.
        DrawingManager.DrawOnHudLayer(new DrawRequest(this.marker, Vector2.Zero, false, null, 0f, Vector2.Zero, Vector2.Zero, false,
            Color.White, false, false, null, gradient, EffectRequestType.Apply, true), 1, DrawingBlendingType.AlphaBlend);
        DrawingManager.DrawOnHudLayer(window, new Vector2((v.Width - window.Width) / 2, (v.Height - window.Height) / 2), tint, 1);

        // The marker sprite is drawn only beside the selected row.
        if (selectedEntry == 0)
            DrawingManager.DrawOnHudLayer(part, center, null, tint, 0f, new Vector2(20, part.Height * 0.5f - 17f), 1f, SpriteEffects.None, 0f, 1);

        DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), LocalizedStrings.LocalizedText064,
            center, tint, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f, 1);
        Rectangle bg = new Rectangle((int)center.X + 160, (int)(center.Y - 27) + 20, 334, 52);
        // The background bar is 334 pixels wide. The fill starts 28 pixels in and grows to 277
        // pixels at scale 1, so textScale 0.5 gives a width of 138.
        Rectangle fill = new Rectangle((int)center.X + 188, (int)(center.Y - 27) + 20, (int)(277 * settings.textScale), 52);

        DrawingManager.DrawOnHudLayer(mc, bg, new Rectangle(0, 0, bg.Width, bg.Height), tint, 1);
        // The fill samples the texture starting at x 28 and y 52 (the fill height), a band below
        // the one used for the background.
        DrawingManager.DrawOnHudLayer(mc, fill, new Rectangle(28, fill.Height, fill.Width, fill.Height), tint, 1);

        // The second row sits 165 pixels below the first and uses the same layout.
        center.Y += 165;

        if (selectedEntry == 1)
            DrawingManager.DrawOnHudLayer(part, center, null, tint, 0f, new Vector2(20, part.Height * 0.5f - 17f), 1f, SpriteEffects.None, 0f, 1);

        DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), LocalizedStrings.LocalizedText065,
            center, tint, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f, 1);
        Rectangle bg2 = new Rectangle((int)center.X + 160, (int)(center.Y - 27) + 20, 334, 52);
        Rectangle fill2 = new Rectangle((int)center.X + 188, (int)(center.Y - 27) + 20, (int)(277 * settings.uiScale), 52);

        DrawingManager.DrawOnHudLayer(mc, bg2, new Rectangle(0, 0, bg2.Width, bg2.Height), tint, 1);
        DrawingManager.DrawOnHudLayer(mc, fill2, new Rectangle(28, fill2.Height, fill2.Width, fill2.Height), tint, 1);

        // A thin line whose opacity drops from 0.5 toward 0 as the transition position rises.
        DrawingManager.DrawFilledRectangle(1, rect,
            new Color(1.0f, 1.0f, 1.0f) * (0.5f * (1.0f - GetTransitionPosition())), true, DrawingBlendingType.AlphaBlend);

        // The footer icon is placed at (234, 371) from the window's top-left; the label is then
        // moved 38 right and 3 up from it.
        Vector2 flashPos = new Vector2((v.Width - window.Width) / 2, (v.Height - window.Height) / 2);
        flashPos.X += 234;
        flashPos.Y += 371;

        DrawingManager.DrawOnHudLayer(GetScreenManager().iconTexture, flashPos, null,
            new Color(255, 255, 255) * GetTransitionAlpha(), 0f, Vector2.Zero, 0.4f, SpriteEffects.None, 0f, 1);
        flashPos.X += 38;
        flashPos.Y -= 3;
        // An effect-only request queues the gradient as a color grade before the footer text is
        // drawn.
        DrawingManager.DrawOnHudLayer(new DrawRequest(null, Vector2.Zero, false, null, 0f, Vector2.Zero, Vector2.Zero, false,
            Color.White, false, false, null, gradient, EffectRequestType.ColorGrade, false), 1, DrawingBlendingType.AlphaBlend);
        DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), LocalizedStrings.LocalizedText014(),
            flashPos, new Color(0, 0, 0) * GetTransitionAlpha(), 0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0f, 1);
    }

    private Vector2 CreateOffset(float delta, float spd)
    {
        // Accumulates time on every Draw call, so the offset keeps rotating for as long as the
        // screen is drawn.
        removeFade += delta;

        double a = removeFade * spd;

        float x = (float)System.Math.Cos(a);
        float y = (float)System.Math.Sin(a);

        // The point moves on a unit circle centered at (-0.7, -0.5); at time 0 it is (0.3, -0.5),
        // which Draw scales to (0.075, -0.125).
        x -= 0.7f;
        y -= 0.5f;

        return new Vector2(x, y);
    }

    /// <summary>
    /// Wrapper that lets the worker thread run the base LoadContent after the assets load.
    /// </summary>
    private void BaseLoad()
    {
        base.LoadContent();
    }

    /// <summary>
    /// Runs on the thread started by LoadContent, loading the window, bar, marker, gradient sprite
    /// and effect before the base load.
    /// </summary>
    private void InitializeContent()
    {
        window = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279171697));
        this.mc = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279171465));
        part = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279173627));
        this.marker = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279171638));
        gradient = GetScreenManager().GetContent().Load<Effect>(StringDecoder.GetString(279171541));
        BaseLoad();
    }
}
