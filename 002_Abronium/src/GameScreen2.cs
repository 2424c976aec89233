using System;
using System.Collections.Generic;
using Microsoft.Xna;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FloodedRenderEngine.Drawing;
using Abronium;

/// <summary>
/// Plain data for one slot. The constructor sets Position to zero, IsSelected to false and the
/// other three flags to true.
/// </summary>
public struct ButtonSlot
{
    public int Index;
    public Vector2 Position;
    public Vector2 Target;
    public bool IsVisible;
    public bool IsSelected;
    public bool IsEnabled;
    public bool IsActive;
    public ButtonSlot(int index, Vector2 target)
    {
        this.Index = index;
        this.Position = Vector2.Zero;
        this.Target = target;
        IsVisible = true;
        IsSelected = false;
        IsEnabled = true;
        IsActive = true;
    }
}

/// <summary>
/// Base for menu screens that lay out entries on a two-column grid at four fixed positions. Draw
/// indexes that table by entry number, so the list must hold at most four entries. Derived screens
/// fill the list through GetMenuEntries and implement ActivateItem and CancelItem, which
/// HandleInput calls on confirm or cancel. When a player index is configured, input is read with
/// repeat from that gamepad and the keyboard, and the selection moves by 1 vertically and by 2
/// horizontally. Draw slides and flattens entries by the squared transition position and tints the
/// selected entry's text. LoadTextures must have run first.
/// </summary>
public abstract class GameScreen2 : GameScreen
{
    /// <summary>
    /// Entry n is drawn at entryPosition[n]. Indices 0 and 1 form the left column (X 353) and
    /// indices 2 and 3 the right column (X 638).
    /// </summary>
    private List<TextureSet> entries = new List<TextureSet>();
    protected int selectedIndex;

    protected abstract void ActivateItem(int index);
    protected abstract void CancelItem();

    protected GameScreen2()
    {
        SetTransitionOffTime(TimeSpan.FromSeconds(1));
        SetTransitionOnTime(TimeSpan.FromSeconds(1));

        // Config key 4's SettingValue selects the gamepad. Without it playerIndex is -1, and
        // HandleInput uses only the player-less confirm and cancel checks, so there is no
        // navigation.
        if (GameHost.Config != null && GameHost.Config.ContainsKey(4))
            playerIndex = GameHost.Config[4].SettingValue;
        else playerIndex = -1;
    }

    // default position of entryes
    static Vector2[] entryPosition = new Vector2[]
    {
        new Vector2(353, 170),
        new Vector2(353, 336),
        new Vector2(638, 170),
        new Vector2(638, 336)
    };
    
    protected IList<TextureSet> GetMenuEntries() { return entries; }
    protected void SetSelectedIndex(int index) { selectedIndex = index; }
    protected int GetSelectedIndex() { return selectedIndex; }

    public override void LoadContent()
    {
        base.LoadContent();
    }

    public override void UnloadContent()
    {
        base.UnloadContent();
    }

    /// <summary>
    /// These textures are static and shared by every menu screen. LoadTextures assigns them and
    /// UnloadTextures nulls them. Draw reads highlightTexture's size even when it draws
    /// selectedBackgroundFull.
    /// </summary>
    protected static Texture2D highlightTexture;
    private static Texture2D selectedBackgroundFull;

    public static void LoadTextures(ContentManager content)
    {
        highlightTexture = content.Load<Texture2D>("UI/basic_selection2");
        selectedBackgroundFull = content.Load<Texture2D>("UI/efehtivos_energeia");
    }
    public static void UnloadTextures()
    {
        highlightTexture = null;
        selectedBackgroundFull = null;
    }


