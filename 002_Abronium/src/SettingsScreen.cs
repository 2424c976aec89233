/*
 * Shows a list of match settings that the player changes with left and right, then applies or
 * reverts. The constructor reads GameHost.Config and builds two parallel lists in the same order:
 * display rows of label and value text, and each row's setting type with its starting value.
 * HandleInput writes each change straight through SetGameSetting and then rebuilds every row from
 * the current settings. Cancel writes the captured starting values back before raising the cancel
 * handlers, while accept raises the apply handlers. Draw lays the rows out over a centered
 * background, with a shader-driven panel queued first and a footer of icons and labels last.
 */
using System;
using System.Collections.Generic;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Abronium;
using AbroniumData;

/// <summary>
/// Provides different custom match settings for the player.
/// </summary>
public sealed class SettingsScreen : GameScreen
{
    #region Content

    /// <summary>
    /// Draw centers this texture in the viewport and positions every row and the footer from its
    /// top-left corner, so LoadContent must run before the first Draw.
    /// </summary>
    Texture2D bgTexture;
    /// <summary>
    /// Holds both arrow images side by side: Draw takes the left arrow from source rectangle
    /// (0,0,16,17) and the right arrow from (16,0,16,17).
    /// </summary>
    Texture2D arrowTexture;
    /// <summary>
    /// Highlight drawn behind the row whose index equals selectedItem, with its origin at half its
    /// height so it is vertically centered on that row.
    /// </summary>
    Texture2D bulletChoiseTexture;
    Texture2D panelPart;
    #endregion

    #region Fields
    /// <summary>
    /// Running total of every gameTime passed to CalculateCircularPosition; it grows on each Draw
    /// and is never reset, so the shader's darkness value keeps cycling.
    /// </summary>
    float _gameTime;

    readonly string text = string.Empty;
    /// <summary>
    /// Loaded in LoadContent; Draw sets its darkness parameter every frame and passes it in both
    /// DrawRequest objects.
    /// </summary>
    Effect effect;

    /// <summary>
    /// Index of the highlighted row, kept between 0 and items.Count - 1 by the up/down handling;
    /// HandleInput compares it with a running row counter to pick which setting left or right
    /// changes.
    /// </summary>
    int selectedItem;
    /// <summary>
    /// One entry per visible row, each a two-element array of label text and current value text;
    /// HandleInput clears and rebuilds it after every left or right press.
    /// </summary>
    List<string[]> items;

    /// <summary>
    /// Each entry is a GameSettingType cast to int plus the value that setting had at construction;
    /// cancel writes them back in this order.
    /// </summary>
    List<int[]> originalValues;
    /// <summary>
    /// Read by index and changed through SetGameSetting; the code pairs index 6 with Matches, 9
    /// with KnockoutMode, 3 with MapSelectionMode and 8 with JoinInProgress.
    /// </summary>
    GameProgress originalSettings;
    #endregion

    #region Events

    /// <summary>
    /// Handlers for when this screen is closed using the apply button.
    /// </summary>
    EventHandler<EventArgs> selectionChanged;

    /// <summary>
    /// Handlers for when this screen is closed using the cancel button.
    /// </summary>
    EventHandler<EventArgs> selectionRemoved;
    #endregion

    #region Initialization


