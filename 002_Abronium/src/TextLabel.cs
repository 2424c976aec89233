/*
 * A lit 3D quad that shows text. The text is drawn once into a viewport-sized render target, and
 * that target is reused as the quad's image. SetText marks the image stale only when the text
 * changes, RenderToTarget redraws it when stale, and RenderFrame draws the quad. RenderToTarget
 * has to run before RenderFrame for new text to appear.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FloodedRenderEngine.Drawing;

internal sealed class TextLabel : LitQuadRenderer
{
    #region Fields and properties
    private SpriteFont Font;
    private string _text;
    private RenderTarget2D _titleImage;
    private bool _needsRender = true;
    #endregion

    #region Initialization
    public TextLabel(string text, SpriteFont font, GraphicsDevice graphicsDevice)
        : base(graphicsDevice)
    {
        _text = text;
        Font = font;
        PixelsPerUnit = 5;
        SetSize(100);
        SetPosition(new Vector3(640, 360, 500));
        SetRotation(new Vector3(0.3f, 0.3f, 0));

        // The target is sized to the viewport at construction time.
        _titleImage = new RenderTarget2D(graphicsDevice, graphicsDevice.Viewport.Width, graphicsDevice.Viewport.Height, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);
    }
    #endregion

    #region Methods
    public string GetText()
    {
        return _text;
    }

    public void SetText(string text)
    {
        if (_text != text)
        {
            _text = text;
            _needsRender = true;
        }
    }

    /// <summary>
    /// Рисование в текстуру
    /// </summary>
    /// <param name="spriteBatch"></param>
    public void RenderToTarget(SpriteBatch spriteBatch)
    {
        if (_needsRender)
        {
            // The target is cleared to transparent so only the glyphs show on the quad, and
            // afterwards rendering switches back away from the target.
            DrawingManager.RenderTargetManager.SwitchTo(_titleImage);
            spriteBatch.GraphicsDevice.Clear(Color.Transparent);

            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            spriteBatch.DrawString(Font, _text, Vector2.Zero, Color.White);
            spriteBatch.End();

            DrawingManager.RenderTargetManager.SwitchTo((RenderTargetInstance)0);

            // The flag is cleared only after drawing, so later calls skip the work until SetText
            // changes the text.
            _needsRender = false;
        }
    }

    /// <summary>
    /// Отображение текстуры в SpriteBatch
    /// </summary>
    /// <param name="elapsedTime"></param>
    public override void RenderFrame(float elapsedTime, SpriteBatch spriteBatch)
    {
        base.Draw(elapsedTime, spriteBatch, _titleImage);
    }
    #endregion
}
