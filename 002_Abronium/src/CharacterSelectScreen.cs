/*
 * Shows a background, a title and a set of localized page textures the player can flip through.
 * The textures load on a separate thread, so the screen can appear before they arrive. That thread
 * loads the background and title and dims the active scene. It then adds six pages when entryName
 * is empty, or one page named after entryName otherwise, and only then runs the base LoadContent.
 * HandleInput cycles pageIndex with wraparound and, on a back press, raises confirmed before
 * exiting. Draw renders the current page and the button prompts, whose layout depends on whether
 * entryName is empty.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FloodedRenderEngine.Drawing;

/// <summary>
/// Shows a set of pages that the player can flip through, loaded in the background.
/// </summary>
public sealed class CharacterSelectScreen : GameScreen
{
    private Texture2D titleTexture;
    private Texture2D backgroundTexture;
    /// <summary>
    /// Index into pages. Right and A wrap from the last page to 0, and left wraps from 0 to the
    /// last page.
    /// </summary>
    private int pageIndex;
    private GameProgress settings;
    /// <summary>
    /// Multicast handler, raised once when the player backs out and before ExitScreen.
    /// </summary>
    private EventHandler<EventArgs> confirmed;
    private List<Texture2D> pages = new List<Texture2D>();
    /// <summary>
    /// Empty selects the six-page mode; any other value names a single page to load.
    /// </summary>
    private string entryName = string.Empty;

    public CharacterSelectScreen(string entryName)
    {
        SetFocused(true);
        this.entryName = entryName;
        settings = GameHost.Config;
        SetTransitionOffTime(TimeSpan.FromSeconds(0.5));
        SetTransitionOnTime(TimeSpan.FromSeconds(0.5));
    }

    public void AddConfirmed(EventHandler<EventArgs> handler)
    {
        confirmed += handler;
    }

    public void RemoveConfirmed(EventHandler<EventArgs> handler)
    {
        confirmed -= handler;
    }

    public override void LoadContent()
    {
        // The thread fills the texture fields and pages while the screen is already running, so
        // Draw has to cope with an empty pages list. The base LoadContent runs at the end of that
        // thread, not here.
        new Thread(new ThreadStart(LoadTexturesAsync)).Start();
    }

    public override void UnloadContent()
    {
        titleTexture = null;
        backgroundTexture = null;

        // The textures came from the content manager, so only the references are dropped here.
        for (int index = 0; index < pages.Count; index++)
        {
            pages[index] = null;
        }

        pages.Clear();

        base.UnloadContent();
    }

    public override void HandleInput(InputState input)
    {
        // Setting 4, cast to a PlayerIndex, is used for every keyboard check and for most button
        // checks.
        PlayerIndex playerIndex = (PlayerIndex)settings[4].SettingValue;

        // Because of the grouping, the right d-pad or thumbstick flips pages in both modes, while
        // the right arrow key works only when entryName is empty. With 6 pages, index 5 goes to 0;
        // with one page, the index stays at 0.
        if (entryName.Length == 0 && input.IsNewKeyPress(Keys.Right, playerIndex) || (input.IsNewButtonPress(Buttons.DPadRight, playerIndex) || input.IsNewButtonPress(Buttons.LeftThumbstickRight, playerIndex)))
        {
            if (pageIndex < pages.Count - 1)
            {
                pageIndex++;
                return;
            }

            pageIndex = 0;
            return;
        }

        // Mirror of the right branch: index 0 goes to the last page, which is index 5 when there
        // are six pages.
        if (entryName.Length == 0 && input.IsNewKeyPress(Keys.Left, playerIndex) || (input.IsNewButtonPress(Buttons.DPadLeft, playerIndex) || input.IsNewButtonPress(Buttons.LeftThumbstickLeft, playerIndex)))
        {
            if (pageIndex > 0)
            {
                pageIndex--;
                return;
            }

            pageIndex = pages.Count - 1;
            return;
        }

        // The A button advances only when entryName is empty, but the A key advances in either
        // mode, wrapping like the right branch.
        if (entryName.Length == 0 && input.IsNewButtonPress(Buttons.A, playerIndex) || input.IsNewKeyPress(Keys.A, playerIndex))
        {
            if (pageIndex < pages.Count - 1)
            {
                pageIndex++;
                return;
            }

            pageIndex = 0;
            return;
        }

        // The B and Back buttons are read without a player index, unlike the Escape key. The
        // IsExiting check stops a second back press during the exit transition from raising
        // confirmed again.
        if (input.IsNewButtonPress(Buttons.B) || input.IsNewButtonPress(Buttons.Back) || input.IsNewKeyPress(Keys.Escape, playerIndex))
        {
            if (confirmed != null && !IsExiting())
            {
                confirmed.Invoke(this, EventArgs.Empty);
            }

            ExitScreen();
        }
    }

    public override bool UpdateTransition(float elapsed, TimeSpan time, int direction)
    {
        return base.UpdateTransition(elapsed, time, direction);
    }

    public override void Draw(float elapsed)
    {
        Viewport viewport = GetScreenManager().GetGraphicsDevice().Viewport;
        Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);
        Vector2 textSize = GetScreenManager().GetFont().MeasureString(LocalizedStrings.LocalizedText034);
        // Only X is kept from this: 17% of the space left beside the measured text. Y is then set
        // to 75% of the viewport height plus 1.1 lines, for example 540 + 1.1 × LineSpacing on a
        // viewport 720 pixels high.
        Vector2 textPosition = (viewportSize - textSize) * 0.17f;
        textPosition.Y = viewportSize.Y * 0.75f + GetScreenManager().GetFont().LineSpacing * 1.1f;

        // Everything fades together with the screen transition.
        Color color = new Color(255, 255, 255) * GetTransitionAlpha();

        DrawingManager.DrawOnHudLayer(backgroundTexture, Vector2.Zero, color, 1);
        DrawingManager.DrawOnHudLayer(titleTexture, new Vector2(100f, 72f), color, 1);

        // The loading thread may not have added a page yet.
        if (pages.Count > 0)
        {
            DrawingManager.DrawOnHudLayer(pages[pageIndex], new Rectangle(685, 50, pages[pageIndex].Width, pages[pageIndex].Height), color, 1);
        }

        Vector2 position = textPosition;

        // Two prompts are drawn. Each icon is at 0.45 scale, with its label 41 pixels right and 3
        // up at 0.6 scale. The second icon starts 20 pixels past the first label's scaled width,
        // with Y restored.
        if (entryName.Length == 0)
        {
            DrawingManager.DrawOnHudLayer(GetScreenManager().iconTexture, position, null, color, 0f, Vector2.Zero, 0.45f, SpriteEffects.None, 0f, 1);
            position.X += 41f;
            position.Y -= 3f;
            DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), LocalizedStrings.LocalizedText014(), position, color, 0f, Vector2.Zero, 0.6f, SpriteEffects.None, 0f, 1);

            position.X += GetScreenManager().GetFont().MeasureString(LocalizedStrings.LocalizedText014()).X * 0.6f + 20f;
            position.Y += 3f;
            DrawingManager.DrawOnHudLayer(GetScreenManager().overlayTexture, position, null, color, 0f, Vector2.Zero, 0.45f, SpriteEffects.None, 0f, 1);
            position.X += 41f;
            position.Y -= 3f;
            DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), LocalizedStrings.LocalizedText019, position, color, 0f, Vector2.Zero, 0.6f, SpriteEffects.None, 0f, 1);
            return;
        }

        // A single prompt, its label offset by 48 pixels instead of 41.
        DrawingManager.DrawOnHudLayer(GetScreenManager().iconTexture, position, null, color, 0f, Vector2.Zero, 0.45f, SpriteEffects.None, 0f, 1);
        position.X += 48f;
        position.Y -= 3f;
        DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), LocalizedStrings.LocalizedText014(), position, color, 0f, Vector2.Zero, 0.6f, SpriteEffects.None, 0f, 1);
    }

    /// <summary>
    /// Lets the loading thread call the base LoadContent after its textures are in place.
    /// </summary>
    private void CompleteLoad()
    {
        base.LoadContent();
    }

    private void LoadTexturesAsync()
    {
        backgroundTexture = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279173269));

        string titlePath = GetScreenManager().GetLocalizedAssetPath(StringDecoder.GetString(279173298));
        titleTexture = GetScreenManager().GetContent().Load<Texture2D>(titlePath);

        // Dims the scene behind this screen unless that scene is inactive.
        if (GetScreenManager().GetActiveScreen() != null && GetScreenManager().GetActiveScreen().GetState() != MainMenuScene.SceneState.Inactive)
        {
            GetScreenManager().GetActiveScreen().SetState(MainMenuScene.SceneState.Dimmed);
        }

        if (entryName.Length == 0)
        {
            string pagePath = GetScreenManager().GetLocalizedAssetPath(StringDecoder.GetString(279173203));
            pages.Add(GetScreenManager().GetContent().Load<Texture2D>(pagePath));
            pagePath = GetScreenManager().GetLocalizedAssetPath(StringDecoder.GetString(279173238));
            pages.Add(GetScreenManager().GetContent().Load<Texture2D>(pagePath));
            pagePath = GetScreenManager().GetLocalizedAssetPath(StringDecoder.GetString(279173146));
            pages.Add(GetScreenManager().GetContent().Load<Texture2D>(pagePath));
            pagePath = GetScreenManager().GetLocalizedAssetPath(StringDecoder.GetString(279173182));
            pages.Add(GetScreenManager().GetContent().Load<Texture2D>(pagePath));
            pagePath = GetScreenManager().GetLocalizedAssetPath(StringDecoder.GetString(279173087));
            pages.Add(GetScreenManager().GetContent().Load<Texture2D>(pagePath));
            pagePath = GetScreenManager().GetLocalizedAssetPath(StringDecoder.GetString(279173118));
            pages.Add(GetScreenManager().GetContent().Load<Texture2D>(pagePath));
        }
        else if (GameHost.Config[0].SettingValue != 4)
        {
            // The asset name is a fixed prefix followed by entryName, passed through localization.
            string entryPath = GetScreenManager().GetLocalizedAssetPath(StringDecoder.GetString(279172992) + entryName);
            pages.Add(GetScreenManager().GetContent().Load<Texture2D>(entryPath));
        }

        // Runs last, after every texture field and page has been filled.
        CompleteLoad();
    }
}