    /// <summary>
    /// Constructs a new SettingsScreen
    /// </summary>
    public SettingsScreen(string title)
    {
        SetFocused(true);
        originalSettings = GameHost.Config;
        originalValues = new List<int[]>();
        items = new List<string[]>();
        items.Clear();

        #region Customization items
        string mapName;
        //maximum rounds
        if (originalSettings[0].SettingValue == 2)
        {
            // At most one of the first two row kinds appears: a Matches row when index 0 holds 2,
            // else a KnockoutMode row when index 2 holds 0, else neither, so the list holds two or
            // three rows.
            items.Add(new string[2] { LocalizedStrings.LocalizedText202, originalSettings[6].SettingValue.ToString() });

            // Each row added here is followed by its originalValues entry, which keeps both lists
            // in the same order that HandleInput uses when it rebuilds the rows.
            originalValues.Add(new int[2] { (int)GameSettingType.Matches, originalSettings[6].SettingValue });
        }
        else if (originalSettings[2].SettingValue == 0)
        {
            // KnockoutMode value 1 shows LocalizedText209 and any other value shows
            // LocalizedText208; HandleInput repeats this mapping when it rebuilds the row.
            if (originalSettings[9].SettingValue == 1)
            {
                items.Add(new string[2] { LocalizedStrings.LocalizedText206, LocalizedStrings.LocalizedText209 });
            }
            else
            {
                items.Add(new string[2] { LocalizedStrings.LocalizedText206, LocalizedStrings.LocalizedText208 });
            }

            originalValues.Add(new int[2] { (int)GameSettingType.KnockoutMode, originalSettings[9].SettingValue });
        }
        //map selection mode
        mapName = MapTextureCache.MapName(((MapTypes)originalSettings[3].SettingValue));
        // The map row shows the MapTextureCache name for index 3's value cast to MapTypes.
        items.Add(new string[2] { LocalizedStrings.LocalizedText211, mapName });

        originalValues.Add(new int[2] { (int)GameSettingType.MapSelectionMode, originalSettings[3].SettingValue });

        //match in progress
        if (originalSettings[8].SettingValue == 1)
        {
            // JoinInProgress value 1 shows LocalizedText035, and any other value shows
            // LocalizedText028.
            items.Add(new string[2] { LocalizedStrings.LocalizedText205, LocalizedStrings.LocalizedText035 });
        }
        else
        {
            items.Add(new string[2] { LocalizedStrings.LocalizedText205, LocalizedStrings.LocalizedText028 });
        }

        originalValues.Add(new int[2] { (int)GameSettingType.JoinInProgress, originalSettings[8].SettingValue });


        #endregion

        //Transition times
        SetTransitionOffTime(TimeSpan.FromSeconds(0.5));
        // Draw scales its colors by the transition alpha, so the rows fade in and out over these
        // half-second transitions.
        SetTransitionOnTime(TimeSpan.FromSeconds(0.5));
    }


    /// <summary>
    /// Adds a handler that is called when the settings are applied.
    /// </summary>
    /// <param name="handler">Handler to add.</param>
    public void AddAccepted(EventHandler<EventArgs> handler)
    {
        // Adds without a lock: the loop combines the handler with a snapshot of the field, and
        // CompareExchange stores the result only if the field still equals that snapshot,
        // returning what it found; if another thread changed the field meanwhile, the returned
        // value differs and the loop retries.
        EventHandler<EventArgs> newHandler = selectionChanged;

        EventHandler<EventArgs> oldHandler;
        do
        {
            oldHandler = selectionChanged;
            newHandler = (EventHandler<EventArgs>)Delegate.Combine(oldHandler, handler);
            newHandler = System.Threading.Interlocked.CompareExchange(ref selectionChanged, newHandler, oldHandler);
        } while (newHandler != oldHandler);
    }

    /// <summary>
    /// Removes a handler that is called when the settings are applied.
    /// </summary>
    /// <param name="handler">Handler to remove.</param>
    public void RemoveAccepted(EventHandler<EventArgs> handler)
    {
        // Uses the same compare-and-swap loop with Delegate.Remove; removing a handler that was
        // never added leaves the list as it was, and removing the last one leaves null, which
        // HandleInput checks before invoking.
        EventHandler<EventArgs> newHandler = selectionChanged;

        EventHandler<EventArgs> oldHandler;
        do
        {
            oldHandler = selectionChanged;
            newHandler = (EventHandler<EventArgs>)Delegate.Remove(oldHandler, handler);
            newHandler = System.Threading.Interlocked.CompareExchange(ref selectionChanged, newHandler, oldHandler);
        } while (newHandler != oldHandler);
    }

    /// <summary>
    /// Adds a handler that is called when the settings are cancelled.
    /// </summary>
    /// <param name="handler">Handler to add.</param>
    public void AddCancelled(EventHandler<EventArgs> handler)
    {
        // Same retry loop as AddAccepted, applied to the cancel handlers.
        EventHandler<EventArgs> newHandler = selectionRemoved;

        EventHandler<EventArgs> oldHandler;
        do
        {
            oldHandler = selectionRemoved;
            newHandler = (EventHandler<EventArgs>)Delegate.Combine(oldHandler, handler);
            newHandler = System.Threading.Interlocked.CompareExchange(ref selectionRemoved, newHandler, oldHandler);
        } while (newHandler != oldHandler);
    }

