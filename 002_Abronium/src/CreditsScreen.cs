/*
 * Shows a scrolling credits screen. The constructor fills a list of text lines and sets
 * half-second transitions. LoadContent loads the background on a worker thread and then finishes
 * base loading, and each Draw call both renders the screen and moves the scroll offset forward.
 * HandleInput closes the screen and first notifies the subscribers registered through
 * AddExitHandler, but only while the screen is not already exiting. The subscribers live in one
 * delegate field that is changed by compare-and-swap, so concurrent subscribe and unsubscribe
 * calls do not overwrite each other's changes.
 */
#define TRACE

using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

/// <summary>
/// Титры.
/// </summary>
public sealed class CreditsScreen : GameScreen
{
    /// <summary>
    /// Фон.
    /// </summary>
    private Texture2D background;

    /// <summary>
    /// Прогресс игры.
    /// </summary>
    private GameProgress progress;

    /// <summary>
    /// Список строк.
    /// </summary>
    private List<string> lines = new List<string>();
    
    /// <summary>
    /// Обработчик закрытия.
    /// </summary>
    private EventHandler<EventArgs> closedHandler;
    
    /// <summary>
    /// Стартовая позиция.
    /// </summary>
    private float position = 600;

    /// <summary>
    /// Конструктор.
    /// </summary>
    public CreditsScreen()
    {
        // Takes input focus as soon as the screen is constructed, before any content is loaded.
        SetFocused(true);
        progress = GameHost.Config;

        // Each credits entry is a decoded string. Empty strings act as blank spacer lines, because
        // Draw moves 30 units down per entry whatever its text. Some ids occur more than once, so
        // the same text repeats. The 60 entries added here set the scroll length that Draw uses
        // for wrapping.
        lines.Add(StringDecoder.GetString(279169788));
        lines.Add(string.Empty);
        lines.Add(StringDecoder.GetString(279169690));
        lines.Add(string.Empty);
        lines.Add(StringDecoder.GetString(279169727));
        lines.Add(StringDecoder.GetString(279169609));
        lines.Add(StringDecoder.GetString(279169618));
        lines.Add(StringDecoder.GetString(279169633));
        lines.Add(string.Empty);
        lines.Add(StringDecoder.GetString(279169549));
        lines.Add(StringDecoder.GetString(279169539));
        lines.Add(StringDecoder.GetString(279169583));
        lines.Add(StringDecoder.GetString(279169594));
        lines.Add(string.Empty);
        lines.Add(StringDecoder.GetString(279169479));
        lines.Add(StringDecoder.GetString(279169517));
        lines.Add(string.Empty);
        lines.Add(StringDecoder.GetString(279169527));
        lines.Add(StringDecoder.GetString(279169421));
        lines.Add(StringDecoder.GetString(279169434));
        lines.Add(StringDecoder.GetString(279170590));
        lines.Add(string.Empty);
        lines.Add(StringDecoder.GetString(279169445));
        lines.Add(StringDecoder.GetString(279169465));
        lines.Add(StringDecoder.GetString(279169344));
        lines.Add(StringDecoder.GetString(279169383));
        lines.Add(StringDecoder.GetString(279169295));
        lines.Add(StringDecoder.GetString(279169299));
        lines.Add(StringDecoder.GetString(279169334));
        lines.Add(StringDecoder.GetString(279169240));
        lines.Add(StringDecoder.GetString(279169269));
        lines.Add(StringDecoder.GetString(279169196));
        lines.Add(StringDecoder.GetString(279169116));
        lines.Add(string.Empty);
        lines.Add(StringDecoder.GetString(279169148));
        lines.Add(StringDecoder.GetString(279169633));
        lines.Add(StringDecoder.GetString(279169038));
        lines.Add(StringDecoder.GetString(279169050));
        lines.Add(StringDecoder.GetString(279169059));
        lines.Add(StringDecoder.GetString(279169075));
        lines.Add(StringDecoder.GetString(279170782));
        lines.Add(StringDecoder.GetString(279168962));
        lines.Add(StringDecoder.GetString(279169421));
        lines.Add(StringDecoder.GetString(279168999));
        lines.Add(StringDecoder.GetString(279168911));
        lines.Add(StringDecoder.GetString(279168923));
        lines.Add(StringDecoder.GetString(279168930));
        lines.Add(StringDecoder.GetString(279168845));
        lines.Add(StringDecoder.GetString(279169594));
        lines.Add(StringDecoder.GetString(279168852));
        lines.Add(StringDecoder.GetString(279169594));
        lines.Add(StringDecoder.GetString(279168864));
        lines.Add(string.Empty);
        lines.Add(StringDecoder.GetString(279168777));
        lines.Add(StringDecoder.GetString(279168790));
        lines.Add(StringDecoder.GetString(279168711));
        lines.Add(StringDecoder.GetString(279168737));
        lines.Add(string.Empty);
        lines.Add(string.Empty);
        lines.Add(StringDecoder.GetString(279168656));

        // Both transitions last half a second, and GetTransitionAlpha scales the colour of
        // everything Draw renders.
        SetTransitionOffTime(TimeSpan.FromSeconds(0.5));
        SetTransitionOnTime(TimeSpan.FromSeconds(0.5));
    }