    protected int playerIndex = -1;
    public override void HandleInput(InputState input)
    {
        if (playerIndex > -1)
        {
            InputState2 currentInputStatistics = new InputState2(null, GamePad.GetState((PlayerIndex)playerIndex), Keyboard.GetState());

            // Repeat state is reset against this frame's gamepad and keyboard snapshot before any
            // of the repeat checks below.
            input.ResetRepeat((PlayerIndex)playerIndex, currentInputStatistics);


            // Up and down step by one and undo the step if it leaves the list. For example, up at
            // index 0 goes to -1 and back to 0, yet the cue still plays.
            if (input.CheckUpRepeat((PlayerIndex)playerIndex, currentInputStatistics))
            {
                selectedIndex--;
                if (selectedIndex < 0)
                    selectedIndex++;
                SoundManager.PlayCue2(EventCategory.UI_menu, StringDecoder.GetString(279173526));
            }
            if (input.CheckDownRepeat((PlayerIndex)playerIndex, currentInputStatistics))
            {
                selectedIndex++;
                if (selectedIndex >= entries.Count)
                    selectedIndex--;
                SoundManager.PlayCue2(EventCategory.UI_menu, StringDecoder.GetString(279173526));
            }

            // Left and right jump between columns by adding or subtracting 2. With three entries,
            // right from index 1 gives 3, which is past the end, so the selection returns to 1.
            if (input.CheckRightRepeat((PlayerIndex)playerIndex, currentInputStatistics))
            {
                selectedIndex += 2;
                if (selectedIndex >= entries.Count)
                    selectedIndex -= 2;
                SoundManager.PlayCue2(EventCategory.UI_menu, StringDecoder.GetString(279173526));
            }
            if (input.CheckLeftRepeat((PlayerIndex)playerIndex, currentInputStatistics))
            {
                selectedIndex -= 2;
                if (selectedIndex < 0)
                    selectedIndex += 2;
                SoundManager.PlayCue2(EventCategory.UI_menu, StringDecoder.GetString(279173526));
            }

            // Confirm and cancel are accepted only near either end of the transition, above 0.9 or
            // below 0.1, so a half-faded menu cannot be activated. Movement above this check is
            // not limited in the same way.
            if (GetTransitionPosition() > 0.9f || GetTransitionPosition() < 0.1f)
            {
                if (input.IsConfirm((PlayerIndex)playerIndex))
                {
                    SoundManager.PlayCue2(EventCategory.UI_menu, StringDecoder.GetString(279173562));
                    ActivateItem(selectedIndex);
                }
                else if (input.IsCancel((PlayerIndex)playerIndex))
                {
                    SoundManager.PlayCue2(EventCategory.UI_menu, StringDecoder.GetString(279174254));
                    CancelItem();
                }
            }
        }
        else if ((this.GetTransitionPosition() > 0.9f || this.GetTransitionPosition() < 0.1f))
        {
            if (input.IsConfirm())
            {
                SoundManager.PlayCue2(EventCategory.UI_menu, StringDecoder.GetString(279173562));
                ActivateItem(selectedIndex);
            }
            else if (input.IsCancel())
            {
                SoundManager.PlayCue2(EventCategory.UI_menu, StringDecoder.GetString(279174254));
                CancelItem();
            }
        }
    }
    