    /// <summary>
    /// Removes a handler that is called when the settings are cancelled.
    /// </summary>
    /// <param name="handler">Handler to remove.</param>
    public void RemoveCancelled(EventHandler<EventArgs> handler)
    {
        EventHandler<EventArgs> newHandler = selectionRemoved;

        EventHandler<EventArgs> oldHandler;
        do
        {
            oldHandler = selectionRemoved;
            newHandler = (EventHandler<EventArgs>)Delegate.Remove(oldHandler, handler);
            newHandler = System.Threading.Interlocked.CompareExchange(ref selectionRemoved, newHandler, oldHandler);
        } while (newHandler != oldHandler);
    }

    #endregion

    #region Loading and Unloading
    /// <summary>
    /// Loads textures and effects for the screen
    /// </summary>
    public override void LoadContent()
    {
        // Every asset comes from the screen manager's content loader, and Draw dereferences each
        // of these fields.
        bgTexture = GetScreenManager().GetContent().Load<Texture2D>(@"textures\GUI_BACKGROUND");
        arrowTexture = GetScreenManager().GetContent().Load<Texture2D>(@"textures/wpn_select_arrow");
        bulletChoiseTexture = GetScreenManager().GetContent().Load<Texture2D>(@"textures\selection_box");
        panelPart = GetScreenManager().GetContent().Load<Texture2D>(@"textures/panel part");
        effect = GetScreenManager().GetContent().Load<Effect>(@"shaders\weapon_select_effect");

        base.LoadContent();
    }

    /// <summary>
    /// Unloads textures and effects
    /// </summary>
    public override void UnloadContent()
    {
        bgTexture = null;
        arrowTexture = null;
        bulletChoiseTexture = null;
        panelPart = null;
        effect = null;

        base.UnloadContent();
    }
    #endregion