    /// <summary>
    /// Добавить обработчик закрытия.
    /// </summary>
    /// <param name="handler">Обработчик закрытия.</param>
    public void AddExitHandler(EventHandler<EventArgs> handler)
    {
        // Adds the handler without a lock. It reads the current delegate and builds a combined
        // copy, then publishes the copy only if the field still holds what was read. Otherwise
        // CompareExchange returns the newer value and the loop retries with it. Delegates are
        // immutable, so Combine never alters a list that another thread is invoking.
        EventHandler<EventArgs> previousEventHandler;
        EventHandler<EventArgs> currentEventHandler = closedHandler;

        do
        {
            previousEventHandler = currentEventHandler;

            EventHandler<EventArgs> newEventHandler = (EventHandler<EventArgs>)Delegate.Combine(previousEventHandler, handler);

            currentEventHandler = Interlocked.CompareExchange(ref closedHandler, newEventHandler, previousEventHandler);
        }
        while (currentEventHandler != previousEventHandler);
    }

    /// <summary>
    /// Отписка от обработчика закрытия.
    /// </summary>
    /// <param name="handler">Обработчик закрытия.</param>
    public void RemoveExitHandler(EventHandler<EventArgs> handler)
    {
        // Uses the same retry loop as AddExitHandler, but with Delegate.Remove. Removing a handler
        // that is not subscribed leaves the list unchanged, and removing the last one leaves the
        // field null.
        EventHandler<EventArgs> previousEventHandler;
        EventHandler<EventArgs> currentEventHandler = closedHandler;

        do
        {
            previousEventHandler = currentEventHandler;

            EventHandler<EventArgs> newEventHandler = (EventHandler<EventArgs>)Delegate.Remove(previousEventHandler, handler);

            currentEventHandler = Interlocked.CompareExchange(ref closedHandler, newEventHandler, previousEventHandler);
        }
        while (currentEventHandler != previousEventHandler);
    }

    /// <summary>
    /// Загрузка графической составляющей.
    /// </summary>
    public override void LoadContent()
    {
        // The background is loaded on a new thread. base.LoadContent runs only after that load
        // returns, through LoadBackground and FinishLoadContent, so it executes on the worker
        // thread and not on the caller's thread.
        new Thread(LoadBackground).Start();
    }

    /// <summary>
    /// Выгрузка контента.
    /// </summary>
    public override void UnloadContent()
    {            
        // Empties the line list, so a later Draw renders no lines and the wrap bound becomes -(0 +
        // 120).
        background = null;
        lines.Clear();

        base.UnloadContent();
    }