    public override void Draw(float elapsedTime)
    {
        Vector2 textOffset = Vector2.Zero;
        Vector2 size = new Vector2(280, 165);

        // Squaring eases the motion. At position 0.5 the factor is 0.25, which gives a vertical
        // text offset of 0.25 * 30 * 0.6 = 4.5 px.
        float transition = (float)Math.Pow(GetTransitionPosition(), 2);
        float scale = 0.6f;

        // Exiting screens slide down in either transition state. Non-exiting screens slide up
        // while transitioning off, and while transitioning on they slide down if active and up
        // otherwise.
        if ((GetScreenState() == ScreenState.TransitionOn || GetScreenState() == ScreenState.TransitionOff) && IsExiting())
        {
            textOffset.Y += transition * 30 * scale;
        }
        else if (GetScreenState() == ScreenState.TransitionOff)
        {
            textOffset.Y -= transition * 30 * scale;
        }
        else if (GetScreenState() == ScreenState.TransitionOn && IsActive())
        {
            textOffset.Y += transition * 30 * scale;
        }
        else if (GetScreenState() == ScreenState.TransitionOn)
        {
            textOffset.Y -= transition * 30 * scale;
        }


        for (int n = 0; n < entries.Count; n++)
        {
            Color color = Color.White;

            if (IsVisible() && (n == selectedIndex))
            {
                double time = elapsedTime;
                // pulsate stays between 0 and 2. At pulsate 1 the selected colour is (208, 227,
                // 237).
                float pulsate = (float)Math.Sin(time * 3) + 1;
                color = new Color((byte)(161 + pulsate * 47), (byte)(198 + pulsate * 29), (byte)(219 + pulsate * 18));
            }

            // The colour is rebuilt from its RGB parts and then scaled by the transition alpha so
            // the text fades with the screen.
            color = new Color(color.R, color.G, color.B) * GetTransitionAlpha();

            Vector2 offeset = Vector2.Zero;
            // This centres the scaled text in a 280x165 cell. A name measuring 100x40 scales to
            // 60x24, so in slot 0 it sits at X = 353 + 110 = 463 and Y = 170 + 70.5 = 240.5, plus
            // textOffset.
            Vector2 pos = GetScreenManager().GetFont().MeasureString(entries[n].Name);
            pos *= scale;
            Vector2 position = new Vector2(
                    entryPosition[n].X + textOffset.X + (size.X - pos.X) / 2,
                    entryPosition[n].Y + textOffset.Y + (size.Y - pos.Y) / 2);

            Texture2D texture;
            if (selectedIndex == n)
            {
                // With three or four entries the highlight is drawn at the selected entry's
                // column. With exactly two, the full background is drawn at the left column using
                // the highlight's size. A single entry gets no background.
                if (entries.Count > 2)
                {
                    // The vertical scale of 1 - transition flattens the highlight to zero height
                    // at position 1.
                    DrawRequest drawRequest = new DrawRequest(highlightTexture,
                        new Vector2(entryPosition[n].X + (size.X - highlightTexture.Width) / 2,
                            position.Y + (pos.Y - highlightTexture.Height) / 2),
                        true, 0f, new Vector2(1f, 1f - transition),
                        new Color(255, 255, 255) * GetTransitionAlpha());
                    DrawingManager.DrawOnHudLayer(drawRequest, 1, DrawingBlendingType.AlphaBlend);
                }
                else if (entries.Count > 1)
                {
                    DrawRequest drawRequest = new DrawRequest(selectedBackgroundFull,
                        new Vector2(entryPosition[0].X + (size.X - highlightTexture.Width) / 2,
                            position.Y + (pos.Y - highlightTexture.Height) / 2),
                        true, 0f, new Vector2(1f, 1f - transition),
                        new Color(255, 255, 255) * GetTransitionAlpha());
                    DrawingManager.DrawOnHudLayer(drawRequest, 1, DrawingBlendingType.AlphaBlend);
                }
                // The selected entry uses BaseTexture and the others use OverlayTexture. A null
                // texture is simply not drawn.
                texture = entries[n].BaseTexture;
            }
            else
                texture = entries[n].OverlayTexture;

            if (texture != null)
            {
                DrawRequest drawRequest = new DrawRequest(texture,
                    new Vector2(entryPosition[n].X + (size.X - texture.Width) / 2,
                        position.Y + (pos.Y - texture.Height) / 2),
                    true, 0f, new Vector2(1f, 1f - transition),
                    new Color(255, 255, 255) * GetTransitionAlpha());
                DrawingManager.DrawOnHudLayer(drawRequest, 1, DrawingBlendingType.AlphaBlend);
            }

            // Draw text, centered on the middle of each line.
            GetScreenManager().GetSpriteBatch().DrawString(GetScreenManager().GetFont(), entries[n].Name, position, color, 0, offeset, new Vector2(scale, scale - transition * scale), SpriteEffects.None, 0);

            // The queued text's vertical scale runs from 0.6 at position 0 down to 0 at position
            // 1.
            DrawRequest drawRequest_text = new DrawRequest(GetScreenManager().GetFont(), entries[n].Name, position, offeset,
                false, true, 0,
                new Vector2(scale, scale - transition * scale), 
                color);
            DrawingManager.DrawOnHudLayer(drawRequest_text, 1, DrawingBlendingType.AlphaBlend);
        }
    }
}