    #region Update and Handle Input
    /// <summary>
    /// Changes, applies or reverts the settings depending on the input.
    /// </summary>
    /// <param name="input">Current input state.</param>
    public override void HandleInput(InputState input)
    {
        // Every key and button check below reads input only for the player index stored in setting
        // 4.
        PlayerIndex playerIndex = (PlayerIndex)originalSettings[4].SettingValue;
        int item = 0;
        bool left = false;
        bool right = false;
        // Right wins when both directions are newly pressed in the same frame, because left is
        // checked only in the else branch.
        if (input.IsNewKeyPress(Keys.Right, playerIndex)
            || input.IsNewButtonPress(Buttons.DPadRight, playerIndex) || input.IsNewButtonPress(Buttons.LeftThumbstickRight, playerIndex))
        {
            right = true;
        }
        else if (input.IsNewKeyPress(Keys.Left, playerIndex)
            || input.IsNewButtonPress(Buttons.DPadLeft, playerIndex) || input.IsNewButtonPress(Buttons.LeftThumbstickLeft, playerIndex))
        {
            left = true;
        }

        if (left || right)
        {
            // The whole row list is rebuilt after at most one setting changes; item counts rows in
            // the constructor's order, and only the row whose count equals selectedItem is
            // changed.
            items.Clear();

            #region Update available settings
            string name;
            if (originalSettings[0].SettingValue == 2)
            {
                if (selectedItem == item)
                {
                    if (right)
                    {
                        // Matches steps by one and wraps within 1..10: right from 10 gives 11,
                        // which is reset to 1; left from 1 gives 0, which is reset to 10.
                        originalSettings.SetGameSetting(GameSettingType.Matches, originalSettings[6].SettingValue + 1);
                    }
                    else
                    {
                        originalSettings.SetGameSetting(GameSettingType.Matches, originalSettings[6].SettingValue - 1);
                    }

                    if (originalSettings[6].SettingValue > 10)
                    {
                        originalSettings.SetGameSetting(GameSettingType.Matches, 1);
                    }
                    else if (originalSettings[6].SettingValue < 1)
                    {
                        originalSettings.SetGameSetting(GameSettingType.Matches, 10);
                    }
                }
                items.Add(new string[2] { LocalizedStrings.LocalizedText202, originalSettings[6].SettingValue.ToString() });
                item++;
            }
            else if (originalSettings[2].SettingValue == 0)
            {
                if (selectedItem == item)
                {
                    // Knockout mode flips between 0 and 1 whichever direction was pressed.
                    if (originalSettings[9].SettingValue == 1)
                    {
                        originalSettings.SetGameSetting(GameSettingType.KnockoutMode, 0);
                    }
                    else
                    {
                        originalSettings.SetGameSetting(GameSettingType.KnockoutMode, 1);
                    }
                }
                if (originalSettings[9].SettingValue == 1)
                {
                    items.Add(new string[2] { LocalizedStrings.LocalizedText206, LocalizedStrings.LocalizedText209 });
                }
                else
                {
                    items.Add(new string[2] { LocalizedStrings.LocalizedText206, LocalizedStrings.LocalizedText208 });
                }
                item++;
            }

            if (selectedItem == item)
            {
                if (right)
                {
                    // Map selection steps by one, and while index 2 is 0 or less the loop keeps
                    // stepping the same way past 1, 5 and 6; for example, right from 4 gives 5,
                    // then 6, then stops at 7.
                    originalSettings.SetGameSetting(GameSettingType.MapSelectionMode, originalSettings[3].SettingValue + 1);
                }
                else
                {
                    originalSettings.SetGameSetting(GameSettingType.MapSelectionMode, originalSettings[3].SettingValue - 1);
                }
                while (originalSettings[2].SettingValue <= 0
                    && (originalSettings[3].SettingValue == 1
                    || originalSettings[3].SettingValue == 5
                    || originalSettings[3].SettingValue == 6))
                {
                    if (right)
                    {
                        originalSettings.SetGameSetting(GameSettingType.MapSelectionMode, originalSettings[3].SettingValue + 1);
                    }
                    else
                    {
                        originalSettings.SetGameSetting(GameSettingType.MapSelectionMode, originalSettings[3].SettingValue - 1);
                    }
                }
                // The wrap runs after the skip loop and keeps the value within 0..10: right from
                // 10 gives 11, reset to 0; left from 0 gives -1, reset to 10; neither 0 nor 10 is
                // a skipped value.
                if (originalSettings[3].SettingValue > 10)
                {
                    originalSettings.SetGameSetting(GameSettingType.MapSelectionMode, 0);
                }
                if (originalSettings[3].SettingValue < 0)
                {
                    originalSettings.SetGameSetting(GameSettingType.MapSelectionMode, 10);
                }
            }
            // item moves past the map row whether or not that row was selected, so the join row is
            // compared at the next index.
            item++;

            if (selectedItem == item)
            {
                // Join in progress flips between 0 and 1 whichever direction was pressed.
                if (originalSettings[8].SettingValue == 1)
                {
                    originalSettings.SetGameSetting(GameSettingType.JoinInProgress, 0);
                }
                else
                {
                    originalSettings.SetGameSetting(GameSettingType.JoinInProgress, 1);
                }
            }

            // The map and join rows are re-added only after both settings may have changed; the
            // first row was already added inside its branch, which keeps the constructor's order.
            name = string.Empty;
            name = MapTextureCache.MapName(((MapTypes)originalSettings[3].SettingValue));
            items.Add(new string[2] { LocalizedStrings.LocalizedText211, name });
            if (originalSettings[8].SettingValue == 1)
            {
                items.Add(new string[2] { LocalizedStrings.LocalizedText205, LocalizedStrings.LocalizedText035 });
            }
            else
            {
                items.Add(new string[2] { LocalizedStrings.LocalizedText205, LocalizedStrings.LocalizedText028 });
            }
            #endregion
            // A left or right press ends this call, so accept, cancel and up/down are not checked
            // until the next call.
            return;
        }

        if (input.IsNewKeyPress(Keys.Enter, playerIndex)
            || input.IsNewKeyPress(Keys.A, playerIndex)
            || input.IsNewButtonPress(Buttons.Start, playerIndex)
            || input.IsNewButtonPress(Buttons.A, playerIndex))
        {
            // Apply handlers are raised only when one is attached and IsExiting() is false;
            // ExitScreen is called either way, and the values already written through
            // SetGameSetting are kept.
            if (selectionChanged != null
                && !IsExiting())
                selectionChanged(this, EventArgs.Empty);

            ExitScreen();
            return;
        }
        if (input.IsNewButtonPress(Buttons.B, playerIndex)
            || input.IsNewButtonPress(Buttons.Back, playerIndex)
            || input.IsNewKeyPress(Keys.B, playerIndex)
            || input.IsNewKeyPress(Keys.Escape, playerIndex))
        {
            // Each captured starting value is written back through SetGameSetting before the
            // cancel handlers run; the rows have the same kinds as at construction, so this covers
            // every setting left or right could have changed.
            foreach (int[] values in this.originalValues)
            {
                originalSettings.SetGameSetting((GameSettingType)values[0], values[1]);
            }
            if (selectionRemoved != null
                && !IsExiting())
                selectionRemoved(this, EventArgs.Empty);

            ExitScreen();
            return;
        }
        if (input.IsNewKeyPress(Keys.Down, playerIndex)
            || input.IsNewButtonPress(Buttons.DPadDown, playerIndex) || input.IsNewButtonPress(Buttons.LeftThumbstickDown, playerIndex))
        {
            // Down stops at the last row and up stops at row 0; neither wraps.
            if (selectedItem < items.Count - 1)
            {
                selectedItem++;
            }
        }
        else if (input.IsNewKeyPress(Keys.Up, playerIndex)
            || input.IsNewButtonPress(Buttons.DPadUp, playerIndex) || input.IsNewButtonPress(Buttons.LeftThumbstickUp, playerIndex))
        {
            if (selectedItem > 0)
            {
                selectedItem--;
            }
        }
    }
    #endregion

