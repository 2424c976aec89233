using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using AbroniumData;
using Microsoft.Xna.Framework.Audio;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.SceneItems;
using FloodedRenderEngine;
using FarseerPhysics.Factories;

// A screen is a single layer that has update and draw logic, and which
// can be combined with other layers to build up a complex menu system.
// For instance the main menu, the options menu, the "are you sure you
// want to quit" message box, and the main game itself are all implemented
// as screens.
public abstract class GameScreen
{

    #region Properties

    public bool IsFocused()
    {
        return focused;
    }

    protected void SetFocused(bool value)
    {
        focused = value;
    }

    public TimeSpan GetTransitionOffTime()
    {
        return transitionOffTime;
    }

    protected void SetTransitionOffTime(TimeSpan value)
    {
        transitionOffTime = value;
    }

    public TimeSpan GetTransitionOnTime()
    {
        return transitionOnTime;
    }

    protected void SetTransitionOnTime(TimeSpan value)
    {
        transitionOnTime = value;
    }

    // Gets the current position of the screen transition, ranging
    // from zero (fully active, no transition) to one (transitioned
    // fully off to nothing).
    public float GetTransitionPosition()
    {
        return transitionPosition;
    }

    public void SetTransitionPosition(float value)
    {
        transitionPosition = value;
    }

    // Gets the opposite of the transition position.
    public float GetTransitionAlpha()
    {
        return 1f - GetTransitionPosition();
    }

    // Gets the current screen transition state.
    public ScreenState GetScreenState()
    {
        return screenState;
    }

    protected void SetScreenState(ScreenState value)
    {
        screenState = value;
    }

    public bool IsActive()
    {
        return active;
    }

    protected void SetActive(bool value)
    {
        active = value;
    }

    // There are two possible reasons why a screen might be transitioning
    // off. It could be temporarily going away to make room for another
    // screen that is on top of it, or it could be going away for good.
    // This indicates whether the screen is exiting for real:
    // if set, the screen will automatically remove itself as soon as the
    // transition finishes.
    public bool IsExiting()
    {
        return isExiting;
    }

    protected void SetExiting(bool value)
    {
        isExiting = value;
    }

    public bool IsVisible()
    {
        // Visible only when no other screen has focus and this one is transitioning on or fully
        // active. Hidden or transitioning-off screens count as not visible.
        return !otherScreenHasFocus && (screenState == ScreenState.TransitionOn || screenState == ScreenState.Active);
    }

    public GameRoot GetScreenManager()
    {
        return screenManager;
    }

    internal void SetScreenManager(GameRoot value)
    {
        screenManager = value;
    }

    #endregion

    // bool indicates if the Content was loaded for this screen
    public bool IsContentLoaded;
    bool focused;
    // Current screen transition state.
    ScreenState screenState;
    bool active;
    // Is screen exiting
    bool isExiting;
    // Are we covered by another screen
    bool otherScreenHasFocus;
    // parent screen manager
    GameRoot screenManager;
    // Fade of the loading message
    float loadingAlpha;
    // How long the screen takes to transition on when it is activated.
    TimeSpan transitionOnTime = TimeSpan.Zero;
    // How long the screen takes to transition off when it is deactivated.
    TimeSpan transitionOffTime = TimeSpan.Zero;
    // Current position of the screen transition, ranging from zero (fully active, no transition)
    // to one (transitioned fully off to nothing).
    float transitionPosition = 1;

    protected GameScreen()
    {
    }

    #region Initialization

    // Load graphics content for the screen.
    public virtual void LoadContent()
    {
        // Update and HandleInput do nothing until this flag is set.
        IsContentLoaded = true;
        active = true;
    }

    // Unload content for the screen.
    public virtual void UnloadContent()
    {
        IsContentLoaded = false;
    }

    #endregion

    #region Update and Draw

    // Updates the state of the screen and advances its transition.
    public virtual void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        // Stored before the content check so IsVisible reflects the latest focus even while
        // content is still loading.
        this.otherScreenHasFocus = otherScreenHasFocus;

        if (!IsContentLoaded)
            return;


