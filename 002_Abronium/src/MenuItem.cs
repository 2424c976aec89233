/*
 * Draws one entry of a sliding horizontal menu on the HUD layer. Its position, size and alpha come
 * from its slot relative to the selected index. The three shared textures must be loaded through
 * the static LoadContent before any item is built, because Initialize reads their sizes.
 * LoadContent also resets instanceCount, so ids follow creation order from then on. Every
 * constructor funnels into Initialize, which prepares reusable draw requests; DrawSlot fills in
 * their position, tint and scale each frame, with progress animating a one-step shift and fade
 * pushing the items down and out.
 */
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;

public sealed class MenuItem
{
	public EventHandler<EventArgs> Activated;

	public EventHandler<EventArgs> Selected;

	/// <summary>
	/// When false, DrawSlot caps this item's alpha at 0.5.
	/// </summary>
	public bool allowFullAlpha = true;

	public bool keepFocus = true;

	private static Texture2D buttonTexture;

	private static Texture2D artistTexture;

	private static Texture2D starTexture;

	private Texture2D picture;

	private string image;

	private DrawRequest buttonRequest;

	private DrawRequest artistRequest;

	private DrawRequest icon;

	private DrawRequest pictureRequest;

	private DrawRequest text;

	private DrawRequest captionRequest;

	/// <summary>
	/// Scratch position reused by every draw request in DrawSlot; its value means nothing between
	/// calls.
	/// </summary>
	private Vector2 buttonOffset = Vector2.Zero;

	public static Vector2 basePosition = new Vector2(390f, 360f);

	/// <summary>
	/// Number of items created since the last LoadContent; it hands out ids and, when wrapping,
	/// serves as the menu length.
	/// </summary>
	public static int instanceCount;

	private int id;

	public bool hasDetail;

	private float scale;

	public MenuItem(string text, Texture2D iconTexture)
	{
		Initialize(text, iconTexture);
	}

	public MenuItem(string text, Texture2D iconTexture, bool hasDetail)
	{
		this.hasDetail = hasDetail;

		Initialize(text, iconTexture);
	}

	public MenuItem(string text, Texture2D iconTexture, EventHandler<EventArgs> click)
	{
		this.Activated = click;

		Initialize(text, iconTexture);
	}

	public MenuItem(string text, Texture2D iconTexture, EventHandler<EventArgs> click, bool keepFocus, bool allowFullAlpha)
	{
		this.keepFocus = keepFocus;
		this.allowFullAlpha = allowFullAlpha;
		this.Activated = click;

		Initialize(text, iconTexture);
	}

	/// <summary>
	/// Requires a non-null iconTexture and loaded static textures, since their sizes set the
	/// pivots. The picture is pivoted at its bottom centre, so it hangs upward from the point
	/// DrawSlot gives it. The text pivot is left to DrawSlot because it depends on the font passed
	/// there.
	/// </summary>
	private void Initialize(string text, Texture2D iconTexture)
	{
		image = text;
		picture = iconTexture;

		buttonRequest = default(DrawRequest);
		buttonRequest.texture = buttonTexture;
		buttonRequest.pivot = new Vector2(buttonTexture.Width * 0.5f, buttonTexture.Height * 0.5f);
		buttonRequest.IgnoreCamera = true;

		this.artistRequest = default(DrawRequest);
		this.artistRequest.texture = artistTexture;
		this.artistRequest.IgnoreCamera = true;

		icon = default(DrawRequest);
		icon.texture = starTexture;
		icon.pivot = new Vector2(starTexture.Width * 0.5f, buttonTexture.Height * 0.5f);
		icon.IgnoreCamera = true;

		this.pictureRequest = default(DrawRequest);
		this.pictureRequest.texture = picture;
		this.pictureRequest.pivot = new Vector2(picture.Width * 0.5f, picture.Height);
		this.pictureRequest.IgnoreCamera = true;

		this.text = default(DrawRequest);
		this.text.text = image;
		this.text.IgnoreCamera = true;

		this.captionRequest = default(DrawRequest);
		this.captionRequest.text = LocalizedStrings.LocalizedText149;
		this.captionRequest.IgnoreCamera = true;

		id = instanceCount;

		instanceCount++;
	}

	public void OnNotified(InputState item, object data)
	{
	}