    #region Draw
    /// <summary>
    /// Draws the settings screen. 
    /// </summary>
    public override void Draw(float gameTime)
    {
        GetScreenManager().FadeScreen(GetTransitionAlpha() * 0.9f, 1);

        float selectionFade = 0.6f;

        Viewport viewport = GetScreenManager().GetGraphicsDevice().Viewport;
        Vector2 viewPortSize = new Vector2(viewport.Width, viewport.Height);

        // cursorPosition starts at the centered background's top-left plus (50, 71); for example,
        // a 1280x720 viewport and an 800x500 background leave (480, 220), which halves to (240,
        // 110) and puts the first row at (290, 181).
        Vector2 remainingSpace = viewPortSize - new Vector2(bgTexture.Width, bgTexture.Height);

        Vector2 backSize = GetScreenManager().GetFont().MeasureString(this.text);
        Vector2 cursorPosition = remainingSpace / 2.0f;

        // White scaled by the transition alpha; every row uses it, so the rows fade with the
        // screen.
        Color color = new Color(255, 255, 255) * GetTransitionAlpha();

        cursorPosition += new Vector2(50, 71);

        // Each call advances _gameTime; before scaling, x ranges over -1.7..0.3 and y over
        // -1.5..0.5, so darkness gets x in -0.425..0.075 and y in -0.375..0.125.
        effect.Parameters["darkness"].SetValue(CalculateCircularPosition(gameTime, 0.8f) * 0.25f);

        // This MenuEffect request and the textureless DefaultSpriteBatchRequest after the rows use
        // the same layer and blending, and everything drawn between them comes in between.
        DrawingManager.DrawOnHudLayer(
            new DrawRequest
            (
                panelPart,
                Vector2.Zero,
                false,
                null,
                0f,
                Vector2.Zero,
                Vector2.Zero,
                false,
                Color.White,
                false,
                false,
                null,
                effect,
                EffectRequestType.MenuEffect,
                true
            ),
            1,
            DrawingBlendingType.ALPHA_BLEND
        );

        DrawingManager.DrawOnHudLayer(
            bgTexture,
            new Vector2((viewport.Width - bgTexture.Width) / 2, (viewport.Height - bgTexture.Height) / 2),
            color,
            1
        );
        // Each row takes 112 pixels, 56 down to its separator line and 56 more to the next row, so
        // row i sits 112 times i below the first.
        for (int i = 0; i < this.items.Count; i++)
        {

            if (selectedItem == i)
            {
                DrawingManager.DrawOnHudLayer(
                    bulletChoiseTexture,
                    cursorPosition,
                    null,
                    color,
                    0f,
                    new Vector2(0f, bulletChoiseTexture.Height * 0.5f),
                    1f,
                    SpriteEffects.None,
                    0f,
                    1
                );
            }
            // The label's origin is half its measured height, which puts its vertical middle on
            // the row's Y; it is drawn at scale 0.6.
            DrawingManager.DrawOnHudLayer(
                GetScreenManager().GetFont(),
                this.items[i][0],
                cursorPosition,
                color,
                0f,
                new Vector2(0f, GetScreenManager().GetFont().MeasureString(this.items[i][0]).Y * 0.5f),
                selectionFade,
                SpriteEffects.None,
                0.0f,
                1
            );

            // The value's origin is half its measured size, so it is centered 400 pixels right of
            // the label, midway between the arrows at 300 and 500.
            DrawingManager.DrawOnHudLayer(
                GetScreenManager().GetFont(),
                this.items[i][1],
                cursorPosition + new Vector2((float)(400), 0),
                color,
                0f,
                GetScreenManager().GetFont().MeasureString(this.items[i][1]) * 0.5f,
                selectionFade,
                SpriteEffects.None,
                0.0f,
                1
            );

            // Left arrow at +300 (485 - 185), cut from the texture's first 16x17 cell; both arrows
            // are drawn on every row, selected or not.
            DrawingManager.DrawOnHudLayer(
                arrowTexture,
                cursorPosition + new Vector2((float)(485 - 185), 0),
                new Rectangle?(new Rectangle(0, 0, 16, 17)),
                color,
                0f,
                new Vector2(arrowTexture.Width * 0.5f, arrowTexture.Height * 0.5f),
                1f,
                SpriteEffects.None,
                0f,
                1
            );

            // Right arrow at +500 (685 - 185), cut from the second 16x17 cell and flipped
            // vertically.
            DrawingManager.DrawOnHudLayer(
                arrowTexture,
                cursorPosition + new Vector2((float)(685 - 185), 0),
                new Rectangle?(new Rectangle(16, 0, 16, 17)),
                color,
                0f,
                new Vector2(arrowTexture.Width * 0.5f, arrowTexture.Height * 0.5f),
                1f,
                SpriteEffects.FlipVertically,
                0f,
                1
            );
            cursorPosition.Y += 56;
            // No separator follows the last row; each line starts 15 pixels left of the row, is
            // 540 wide and 1 high, and reaches half opacity as the transition position falls to 0.
            if (i < this.items.Count - 1)
            {
                DrawingManager.DrawFilledRectangle(
                    1,
                    new Rectangle((int)(cursorPosition.X - 15), (int)cursorPosition.Y, 540, 1),
                    new Color(1f, 1f, 1f) * ((1f - GetTransitionPosition()) * 0.5f),
                    true,
                    DrawingBlendingType.ALPHA_BLEND
                );
            }
            cursorPosition.Y += 56;
        }

        DrawingManager.DrawOnHudLayer(
            new DrawRequest
            (
                null,
                Vector2.Zero,
                false,
                null,
                0f,
                Vector2.Zero,
                Vector2.Zero,
                false,
                Color.White,
                false,
                false,
                null,
                effect,
                EffectRequestType.DefaultSpriteBatchRequest,
                false
            ),
            1,
            DrawingBlendingType.ALPHA_BLEND
        );

        // The footer is anchored at the background's top-left plus (264, 371); each label sits 43
        // pixels right of and 3 above its icon, and the +3 after the first label brings the second
        // icon back to the icon line.
        Vector2 position2 = new Vector2((float)((viewport.Width - bgTexture.Width) / 2), (float)((viewport.Height - bgTexture.Height) / 2));
        position2.X += 264;
        position2.Y += 371;
        DrawingManager.DrawOnHudLayer(GetScreenManager().iconTexture, position2, null, new Color(255, 255, 255) * GetTransitionAlpha(), 0f, Vector2.Zero, 0.4f, SpriteEffects.None, 0, 1);

        position2.X += 43;
        position2.Y -= 3;
        DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), LocalizedStrings.LocalizedText014(), position2, new Color(0, 0, 0) * GetTransitionAlpha(), 0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0, 1);

        position2.X += 106;
        position2.Y += 3;
        DrawingManager.DrawOnHudLayer(GetScreenManager().overlayTexture, position2, null, new Color(255, 255, 255) * GetTransitionAlpha(), 0f, Vector2.Zero, 0.4f, SpriteEffects.None, 0, 1);

        position2.X += 43;
        position2.Y -= 3;
        DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), LocalizedStrings.LocalizedText029, position2, new Color(0, 0, 0) * GetTransitionAlpha(), 0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0, 1);
    }

    /// <summary>
    /// Calculates a circular position
    /// </summary>
    /// <param name="gameTime">Elapsed time to add.</param>
    /// <param name="speed">Speed of the rotation.</param>
    /// <returns>The offset position on the circle.</returns>
    private Vector2 CalculateCircularPosition(float gameTime, float speed)
    {
        // Each call adds its gameTime to the running total, so more than one call per Draw would
        // advance the cycle faster.
        this._gameTime += gameTime;

        // The angle in radians is total time times speed; at speed 0.8 one full circle takes about
        // 7.85 units of gameTime (2π / 0.8).
        double angle = (_gameTime * speed);
        float x = (float)Math.Cos(angle);
        float y = (float)Math.Sin(angle);

        // The offset moves the circle off the origin; at a total time of 0 the result is (0.3,
        // -0.5).
        x -= 0.7f;
        y -= 0.5f;
        return new Vector2(x, y);
    }
    #endregion

}
