/*
 * Shows one line of text that rises from an anchor, fades in, then fades out and deactivates once
 * its lifetime reaches zero; Update moves and fades it each frame, and Draw submits it only while
 * isActive is true.
 */
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public sealed class FloatingText
{
	private Vector2 anchor;

	private Vector2 position;

	private Vector2 textSize;

	private float alpha;

	private float lifetime;

	public OuterFixture Owner;

	private string text;

	private int index;

	public bool isActive;

	private static float TextScale = 0.5f;

	public FloatingText(Vector2 anchor, float alpha, float lifetime, OuterFixture owner, string text, SpriteFont font, int index)
	{
		this.alpha = alpha;
		this.lifetime = lifetime;
		this.text = text;
		this.Owner = owner;
		this.anchor = anchor;
		this.index = index;
		this.isActive = true;
		this.textSize = font.MeasureString(text);
		this.textSize.X = this.textSize.X * FloatingText.TextScale;
		this.textSize.Y = this.textSize.Y * FloatingText.TextScale;
		// X is half of anchor.X minus the scaled width, so anchor.X 800 with a width of 100 gives
		// 350.
		this.position = new Vector2((anchor.X - this.textSize.X) / 2f, anchor.Y);
	}

	public void Draw(float elapsed, SpriteBatch spriteBatch, SpriteFont font)
	{
		if (!this.isActive)
		{
			return;
		}
		// A black copy offset one unit down and right sits under the white text as a shadow, and
		// alpha tints both copies.
		DrawingManager.DrawOnLayer(new DrawRequest(font, this.text, this.position + Vector2.One, true, 0f, new Vector2(FloatingText.TextScale), new Color(0, 0, 0) * this.alpha), 1, DrawingBlendingType.AlphaBlend);
		DrawingManager.DrawOnLayer(new DrawRequest(font, this.text, this.position, true, 0f, new Vector2(FloatingText.TextScale), new Color(255, 255, 255) * this.alpha), 1, DrawingBlendingType.AlphaBlend);
	}

	public void Update(float elapsed, int lineCount)
	{
		if (!this.isActive)
		{
			return;
		}
		// The text rises at 50 units per second until it reaches its slot; for example, textSize.Y
		// 10, lineCount 3 and index 1 stop it 95 above the anchor.
		if (this.position.Y > this.anchor.Y - (this.textSize.Y * (float)(lineCount - this.index + 1) + 65f))
		{
			this.position.Y = this.position.Y - elapsed * 50f;
		}
		// Alpha rises while more than 3 seconds remain and falls once fewer than 3 remain; at
		// exactly 3 it is left unchanged.
		if (this.lifetime > 3f)
		{
			if (this.alpha < 1f)
			{
				this.alpha += elapsed;
			}
			else
			{
				this.alpha = 1f;
			}
		}
		else if (this.lifetime < 3f)
		{
			if (this.alpha > 0f)
			{
				this.alpha -= elapsed;
			}
			else
			{
				this.alpha = 0f;
			}
		}
		if (this.lifetime > 0f)
		{
			this.lifetime -= elapsed;
			return;
		}
		this.isActive = false;
	}
}