    /// <summary>
    /// Управление.
    /// </summary>
    /// <param name="input">Управление.</param>
    public override void HandleInput(InputState input)
    {
        // Any of B, Back or Escape closes the screen.
        if (input.IsNewButtonPress(Buttons.B) || input.IsNewButtonPress(Buttons.Back) || input.IsNewKeyPress(Keys.Escape))
        {
            // Subscribers are notified only while the screen is not already exiting, so repeated
            // presses during the off transition do not raise the event again. ExitScreen is still
            // called on each press.
            if (closedHandler != null && !IsExiting())
            {                    
                closedHandler(this, EventArgs.Empty);
            }

            ExitScreen();
        }
    }

    /// <summary>
    /// Отрисовка экрана.
    /// </summary>
    /// <param name="deltaTime">Время.</param>
    public override void Draw(float deltaTime)
    {
        // Passes 90% of the transition alpha to FadeScreen, so the fade behind the credits grows
        // and shrinks with the transition.
        GetScreenManager().FadeScreen(GetTransitionAlpha() * 0.9f, 1);

        Viewport viewport = GetScreenManager().GetGraphicsDevice().Viewport;
        Vector2 temp = new Vector2(viewport.Width, viewport.Height);

        Vector2 titleSize = GetScreenManager().GetFont().MeasureString(LocalizedStrings.LocalizedText034);
        // Only the X of this value is kept, and it is 17% of the width left free by the localized
        // title text. Y is replaced by a point 75% down the viewport plus 1.1 line spacings. For
        // example, on a 720-high viewport that is 540 + 1.1 × LineSpacing.
        Vector2 titlePos = (temp - titleSize) * 0.17f;
        titlePos.Y = temp.Y * 0.75f + GetScreenManager().GetFont().LineSpacing * 1.1f;
        // White scaled by the transition alpha, shared by every element drawn below so they all
        // fade in and out together.
        Color color = new Color(255, 255, 255) * GetTransitionAlpha();

        DrawingManager.DrawOnHudLayer(background, Vector2.Zero, color, 1);

        // Lines start at X 300 and Y 100 plus the scroll offset, then step down 30 units each.
        // With the initial offset of 600, the first line is drawn at Y 700.
        Vector2 pos = new Vector2(300, 100 + position);

        foreach (string line in lines)
        {
            DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), line, pos, color, 0.0f, Vector2.Zero, 0.6f, SpriteEffects.None, 0.0f, 1);

            pos.Y += 30;
        }

        // The scroll moves up 50 units per second of deltaTime, so its speed follows elapsed time
        // rather than frame count.
        position -= deltaTime * 50.0f;

        // Wraps once the whole list has scrolled past the top. With 60 lines the bound is -(1800 +
        // 120) = -1920, reached (600 + 1920) / 50 = 50.4 seconds after the start. The offset then
        // restarts at 1820, which puts the first line at Y 1920 so it rises from below again.
        if (position < -(30 * lines.Count + 120))
        {
            position = 30 * lines.Count + 20;
        }

        // The icon and the localized caption are placed relative to titlePos. The icon goes 845
        // right and 10 down at scale 0.4, and the text a further 43 right and 3 up at scale 0.5.
        pos = titlePos;
        pos.X += 845;
        pos.Y += 10;

        DrawingManager.DrawOnHudLayer(GetScreenManager().iconTexture, pos, null, color, 0, Vector2.Zero, 0.4f, SpriteEffects.None, 0.0f, 1);

        pos.X += 43;
        pos.Y -= 3;
        DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), LocalizedStrings.LocalizedText014(), pos, color, 0.0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0.0f, 1);
    }

    /// <summary>
    /// Завершение загрузки контента.
    /// </summary>
    private void FinishLoadContent()
    {
        base.LoadContent();
    }

    /// <summary>
    /// Загрузка фона.
    /// </summary>
    private void LoadBackground()
    {
        // Runs on the worker thread started in LoadContent, and the texture name is decoded at
        // that point.
        background = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279171289));
        FinishLoadContent();
    }
}
