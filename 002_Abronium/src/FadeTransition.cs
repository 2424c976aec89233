/*
 * Full-screen transition screen with a completion callback. Show can remove every existing screen
 * and then adds one instance that holds the callback. LoadContent starts a background thread that
 * loads the overlay texture and then runs the base LoadContent. Draw sets a ready flag once the
 * screen is active and either non-blocking or alone with no active screen. Update then waits for
 * transition position 0, invokes the callback, forces a garbage collection, resets the game's
 * elapsed time, sets every other screen's transition position to 1 and exits.
 */
using System;
using System.Threading;
using Microsoft.Xna;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.Drawing;


public sealed class FadeTransition : GameScreen
{
    private bool isVisual_ = false;
    private bool isBlocking_ = false;
    /// <summary>
    /// Draw sets this flag and Update reads it. Nothing in the class clears it, so the callback can
    /// fire on the first Update after it is set in which the transition position is 0.
    /// </summary>
    private bool conditionalVisualCue_ = false;


    private EventHandler<EventArgs> callbackMethod_;
    private Texture2D blackWithportUIEntities_ = default;
    private int calls_ = 0;


    private FadeTransition()
    {
        SetTransitionOffTime(TimeSpan.FromSeconds(0.5));
        SetTransitionOnTime(TimeSpan.FromSeconds(0.7));

        SetFocused(true);
    }



    public static void Show(GameRoot manager, EventHandler<EventArgs> callbackMethod, bool isVisual, bool isBlocking)
    {
        // A blocking transition removes all existing screens first, which lets Draw later see a
        // screen count of 1.
        if (isBlocking)
            manager.ExitAllScreens();

        FadeTransition effectScreen = new FadeTransition();
        effectScreen.isBlocking_ = isBlocking;
        effectScreen.isVisual_ = isVisual;
        effectScreen.callbackMethod_ = callbackMethod;
        manager.AddScreen(effectScreen);
    }

    public override void LoadContent()
    {
        // The texture load runs on a new thread so LoadContent returns at once. That thread also
        // calls the base LoadContent, after the texture field is assigned.
        new Thread(ThreadMethodScreenshot).Start();
    }
    public override void UnloadContent()
    {
        blackWithportUIEntities_ = null;
        base.UnloadContent();
    }

    public override void Update(float elapsedTime, bool isEventsPassThrough, bool isPassEvents)
    {
        // The base Update runs first, so the position checked below is the one it has just
        // advanced.
        base.Update(elapsedTime, isEventsPassThrough, isPassEvents);

        if (conditionalVisualCue_ && GetTransitionPosition() == 0)
        {
            callbackMethod_(this, EventArgs.Empty);
            GC.Collect();
            GetScreenManager().GetGame().ResetElapsedTime();
            GameScreen[] scr = GetScreenManager().GetScreens();
            // Every screen except this one gets position 1, including any screen that the callback
            // has just added.
            foreach (GameScreen sc in scr)
                if (sc != this)
                    sc.SetTransitionPosition(1f);
            ExitScreen();
        }
    }

    public override void Draw(float elapsedTime)
    {
        if (GetScreenState() == ScreenState.Active)
        {
            // A blocking fade becomes ready only when it is the single screen and the manager
            // reports no active screen. A non-blocking fade becomes ready as soon as its state is
            // Active.
            if ((GetScreenManager().GetScreenCount() == 1 && GetScreenManager().GetActiveScreen() == null) || !isBlocking_)
                conditionalVisualCue_ = true;
        }
        
        if (isVisual_)
        {
            Viewport viewport = GetScreenManager().GetGraphicsDevice().Viewport;
            float scale = 0.6f;
            Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);
            Vector2 textSize = GetScreenManager().GetFont().MeasureString(LocalizedStrings.LocalizedText034) * scale;

            // Only X survives from this line. For a 1280-wide viewport and text 400 px wide after
            // scaling, X = (1280 - 400) * 0.17 = 149.6. Y is then set to three quarters of the
            // viewport height plus 1.1 line spacings.
            Vector2 textPosition = (viewportSize - textSize) * 0.17f;
            textPosition.Y = viewportSize.Y * 0.75f + GetScreenManager().GetFont().LineSpacing * 1.1f;


            Color color = new Color(255, 255, 255);

            // The height comes from GameProgress.viewportSize, not the local viewport. At position
            // 1 the offset is one full height upward, and at position 0 it is zero.
            Vector2 speedRectMultiplier = new Vector2(0, -GameProgress.viewportSize.Y * GetTransitionPosition());

            Vector2 offset = Vector2.Zero;

            float textAlphaScale = 1f;
            // While fading on, the overlay slides by the offset at full alpha. In every other
            // state it stays in place and fades by the transition alpha. The text slides in every
            // state.
            if (GetScreenState() == ScreenState.TransitionOn)
            {
                offset = speedRectMultiplier;
            }
            else
                textAlphaScale = GetTransitionAlpha();

            DrawingManager.DrawOnHudLayer(blackWithportUIEntities_, offset, color * textAlphaScale, 1);
            DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), LocalizedStrings.LocalizedText114, textPosition + speedRectMultiplier, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f, 1);
            calls_++;
        }
    }


    private void ManuallyReloadContentToDrawTexture()
    {
        base.LoadContent();
    }


    private void ThreadMethodScreenshot()
    {
        // This runs on the worker thread and replaces the field that Draw passes to the HUD layer.
        blackWithportUIEntities_ = GetScreenManager().GetContent().Load<Texture2D>(ExternalStringStorage.GetStringValue(ExternalStorageKeys.TRANSITION_VIEW_ASSET));
        ManuallyReloadContentToDrawTexture();
    }
}
