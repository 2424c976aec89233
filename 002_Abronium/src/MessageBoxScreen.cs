/*
 * Shows a modal message box with a title, a message, an optional hint image, and accept and cancel
 * buttons, and raises accepted or cancelled when the player picks one. LoadContent starts a
 * background thread that loads textures and the effect, measures the text and fixes the title and
 * message positions, then runs the base content load. Draw renders the framed box between
 * water-effect begin and end requests and records where it drew the two buttons. HandleInput
 * hit-tests the pointer against those recorded positions and also reads pad, keyboard and the
 * first player's spawn state; either choice raises its event and exits the screen.
 */
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

public sealed class MessageBoxScreen : GameScreen {
    private Texture2D frameTexture;
    private Texture2D waterTexture;
    private Effect waterEffect;
    /// <summary>
    /// Seconds of wave animation accumulated by GetWaveOffset; it grows on every Draw and is never
    /// reset.
    /// </summary>
    private float effectTime;
    private Texture2D hintTexture;
    private bool hasImage;
    private string title;
    private string message;
    private Vector2 titlePosition = Vector2.Zero;
    private Vector2 messagePosition = Vector2.Zero;
    private Vector2 messageSize;
    /// <summary>
    /// acceptPosition and cancelPosition are written by Draw and read by HandleInput, so before the
    /// first Draw both are the zero vector.
    /// </summary>
    private Vector2 acceptPosition;
    private Vector2 titleSize;
    private Vector2 cancelPosition;
    private Vector2 viewportSize;
    /// <summary>
    /// Scale applied to both button icons when drawn and to their hit boxes in HandleInput.
    /// </summary>
    private float buttonScale = 0.4f;
    /// <summary>
    /// -1 means input from any slot is accepted; a value from 0 to 3 restricts confirm and cancel
    /// to that slot.
    /// </summary>
    private int playerIndex;
    private EventHandler<EventArgs> accepted;
    private EventHandler<EventArgs> cancelled;

    public MessageBoxScreen(string title, string message) {
        this.title = title;
        // Rewrites every occurrence of one fixed sequence in the message with another before
        // anything measures it, so layout and drawing both see the rewritten text.
        this.message = message.Replace(StringDecoder.GetString(279173448), StringDecoder.GetString(279173471));
        this.playerIndex = -1;

        // Focus and half-second fades in both directions are set here, and the other two
        // constructors chain to this one, so they get the same settings.
        SetFocused(true);
        SetTransitionOffTime(TimeSpan.FromSeconds(0.5));
        SetTransitionOnTime(TimeSpan.FromSeconds(0.5));
    }

    public MessageBoxScreen(string title, string message, int playerIndex)
        : this(title, message) {
        this.playerIndex = playerIndex;
    }

    public MessageBoxScreen(string title, string message, int playerIndex, bool hasImage)
        : this(title, message) {
        this.playerIndex = playerIndex;
        this.hasImage = hasImage;
    }

    /// <summary>
    /// Message text scale; Draw may lower it so the message fits.
    /// </summary>
    private static float messageScale = 0.6f;
    private static float titleScale = 0.9f;

    public void AddAccepted(EventHandler<EventArgs> e) {
        EventHandler<EventArgs> prev;
        EventHandler<EventArgs> comparand = this.accepted;
        do {
            prev = comparand;
            var replace = (EventHandler<EventArgs>)Delegate.Combine(prev, e);
            // CompareExchange swaps in the combined delegate only if the field still holds prev.
            // If another thread changed the field, the returned value differs and the loop retries
            // with it. The remove method and the cancelled pair use the same loop.
            comparand = System.Threading.Interlocked.CompareExchange<EventHandler<EventArgs>>(ref this.accepted, replace, prev);
        } while (comparand != prev);
    }

    public void RemoveAccepted(EventHandler<EventArgs> e) {
        EventHandler<EventArgs> prev;
        EventHandler<EventArgs> comparand = this.accepted;
        do {
            prev = comparand;
            var replace = (EventHandler<EventArgs>)Delegate.Remove(prev, e);
            comparand = System.Threading.Interlocked.CompareExchange<EventHandler<EventArgs>>(ref this.accepted, replace, prev);
        } while (comparand != prev);
    }

    public void AddCancelled(EventHandler<EventArgs> e) {
        EventHandler<EventArgs> prev;
        EventHandler<EventArgs> comparand = this.cancelled;
        do {
            prev = comparand;
            var replace = (EventHandler<EventArgs>)Delegate.Combine(prev, e);
            comparand = System.Threading.Interlocked.CompareExchange<EventHandler<EventArgs>>(ref this.cancelled, replace, prev);
        } while (comparand != prev);
    }

    public void RemoveCancelled(EventHandler<EventArgs> e) {
        EventHandler<EventArgs> prev;
        EventHandler<EventArgs> comparand = this.cancelled;
        do {
            prev = comparand;
            var replace = (EventHandler<EventArgs>)Delegate.Remove(prev, e);
            comparand = System.Threading.Interlocked.CompareExchange<EventHandler<EventArgs>>(ref this.cancelled, replace, prev);
        } while (comparand != prev);
    }

