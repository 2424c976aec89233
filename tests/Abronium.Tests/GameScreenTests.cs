/*
 * Unit tests step a GameScreen subclass through its transitions with fixed time steps and check
 * its state, transition position, visibility and removal. Tests that need removal attach the
 * screen to a GameRoot built by reflection, so no window or graphics device is needed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xunit;

public class GameScreenTests
{
    /// <summary>
    /// Sets only the on and off transition times, in seconds, so each test picks its own timing.
    /// </summary>
    sealed class Screen : GameScreen
    {
        public Screen(double onSeconds, double offSeconds)
        {
            SetTransitionOnTime(TimeSpan.FromSeconds(onSeconds));
            SetTransitionOffTime(TimeSpan.FromSeconds(offSeconds));
        }
    }

    /// <summary>
    /// GetUninitializedObject skips GameRoot's constructor, and SuppressFinalize keeps the
    /// finalizer off that half-built object. Both private fields are set by name, so if either is
    /// renamed, GetField returns null and SetValue throws.
    /// </summary>
    static List<GameScreen> Attach(GameScreen screen)
    {
        GameRoot root = (GameRoot)RuntimeHelpers.GetUninitializedObject(typeof(GameRoot));
        GC.SuppressFinalize(root);
        List<GameScreen> screens = new List<GameScreen> { screen };
        typeof(GameRoot).GetField("screens", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(root, screens);
        typeof(GameRoot).GetField("screensToUpdate", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(root, new List<GameScreen>());
        screen.SetScreenManager(root);
        return screens;
    }

    [Fact]
    public void ScreenTransitionsOnAndBecomesActive()
    {
        // Before LoadContent, an update is expected to leave the position at 1. After it, 0.5 s of
        // a 1 s fade gives 0.5. A further 0.75 s would pass zero, so 0 and Active are expected.
        Screen screen = new Screen(1, 4);
        screen.Update(0.5f, false, false);
        Assert.Equal(1f, screen.GetTransitionPosition());

        screen.LoadContent();
        screen.Update(0.5f, false, false);
        Assert.Equal(ScreenState.TransitionOn, screen.GetScreenState());
        Assert.Equal(0.5f, screen.GetTransitionPosition());
        Assert.True(screen.IsVisible());

        screen.Update(0.75f, false, false);
        Assert.Equal(ScreenState.Active, screen.GetScreenState());
        Assert.Equal(0f, screen.GetTransitionPosition());
    }

    [Fact]
    public void CoveredScreenTransitionsOffAndHides()
    {
        Screen screen = new Screen(0.5, 1);
        screen.LoadContent();
        screen.Update(1f, false, false);
        // With a 1 s off time, two covered 0.5 s steps take the position from 0 to 1, which ends
        // in Hidden.
        screen.Update(0.5f, false, true);
        Assert.Equal(ScreenState.TransitionOff, screen.GetScreenState());
        Assert.False(screen.IsVisible());

        screen.Update(0.5f, false, true);
        Assert.Equal(ScreenState.Hidden, screen.GetScreenState());
        Assert.Equal(1f, screen.GetTransitionPosition());

        screen.Update(0.25f, true, false);
        Assert.Equal(ScreenState.TransitionOn, screen.GetScreenState());
        Assert.False(screen.IsVisible());
    }

    [Fact]
    public void ExitingScreenFadesOffThenIsRemoved()
    {
        Screen screen = new Screen(1, 1);
        List<GameScreen> screens = Attach(screen);
        screen.LoadContent();
        screen.Update(1f, false, false);
        screen.ExitScreen();
        screen.Update(0.5f, false, false);
        Assert.Equal(ScreenState.TransitionOff, screen.GetScreenState());
        Assert.Single(screens);

        screen.Update(0.5f, false, false);
        Assert.Empty(screens);
        Assert.False(screen.IsExiting());
    }

    [Fact]
    public void ZeroTimeScreenFinishesInOneStepAndExitsAtOnce()
    {
        Screen screen = new Screen(0, 0);
        List<GameScreen> screens = Attach(screen);
        screen.LoadContent();
        // Zero times finish on a zero-length step, and ExitScreen removes the screen with no
        // further update.
        screen.Update(0f, false, false);
        Assert.Equal(ScreenState.Active, screen.GetScreenState());

        screen.ExitScreen();
        Assert.Empty(screens);
    }
}
