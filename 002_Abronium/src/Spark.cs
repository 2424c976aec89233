/*
 * A fading, pulsing arrow sprite. Its alpha rises to full, holds for a display time, falls to
 * zero, waits a short delay, and then the sprite marks itself dead. Draw animates a scale pulse
 * and submits the sprite at half the given position. Update advances the fade and uses the
 * emitter's spark count to zero the display time of every spark except the newest. LoadSprites
 * must run before any Spark is constructed, because the constructor reads the texture size.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using FloodedRenderEngine.Drawing;

public sealed class Spark
{
    #region Fields
    /// <summary>
    /// Holds a single texture, so only a kind whose int value is 0 finds an entry.
    /// </summary>
    static Texture2D[] _DireArrows;
    private Vector2 _position;
    private Vector2 _origin;
    private Vector2 _drawPosition;
    private bool _fadingIn;
    private float _alpha;
    private float _scale;
    private float _displayTime;
    private float _fadeOutDelay;
    private float _timeLeft;
    public OuterBody kind;
    private int _index;
    public bool alive;
    private float _pulseTimer;
    private float _pulse;
    #endregion

    #region Constructor, Initialization
    public Spark(Vector2 position, float startTransparency, float dysplayTime, OuterBody icon, int type)
    {
        this._fadingIn = true;
        this._alpha = startTransparency;
        // A display time of zero or less becomes 0.1 seconds.
        if (dysplayTime > 0)
        {
            this._displayTime = dysplayTime;
        }
        else
        {
            this._displayTime = 0.1f;
        }
        this._timeLeft = this._displayTime;
        this._fadeOutDelay = 0.8f;
        this.kind = icon;
        this._position = position;
        this._index = type;
        this.alive = true;
        this._origin = new Vector2(_DireArrows[(int)this.kind].Width * 0.5f, _DireArrows[(int)this.kind].Height * 0.5f);
        this._drawPosition = new Vector2(position.X * 0.5f, position.Y * 0.5f);
        this._scale = 0.7f;
    }

    public static void LoadSprites(ContentManager content)
    {
        _DireArrows = new Texture2D[1];
        _DireArrows[0] = content.Load<Texture2D>(StringDecoder.GetString(279182670));
    }

    public void ResetLife()
    {
        // Only the remaining hold time is restored. Alpha, fade direction and the fade-out delay
        // stay as they are.
        this._timeLeft = this._displayTime;
    }
    #endregion

    #region Update and Draw
    public void Draw(float elapsedTime, SpriteBatch spriteBatch)
    {
        if (!this.alive) { return; }

        _pulseTimer += elapsedTime;

        // _pulseTimer cycles over about one second. During its last 0.2 seconds the pulse shrinks
        // toward 0.8, and otherwise it grows toward 1, so the scale settles between 0.56 and 0.7.
        // _pulse starts at 0, so the first frames grow from zero size.
        if (_pulseTimer > 1)
        {
            _pulseTimer = 0;
        }

        if (_pulseTimer > 0.8f)
        {
            _pulse = Math.Max(0.8f, _pulse -  elapsedTime);
        }
        else
        {
            _pulse = Math.Min(1, _pulse + elapsedTime);
        }

        _scale = (0.7f) * _pulse;

        DrawRequest request = new DrawRequest(_DireArrows[(int)this.kind], this._drawPosition, this._origin, false, true, 0,
            new Vector2(_scale), new Color(1.0f, 1.0f, 1.0f) * this._alpha);

        FloodedRenderEngine.Drawing.DrawingManager.DrawOnLayer(request, 1, (FloodedRenderEngine.Drawing.DrawingBlendingType)2);
    }

    public void Update(float elapsedTime, int count)
    {
        if (!this.alive) { return; }

        // Лишние объекты выключаем
        if (this._index < count - 1)
        {
            // With a count of 3, sparks with index 0 and 1 get a zero display time, so a later
            // ResetLife gives them no hold. The newest spark, index 2, keeps its own display time.
            this._displayTime = 0.0f;
        }

        // Fading in at 2 per second takes 0.5 seconds from 0. The hold time counts down only once
        // alpha is exactly 1, and when it runs out the fade reverses.
        if (this._fadingIn)
        {
            this._alpha = Math.Min(1.0f, this._alpha + elapsedTime * 2.0f);
            if (this._alpha == 1.0f)
            {
                if (this._timeLeft > 0.0f)
                {
                    this._timeLeft -= elapsedTime;
                }
                else
                {
                    this._fadingIn = false;
                }
            }
        }
        else
        {
            // Fading out also takes 0.5 seconds from full alpha. The spark dies after alpha has
            // stayed at 0 for the 0.8-second delay.
            this._alpha = Math.Max(0.0f, this._alpha - elapsedTime * 2.0f);
            if (this._alpha == 0.0f)
            {
                if (this._fadeOutDelay > 0.0f)
                {
                    this._fadeOutDelay -= elapsedTime;
                }
                else
                {
                    this.alive = false;
                }
            }
        }

    }
    #endregion

}
