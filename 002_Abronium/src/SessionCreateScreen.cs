/*
 * Modal waiting screen for an asynchronous operation that shows a centred loading icon and text.
 * Each Update checks the IAsyncResult. Once the operation completes, the registered handlers are
 * invoked with the result, the screen exits, and the result is cleared. Handlers are added and
 * removed with a compare-and-swap loop, so concurrent registrations do not overwrite each other.
 */
using System;
using System.Threading;
using Microsoft.Xna;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.Drawing;

sealed class SessionCreateScreen : GameScreen
{
    public SessionCreateScreen(String text, IAsyncResult asyncResult)
    {
        text_ = text;
        asyncResult_ = asyncResult;

        SetFocused(true);
        SetTransitionOffTime(TimeSpan.FromSeconds(0.1));
        SetTransitionOnTime(TimeSpan.FromSeconds(0.2));
    }



    public void AddCompletedHandler(EventHandler<AsyncResultArgs> handler)
    {
        // The loop reads the field, builds the combined delegate and swaps it in only if the field
        // still holds the value read. If another thread changed the field, CompareExchange returns
        // the newer value and the loop retries with it.
        EventHandler<AsyncResultArgs> localEvent = callbackMethod_;

        EventHandler<AsyncResultArgs> newEvent;
        do
        {
            newEvent = localEvent;
            EventHandler<AsyncResultArgs> addEvent = (EventHandler<AsyncResultArgs>)(Delegate.Combine(newEvent, handler));
            localEvent = Interlocked.CompareExchange(ref callbackMethod_, addEvent, newEvent);
        }
        while (localEvent != newEvent);
    }
    public void RemoveCompletedHandler(EventHandler<AsyncResultArgs> handler)
    {
        EventHandler<AsyncResultArgs> localEvent = callbackMethod_;

        EventHandler<AsyncResultArgs> newEvent;
        do
        {
            newEvent = localEvent;
            // Delegate.Remove yields null when the last handler goes, which Update treats as
            // having no listener. Removing a handler that is not registered leaves the list
            // unchanged.
            EventHandler<AsyncResultArgs> removeEvent = (EventHandler<AsyncResultArgs>)(Delegate.Remove(newEvent, handler));
            localEvent = Interlocked.CompareExchange(ref callbackMethod_, removeEvent, newEvent);
        }
        while (localEvent != newEvent);
    }



    public override void LoadContent()
    {
        ContentManager content = GetScreenManager().GetGame().Content;
        loadingIcon_ = content.Load<Texture2D>(StringDecoder.GetString(279167925));

        base.LoadContent();
    }
    public override void UnloadContent()
    {
        loadingIcon_ = null;
        base.UnloadContent();
    }


    public override void Update(float elapsedTime, bool isEventsPassThrough, bool isPassEvents)
    {
        base.Update(elapsedTime, isEventsPassThrough, isPassEvents);

        if (asyncResult_ != null && asyncResult_.IsCompleted)
        {
            if (callbackMethod_ != null)
            {
                callbackMethod_(this, new AsyncResultArgs(asyncResult_));
            }

            ExitScreen();

            // Clearing the result means the completion branch runs only once, even if Update is
            // called again while the screen exits.
            asyncResult_ = null;
        }
    }


    public override void Draw(float elapsedTime)
    {
        SpriteFont spriteFont = GetScreenManager().GetFont();

        Viewport viewport = GetScreenManager().GetGraphicsDevice().Viewport;
        Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);
        Vector2 textSize = spriteFont.MeasureString(text_);
        Vector2 position = viewportSize * 0.5f;


        Color color = new Color(255, 255, 255) * GetTransitionAlpha();


        // The origin at half the icon's size centres the icon on the middle of the viewport. The
        // text below uses half its unscaled size as origin, which also centres it at scale 0.6.
        DrawingManager.DrawOnHudLayer(loadingIcon_, position, null, color, 0f,
            new Vector2(loadingIcon_.Width * 0.5f, loadingIcon_.Height * 0.5f), 1f, SpriteEffects.None, 0f, 1);

        DrawingManager.DrawOnHudLayer(spriteFont, text_, position, color, 0f, new Vector2(textSize.X * 0.5f, textSize.Y * 0.5f), 0.6f, SpriteEffects.None, 0f, 1);
    }



    private String text_;
    private IAsyncResult asyncResult_;
    private Texture2D loadingIcon_;
    private EventHandler<AsyncResultArgs> callbackMethod_ = default;
}