    public override void LoadContent() {
        // Returns at once; Load does the work on a new thread and ends by calling the base
        // LoadContent.
        new System.Threading.Thread(new System.Threading.ThreadStart(this.Load)).Start();
    }

    public override void UnloadContent() {
        waterTexture = null;
        frameTexture = null;
        waterEffect = null;
        hintTexture = null;

        base.UnloadContent();
    }

    public override void HandleInput(InputState input) {
        // flag records a confirm and flag2 a cancel.
        bool flag = false;
        bool flag2 = false;

        // With a fixed slot, only that player's confirm and cancel count; otherwise any of the
        // four slots can answer.
        if (this.playerIndex >= 0) {
            if (input.IsConfirm((PlayerIndex)this.playerIndex)) {
                flag = true;
            }
            if (input.IsCancel((PlayerIndex)this.playerIndex)) {
                flag2 = true;
            }
        } else {
            if (input.IsConfirm()) {
                flag = true;
            }
            if (input.IsCancel()) {
                flag2 = true;
            }
        }

        // Accept fires on a confirm, on a pointer press inside the accept hit box, or when the
        // first player's state is not alive, is triggered and has X below -8. The hit box is three
        // scaled button widths wide and one high; for a 64 by 64 texture at 0.4 that is 76 by 25
        // pixels.
        if (flag || (input.IsPointerPressed() && HitTest.ContainsPoint(input.PointerPosition(), this.acceptPosition, (int)(GetScreenManager().overlayTexture.Width * this.buttonScale * 3f), (int)(GetScreenManager().overlayTexture.Height * this.buttonScale)) || (!InputState.PlayerStates[0].isAlive && InputState.PlayerStates[0].isTrigger && InputState.PlayerStates[0].position.X < -8f))) {
            if (this.accepted != null) {
                this.accepted(this, EventArgs.Empty);
            }
            ExitScreen();
            // Returning here means accept wins when both choices are met in the same update, and
            // cancelled is not raised.
            return;
        }

        // Mirrors the accept test, using the cancel icon's box and X above 8; between -8 and 8
        // neither path fires from the spawn state.
        if (flag2 || (input.IsPointerPressed() && HitTest.ContainsPoint(input.PointerPosition(), this.cancelPosition, (int)(GetScreenManager().iconTexture.Width * this.buttonScale * 3f), (int)(GetScreenManager().iconTexture.Height * this.buttonScale)) || (!InputState.PlayerStates[0].isAlive && InputState.PlayerStates[0].isTrigger && InputState.PlayerStates[0].position.X > 8f))) {
            if (this.cancelled != null) {
                this.cancelled(this, EventArgs.Empty);
            }
            ExitScreen();
        }
    }

