/*
 * Holds one player's lobby settings and keeps a PlayerShip in step with them. Most setters store
 * the value and, when a ship is attached, push it onto the ship at once, while
 * Character(PlayerShip) copies the stored values across when a ship is attached. The constructor
 * builds its own ship, picks a random Level and makes an AiController for that ship. RenderLabel
 * draws the label into a reusable render target that LabelTexture then exposes, and Serialize and
 * Deserialize exchange only Skin and Level as two bytes.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;

public sealed class PlayerProfile
{
	private Texture2D texture;
	private Avatar avatar;
	private Texture2D labelTexture;
	private RenderTarget2D labelTarget;
	private bool isActive;
	private bool isMarked;
	private bool isReady;
	private int index;
	private AiController controller;
	private int rank;
	private byte shade;
	private int offset;
	private bool isLeader;
	private int order;
	private bool isConnected;
	private bool isAway;
	private byte skin;
	private PlayerShip character;
	private PlayerIndex player;
	private string label = StringDecoder.GetString(279172303);
	private bool isVisible = true;
	/// <summary>
	/// Applied to the ship by the first Character call in the constructor, before the random Level
	/// replaces it.
	/// </summary>
	private byte level = 5;
	public PlayerProfile()
	{
		this.Character(new PlayerShip());
		this.character.IsDisabled = this.isActive;
		this.character.ControllerSlot = this.player;
		// Next(0, 9) yields 0 to 8, and the Level setter throws if that reaches
		// PlayerShip.GetMaxTeams().
		this.Level = (byte)AbroniumData.RandomMath.Random.Next(0, 9);
		// Created last so it is bound to the ship made above; attaching another ship later through
		// Character does not rebuild it.
		this.controller = new AiController(this.character);
	}
	public string Label()
	{
		return this.label;
	}
	public void Label(string value)
	{
		this.label = value;
	}
	public Texture2D Texture
	{
		get
		{
			return this.texture;
		}
		set
		{
			this.texture = value;
		}
	}
	public Avatar Avatar
	{
		get
		{
			return this.avatar;
		}
		set
		{
			this.avatar = value;
		}
	}
	public Texture2D LabelTexture
	{
		get
		{
			return this.labelTexture;
		}
	}
	public bool IsActive
	{
		get
		{
			return this.isActive;
		}
		set
		{
			this.isActive = value;
			if (this.character != null)
			{
				this.character.IsDisabled = this.isActive;
			}
		}
	}
	public bool IsMarked
	{
		get
		{
			return this.isMarked;
		}
		set
		{
			this.isMarked = value;
		}
	}
	public bool IsReady
	{
		get
		{
			return this.isReady;
		}
		set
		{
			this.isReady = value;
		}
	}
	public int Index
	{
		get
		{
			return this.index;
		}
		set
		{
			this.index = value;
		}
	}
	public bool IsVisible
	{
		get
		{
			return this.isVisible;
		}
		set
		{
			this.isVisible = value;
		}
	}
	public AiController Controller
	{
		get
		{
			return this.controller;
		}
	}
	public int Rank
	{
		get
		{
			return this.rank;
		}
		set
		{
			this.rank = value;
		}
	}
	public byte Shade
	{
		get
		{
			return this.shade;
		}
		set
		{
			this.shade = value;
			if (this.character != null)
			{
				this.character.TeamSlot = this.shade;
			}
		}
	}
	public int Offset
	{
		get
		{
			return this.offset;
		}
		set
		{
			this.offset = value;
			if (this.character != null)
			{
				this.character.SquadId = this.offset;
			}
		}
	}
	public bool IsLeader
	{
		get
		{
			return this.isLeader;
		}
		set
		{
			this.isLeader = value;
			if (this.character != null)
			{
				this.character.VibrationEnabled = this.isLeader;
			}
		}
	}
	public int Order
	{
		get
		{
			return this.order;
		}
		set
		{
			this.order = value;
		}
	}
	public bool IsConnected
	{
		get
		{
			return this.isConnected;
		}
		set
		{
			this.isConnected = value;
		}
	}
	public bool IsAway
	{
		get
		{
			return this.isAway;
		}
		set
		{
			this.isAway = value;
		}
	}
	public byte Skin
	{
		get
		{
			return this.skin;
		}
		set
		{
			// Accepts 0 to TeamColors.Length - 1, since a byte cannot be below zero; with four
			// colors, 3 passes and 4 throws.
			if (value < 0 || value >= PlayerShip.TeamColors.Length)
			{
				throw new ArgumentOutOfRangeException(StringDecoder.GetString(279174141));
			}
			this.skin = value;
			if (this.character != null)
			{
				this.character.SetTeamColor(PlayerShip.TeamColors[(int)this.skin]);
			}
		}
	}
	public byte Level
	{
		get
		{
			return this.level;
		}
		set
		{
			// Accepts 0 to GetMaxTeams() - 1, and the accepted value becomes the ship index.
			if (value < 0 || value >= PlayerShip.GetMaxTeams())
			{
				throw new ArgumentOutOfRangeException(StringDecoder.GetString(279174141));
			}
			this.level = value;
			if (this.character != null)
			{
				this.character.SetShipIndex((int)this.level);
			}
		}
	}
	public PlayerShip Character()
	{
		return this.character;
	}
	public void Character(PlayerShip value)
	{
		this.character = value;
		// Copies level, skin, isActive, player, shade and isLeader onto the new ship; offset is
		// not among them, so SquadId is set only by the Offset setter. After a null value, later
		// setters skip the ship.
		if (this.character != null)
		{
			this.character.SetShipIndex((int)this.level);
			this.character.SetTeamColor(PlayerShip.TeamColors[(int)this.skin]);
			this.character.IsDisabled = this.isActive;
			this.character.ControllerSlot = this.player;
			this.character.TeamSlot = this.shade;
			this.character.VibrationEnabled = this.isLeader;
		}
	}
	public PlayerIndex Player
	{
		get
		{
			return this.player;
		}
		set
		{
			this.player = value;
			if (this.character != null)
			{
				this.character.ControllerSlot = this.player;
			}
		}
	}
	public void RenderLabel(SpriteBatch spriteBatch, SpriteFont font)
	{
		if (this.label == null)
		{
			return;
		}
		if (spriteBatch == null)
		{
			return;
		}
		GraphicsDevice device = spriteBatch.GraphicsDevice;
		Viewport viewport = device.Viewport;
		// Scales the measured size by 0.4, the scale DrawString uses below, and adds one pixel for
		// the shadow drawn at (1, 1); a label measuring 200 by 50 gives 81 by 21.
		int width = (int)(font.MeasureString(this.label).X * 0.4f + 1f);
		int height = (int)(font.MeasureString(this.label).Y * 0.4f + 1f);
		// The target is kept across calls and rebuilt only when missing, when its contents were
		// lost, or when the label size changed.
		if (this.labelTarget == null || this.labelTarget.IsContentLost || this.labelTarget.Width != width || this.labelTarget.Height != height)
		{
			this.labelTarget = new RenderTarget2D(device, width, height, false, SurfaceFormat.Color, DepthFormat.None, 1, RenderTargetUsage.DiscardContents);
		}
		DrawingManager.RenderTargetManager.SwitchTo(this.labelTarget);
		device.Clear(Color.Transparent);
		spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
		spriteBatch.DrawString(font, this.label, Vector2.One, Color.Black, 0f, Vector2.Zero, 0.4f, SpriteEffects.None, 0f);
		// Drawn over the black shadow in the ship's team color, so a character must be attached.
		spriteBatch.DrawString(font, this.label, Vector2.Zero, this.character.GetTeamColor(), 0f, Vector2.Zero, 0.4f, SpriteEffects.None, 0f);
		spriteBatch.End();
		DrawingManager.RenderTargetManager.SwitchTo(default(RenderTargetInstance));
		// RenderTarget2D is a Texture2D, so LabelTexture returns the target itself, which the next
		// RenderLabel call redraws.
		this.labelTexture = this.labelTarget;
		device.Clear(Color.Black);
		// Puts back the viewport read before the label target was selected.
		device.Viewport = viewport;
	}
	public void Deserialize(PacketReader reader)
	{
		if (reader == null)
		{
			throw new ArgumentNullException(StringDecoder.GetString(279172318));
		}
		// Goes through the setters, so out-of-range bytes throw and the ship is updated; Skin is
		// read before Level to match Serialize's write order, and if Level throws, Skin has
		// already changed.
		this.Skin = reader.ReadByte();
		this.Level = reader.ReadByte();
	}
	public void Serialize(PacketWriter writer)
	{
		if (writer == null)
		{
			throw new ArgumentNullException(StringDecoder.GetString(279172331));
		}
		writer.Write(this.Skin);
		writer.Write(this.Level);
	}
}