	/// <summary>
	/// data[0] is the selected index and data[1] a flag that moves the star icon down. progress
	/// runs from 0 to 1 across a one-step move in the direction given by forward, and fade runs
	/// from 0 to 1 as the whole menu leaves.
	/// </summary>
	public void DrawSlot(float elapsed, int[] data, bool forward, float progress, float fade, SpriteFont font, bool wrap, int slot)
	{
		// Slot relative to the selection: 1 is selected, 0 previous, 2 next, 3 two ahead (only
		// while moving forward), -1 two behind, and -10 is not drawn. With wrap and five items,
		// selection 4 puts id 0 in slot 2.
		int num = -10;

		if (id == data[0])
			num = 1;
		else if (id == data[0] + 1 || (wrap && id == 0 && data[0] == instanceCount - 1))
			num = 2;
		else if (id == data[0] - 1 || (wrap && id == instanceCount - 1 && data[0] == 0))
			num = 0;
		else if ((id == data[0] + 2 && forward != false) || (wrap && ((id == 0 && data[0] == instanceCount - 2) || (id == 1 && data[0] == instanceCount - 1)) && forward != false))
			num = 3;
		else if (id == data[0] - 2 || (wrap && ((id == instanceCount - 1 && data[0] == 1) || (id == instanceCount - 2 && data[0] == 0))))
			num = -1;

		if (num == -10)
		{
			return;
		}

		// The item entering from the far side fades in with progress, the neighbour leaving on the
		// trailing side fades out, and the other far slot stays invisible.
		float c = 1f;

		if ((forward && num == 3) || (!forward && num == -1))
			c = progress;
		else if ((forward && num == 0) || (!forward && num == 2))
			c = 1 - progress;
		else if (num == 3 || num == -1)
			c = 0;

		c *= 1 - fade;

		if (!allowFullAlpha)
			c = Math.Min(0.5f, c);

		// Fade drops items quadratically, the selected one less: at fade 0.5 it moves 150 pixels
		// down and the others 250.
		float vertical = (float)Math.Pow(fade, 2);

		float num2 = 0f;

		if (num == 1)
			num2 += vertical * 600f;
		else
			num2 += vertical * 1000f;

		// Slots are 250 pixels apart and slide one slot during the move; slot 2 moving forward at
		// progress 0.5 sits at 390 + 500 - 125 = 765.
		buttonOffset.X = MenuItem.basePosition.X + 250 * num;

		if (forward)
			buttonOffset.X -= 250 * progress;
		else
			buttonOffset.X += 250 * progress;

		buttonOffset.Y = num2 + MenuItem.basePosition.Y;

		bool flag = false;

		// The item becoming selected grows from 0.8 to 1 and sets flag, while the current
		// selection shrinks from 1 to 0.8. The incoming far item grows from 0.6 to 0.8, and the
		// outgoing neighbour shrinks from 0.8 to 0.6.
		scale = 0.8f;

		if ((forward && num == 2) || (!forward && num == 0))
		{
			scale = 0.8f + 0.2f * progress;
			flag = true;
		}
		else if (num == 1)
			scale = 0.8f + 0.2f * (1 - progress);
		else if ((forward && num == 3) || (!forward && num == -1))
			scale = 0.6f + 0.2f * progress;
		else if ((forward && num == 0) || (!forward && num == 2))
			scale = 0.6f + 0.2f * (1 - progress);

		buttonRequest.position = buttonOffset;
		buttonRequest.tint = new Color(1f, 1f, 1f) * c;
		buttonRequest.scaleRatio = new Vector2(scale);
		DrawingManager.DrawOnHudLayer(buttonRequest, 1, DrawingBlendingType.NonPremultiplied);

		buttonOffset.Y += 165 * scale;

		this.pictureRequest.position = buttonOffset;
		this.pictureRequest.tint = new Color(1f, 1f, 1f) * c;
		this.pictureRequest.scaleRatio = new Vector2(scale);
		DrawingManager.DrawOnHudLayer(this.pictureRequest, 1, DrawingBlendingType.NonPremultiplied);

		buttonOffset.Y = num2 + MenuItem.basePosition.Y - 10 * scale;

		this.text.font = font;
		this.text.position = buttonOffset;
		this.text.tint = new Color(1f, 1f, 1f) * c;
		this.text.pivot = new Vector2(font.MeasureString(image).X * 0.5f, MenuItem.buttonTexture.Height * 0.5f);
		this.text.scaleRatio = new Vector2(scale * 0.7f);
		DrawingManager.DrawOnHudLayer(this.text, 1, DrawingBlendingType.NonPremultiplied);

		// Detail and icon show only for the current selection and the item replacing it,
		// crossfading through d, which is also scaled by c.
		if (data[0] == id || flag)
		{
			float d = 1 - progress;

			if (flag)
				d = progress;

			d *= c;

			if (hasDetail)
			{
				this.buttonOffset.Y = num2 + MenuItem.basePosition.Y + buttonTexture.Height * 0.5f * scale + 60 * scale;
				this.artistRequest.position = this.buttonOffset;
				this.artistRequest.tint = new Color(1f, 1f, 1f) * d;
				this.artistRequest.pivot = new Vector2(artistTexture.Width * 0.5f, artistTexture.Height * 0.5f);
				this.artistRequest.scaleRatio = new Vector2(scale);
				DrawingManager.DrawOnHudLayer(this.artistRequest, 1, DrawingBlendingType.NonPremultiplied);

				this.buttonOffset.Y -= 3 * scale;

				this.captionRequest.font = font;
				this.captionRequest.position = this.buttonOffset;
				this.captionRequest.tint = new Color(1f, 1f, 1f) * d;
				this.captionRequest.pivot = new Vector2(font.MeasureString(LocalizedStrings.LocalizedText149).X * 0.5f, font.MeasureString(LocalizedStrings.LocalizedText149).Y * 0.5f);
				this.captionRequest.scaleRatio = new Vector2(scale * 0.8f);
				DrawingManager.DrawOnHudLayer(this.captionRequest, 1, DrawingBlendingType.NonPremultiplied);
			}

			if (GameProgress.difficulty == GameProgress.GameDifficulty.Gamepad)
			{
				this.buttonOffset.Y = num2 + MenuItem.basePosition.Y - 10 * scale;

				if (data[1] == 1)
					this.buttonOffset.Y += 390;

				this.icon.position = this.buttonOffset;
				this.icon.tint = new Color(1f, 1f, 1f) * d;
				this.icon.scaleRatio = new Vector2(scale);

				DrawingManager.DrawOnHudLayer(this.icon, 1, DrawingBlendingType.NonPremultiplied);
			}
		}
	}

	/// <summary>
	/// Must run before any MenuItem is created; it also restarts id numbering.
	/// </summary>
	public static void LoadContent(ContentManager content)
	{
		instanceCount = 0;

		buttonTexture = content.Load<Texture2D>("MainMenu_button");
		artistTexture = content.Load<Texture2D>("MainMenu_artist");
		starTexture = content.Load<Texture2D>("MainMenu_star");
	}

	public static void UnloadContent()
	{
		buttonTexture = null;
		artistTexture = null;
		starTexture = null;
	}
}