    public override void Draw(float drawAmount) {
        // Darkens what lies behind the box up to 90 percent as the transition completes.
        GetScreenManager().FadeScreen(GetTransitionAlpha() * 0.9f, 1);

        Color color = new Color(255, 255, 255) * GetTransitionAlpha();
        
        // Feeds the wave offset, scaled by a quarter, into an effect parameter; drawAmount is
        // passed to GetWaveOffset as its time step.
        this.waterEffect.Parameters[StringDecoder.GetString(279171581)].SetValue(this.GetWaveOffset(drawAmount, 0.8f) * 0.25f);

        // This BeginEffect request and the EndEffect request below bracket the frame, hint image,
        // title and message; the buttons are drawn after the end request.
        DrawingManager.DrawOnHudLayer(new DrawRequest(this.waterTexture, Vector2.Zero, false, null, 0f, Vector2.Zero, Vector2.Zero, false, Color.White, false, false, null, this.waterEffect, EffectRequestType.BeginEffect, true), 1, DrawingBlendingType.Water);

        DrawingManager.DrawOnHudLayer(this.frameTexture, new Vector2((this.viewportSize.X - this.frameTexture.Width) / 2f, (this.viewportSize.Y - this.frameTexture.Height) / 2f), color, 1);

        if (this.hasImage) {
            // An origin at 90 percent of the image height and a position 10 percent of that height
            // below the screen centre place the image from 0.8 heights above the centre to 0.2
            // below, centred horizontally.
            DrawingManager.DrawOnHudLayer(this.hintTexture, new Vector2(this.viewportSize.X / 2f, this.viewportSize.Y / 2f + this.hintTexture.Height * 0.1f), null, color, 0f, new Vector2(this.hintTexture.Width * 0.5f, this.hintTexture.Height * 0.9f), 1f, SpriteEffects.None, 0f, 1);
        }

        if (this.title.Length > 0) {
            DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), this.title, this.titlePosition, color, 0f, Vector2.Zero, MessageBoxScreen.titleScale, SpriteEffects.None, 0f, 1);
        }

        // Caps the drawn message height at 270 pixels. Example: a message 600 high at 0.6 would be
        // 360, so the scale becomes 270 / 600 = 0.45, stored in the static field.
        if (GetScreenManager().GetFont().MeasureString(this.message).Y * MessageBoxScreen.messageScale > 270f) {
            MessageBoxScreen.messageScale = 270f / GetScreenManager().GetFont().MeasureString(this.message).Y;
        }

        if (this.message.Length > 0) {
            DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), this.message, this.messagePosition, color, 0f, Vector2.Zero, MessageBoxScreen.messageScale, SpriteEffects.None, 0f, 1);
        }

        DrawingManager.DrawOnHudLayer(new DrawRequest(null, Vector2.Zero, false, null, 0f, Vector2.Zero, Vector2.Zero, false, Color.White, false, false, null, this.waterEffect, EffectRequestType.EndEffect, false), 1, DrawingBlendingType.Water);

        // Button row offsets from the frame's top-left corner: cancel icon at (264, 371), its
        // label at (307, 368), accept icon at (413, 371) and accept label at (456, 368).
        Vector2 position = new Vector2((this.viewportSize.X - this.frameTexture.Width) / 2f, (this.viewportSize.Y - this.frameTexture.Height) / 2f);
        position.X += 264f;
        position.Y += 371f;

        // Recorded on every frame for HandleInput's pointer hit test.
        this.cancelPosition = position;
        DrawingManager.DrawOnHudLayer(GetScreenManager().iconTexture, position, null, new Color(255, 255, 255) * GetTransitionAlpha(), 0f, Vector2.Zero, this.buttonScale, SpriteEffects.None, 0f, 1);

        position.X += 43f;
        position.Y -= 3f;
        DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), LocalizedStrings.LocalizedText016, position, new Color(0, 0, 0) * GetTransitionAlpha(), 0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0f, 1);

        position.X += 106f;
        position.Y += 3f;
        this.acceptPosition = position;
        DrawingManager.DrawOnHudLayer(GetScreenManager().overlayTexture, position, null, new Color(255, 255, 255) * GetTransitionAlpha(), 0f, Vector2.Zero, this.buttonScale, SpriteEffects.None, 0f, 1);

        position.X += 43f;
        position.Y -= 3f;
        DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), LocalizedStrings.LocalizedText029, position, new Color(0, 0, 0) * GetTransitionAlpha(), 0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0f, 1);
    }

    private Vector2 GetWaveOffset(float dt, float magicNumber) {
        this.effectTime += dt;
        // The angle in radians is effectTime times magicNumber; Draw passes 0.8.
        double num = this.effectTime * magicNumber;
        float num3 = (float)System.Math.Cos(num);
        float num2 = (float)System.Math.Sin(num);
        // Shifts the unit circle so the result circles around (-0.8, -0.5); at angle 0, cos 1 and
        // sin 0 give (0.2, -0.5).
        num3 -= 0.8f;
        num2 -= 0.5f;

        return new Vector2(num3, num2);
    }

    private void LoadBaseContent() {
        // Lets the thread's Load call the base LoadContent.
        base.LoadContent();
    }

    private void Load() {
        this.frameTexture = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279171697));
        this.waterTexture = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279171638));
        this.waterEffect = GetScreenManager().GetContent().Load<Effect>(StringDecoder.GetString(279171541));
        // The viewport comes from the camera at index 4, and all positions below are centred in
        // it.
        this.viewportSize = new Vector2((float)DrawingManager.Cameras[4].ViewPortSize.X, (float)DrawingManager.Cameras[4].ViewPortSize.Y);

        this.messageSize = GetScreenManager().GetFont().MeasureString(this.message) * MessageBoxScreen.messageScale;
        this.titleSize = GetScreenManager().GetFont().MeasureString(this.title) * MessageBoxScreen.titleScale;
        
        if (this.message.Length < 1) {
            // Without a message the title is centred on both axes.
            this.titlePosition = (this.viewportSize - this.titleSize) / 2f;
        } else {
            // With a message, the title is lifted 150 pixels and the message sits 5 pixels below
            // it, centred on its own width. Example: in a 1280 by 720 viewport a 200 by 40 title
            // lands at (540, 190) and the message top at 235.
            this.titlePosition = (this.viewportSize - this.titleSize) / 2f - new Vector2(0f, 150f);
            this.messagePosition = (this.viewportSize - new Vector2(this.messageSize.X, this.titleSize.Y)) / 2f - new Vector2(0f, 150f) + new Vector2(0f, this.titleSize.Y + 5f);
        }

        if (this.hasImage) {
            this.hintTexture = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279168315));
            // Moves the title down by 40 percent of the image height; the message position is left
            // unchanged.
            this.titlePosition.Y += this.hintTexture.Height * 0.4f;
        }

        // Called last, so base loading happens only after every field above is set.
        this.LoadBaseContent();
    }
}