        // Exiting takes precedence over being covered: an exiting screen always fades toward 1 and
        // is then removed.
        if (isExiting)
        {
            // If the screen is going away to die, it should transition off.
            screenState = ScreenState.TransitionOff;

            // Direction 1 moves the position toward 1 (fully off). Removal happens on the frame
            // the transition reaches the end.
            if (!UpdateTransition(elapsedTime, transitionOffTime, 1))
            {
                // When the transition finishes, remove the screen.
                GetScreenManager().RemoveScreenAndUnload(this);
                // Cleared after removal so the same screen does not request removal again on a
                // later update.
                isExiting = false;
            }
        }
        else if (coveredByOtherScreen)
        {
            // If the screen is covered by another, it should transition off.
            if (UpdateTransition(elapsedTime, transitionOffTime, 1))
            {
                // Still busy transitioning.
                screenState = ScreenState.TransitionOff;
            }
            else
            {
                // Transition finished!
                screenState = ScreenState.Hidden;
            }
        }
        else
        {
            // Otherwise the screen should transition on and become active.
            if (UpdateTransition(elapsedTime, transitionOnTime, -1))
            {
                // Still busy transitioning.
                screenState = ScreenState.TransitionOn;
            }
            else
            {
                // Transition finished!
                screenState = ScreenState.Active;
                active = false;
            }


        }
        

    }

    // Implementation of the transition logic.
    public virtual bool UpdateTransition(float elapsedTime, TimeSpan time, int direction)
    {
        // How much should we move by?
        float transitionDelta;

        // A zero duration finishes in a single step, since a delta of 1 always reaches either end.
        if (time == TimeSpan.Zero)
            transitionDelta = 1;
        else
            transitionDelta = (float)(elapsedTime * 1000f / time.TotalMilliseconds);

        // Update the transition position.
        transitionPosition += transitionDelta * direction;

        // Did we reach the end of the transition?
        if ((transitionPosition <= 0) || (transitionPosition >= 1))
        {
            // Any overshoot is clamped into 0..1, and false reports that the transition is done.
            transitionPosition = MathHelper.Clamp(transitionPosition, 0, 1);
            return false;
        }

        // Otherwise we are still busy transitioning.
        return true;
    }

    // Handle inputs
    public virtual void HandleInput(InputState input)
    {
        if (!IsContentLoaded)
            return;
    }

    public void DrawHintOverlay(float elapsedTime)
    {
        if (!IsContentLoaded)
        {
            if (GetScreenManager() != null && GetScreenManager().GetFont() != null)
            {
                // Fades in at 0.2 per second and stops at 0.3, which it reaches after 1.5 s.
                loadingAlpha = Math.Min(loadingAlpha + elapsedTime * 0.2f, 0.3f);

                // Half the measured text size is used as the origin, so the message is centred on
                // the active camera's screen centre.
                DrawingManager.DrawOnHudLayer(new DrawRequest(GetScreenManager().GetFont(), LocalizedStrings.LocalizedText114, DrawingManager.Cameras[DrawingManager.ActiveDrawingCamera].ScreenCenter,
                    GetScreenManager().GetFont().MeasureString(LocalizedStrings.LocalizedText114) * 0.5f, false, true, 0f, Vector2.One,
                    new Color(1f, 1f, 1f) * loadingAlpha), 1, DrawingBlendingType.AlphaBlend);
            }
        }
    }

    // Virtual function to draw screen
    public virtual void Draw(float elapsedTime)
    {
    }

    public virtual void PreRender(float elapsedTime)
    {

    }

    // Tell screen to go away. unless it has a transition off time of zero, in which case it
    // is removed right away.
    public virtual void ExitScreen()
    {
        // With a zero off time there is no fade, so the screen is removed at once instead of being
        // flagged.
        if (transitionOffTime == TimeSpan.Zero)
        {
            // If the screen has a zero transition time, remove it immediately.
            GetScreenManager().RemoveScreenAndUnload(this);
        }
        else
        {
            // Otherwise flag that it should transition off and then exit.
            isExiting = true;
        }
    }

    #endregion


}
