/// <summary>
/// Lets the player pick a map from a sliding carousel, then raises MapSelected with the map's name
/// and type, or Cancelled, and exits. LoadContent starts a thread that fills mapList, the texture
/// cache and the textures, picks a random start map, and calls base.LoadContent last. Update runs
/// an auto-advance timer and eases scrollOffset back to zero. HandleInput moves the selection and
/// sets scrollOffset to ±1 so Draw can animate the slide. In trial mode a map is locked when its
/// MedalsRequired exceeds GameProgress.maxPlayers, and allLocked stops the loops that skip locked
/// maps.
/// </summary>
public sealed class MapSelectionScreen : GameScreen
{
	private AbroniumData.MapList mapList;
	/// <summary>
	/// Carousel slide offset: 1 after a move left, -1 after a move right or an auto-advance, then
	/// eased to 0 by Update at 4 per second, so a slide lasts 0.25 s. New left/right moves are
	/// ignored while it is non-zero.
	/// </summary>
	private float scrollOffset;
	/// <summary>
	/// Read from config slot 2 (true when its value is above 0), and passed to GetFilteredMapList
	/// and NextMap.
	/// </summary>
	private bool filterMaps;
	private bool showCarousel;
	/// <summary>
	/// Read from config slot 3, and passed with filterMaps to the list filter and to NextMap.
	/// </summary>
	private AbroniumData.MapTypes mapType;
	/// <summary>
	/// Seconds since the last left/right move or release; it drives the hold-to-repeat timing in
	/// HandleInput.
	/// </summary>
	private float holdTime;
	/// <summary>
	/// Set once a held direction has repeated, which cuts the repeat delay from 1 s to 0.1 s.
	/// </summary>
	private bool isRepeating;
	/// <summary>
	/// Only set in trial mode: true when every map in the filtered list needs more medals than
	/// maxPlayers, so no unlocked map can be found.
	/// </summary>
	private bool allLocked;
	private Microsoft.Xna.Framework.Graphics.Texture2D footerTexture;
	private Microsoft.Xna.Framework.Graphics.Texture2D panelTexture;
	private Microsoft.Xna.Framework.Graphics.Texture2D selectedTileTexture;
	private Microsoft.Xna.Framework.Graphics.Texture2D tileTexture;
	private Microsoft.Xna.Framework.Graphics.Texture2D rightArrowTexture;
	private Microsoft.Xna.Framework.Graphics.Texture2D leftArrowTexture;
	private Microsoft.Xna.Framework.Graphics.Texture2D lockTexture;
	/// <summary>
	/// Gives a preview texture and label for each map type; Draw uses it for the selected map and
	/// for each carousel tile.
	/// </summary>
	private MapTextureCache mapTextures;
	/// <summary>
	/// Backing delegate for MapSelected, changed only through the lock-free add/remove methods
	/// below.
	/// </summary>
	private System.EventHandler<MapEventArgs> mapSelected;
	private System.EventHandler<System.EventArgs> cancelled;
	/// <summary>
	/// Seconds until the next automatic advance. A random pick or an auto-advance resets it to 8,
	/// and a manual move sets it to 600.
	/// </summary>
	private float autoAdvanceTimer = 8f;

	public MapSelectionScreen()
	{
		// Both settings are read once here, before the background load uses them to filter the
		// list.
		this.mapType = (AbroniumData.MapTypes)GameHost.Config[3].SettingValue;
		if (GameHost.Config[2].SettingValue > 0)
		{
			this.filterMaps = true;
		}
		else
		{
			this.filterMaps = false;
		}
		SetFocused(true);
		this.showCarousel = true;
		SetTransitionOffTime(System.TimeSpan.FromSeconds(0.25));
		SetTransitionOnTime(System.TimeSpan.FromSeconds(0.25));
		scrollOffset = 0f;
	}

	public void AddMapSelected(System.EventHandler<MapEventArgs> handler)
	{
		// Lock-free add: combine onto a snapshot and publish it with CompareExchange. If another
		// thread changed the field in between, the returned value differs from the snapshot and
		// the loop retries with the newer value.
		System.EventHandler<MapEventArgs> eventHandler = this.mapSelected;
		System.EventHandler<MapEventArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			System.EventHandler<MapEventArgs> value = (System.EventHandler<MapEventArgs>)System.Delegate.Combine(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange<System.EventHandler<MapEventArgs>>(ref this.mapSelected, value, eventHandler2);
		}
		while ((object)eventHandler != (object)eventHandler2);
	}

	public void RemoveMapSelected(System.EventHandler<MapEventArgs> handler)
	{
		// Same retry loop as AddMapSelected, but with Delegate.Remove; removing a handler that is
		// not attached leaves the list unchanged.
		System.EventHandler<MapEventArgs> eventHandler = this.mapSelected;
		System.EventHandler<MapEventArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			System.EventHandler<MapEventArgs> value = (System.EventHandler<MapEventArgs>)System.Delegate.Remove(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange<System.EventHandler<MapEventArgs>>(ref this.mapSelected, value, eventHandler2);
		}
		while ((object)eventHandler != (object)eventHandler2);
	}

	public void AddCancelled(System.EventHandler<System.EventArgs> handler)
	{
		// Same lock-free pattern as AddMapSelected, for the cancelled delegate.
		System.EventHandler<System.EventArgs> eventHandler = this.cancelled;
		System.EventHandler<System.EventArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			System.EventHandler<System.EventArgs> value = (System.EventHandler<System.EventArgs>)System.Delegate.Combine(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange<System.EventHandler<System.EventArgs>>(ref this.cancelled, value, eventHandler2);
		}
		while ((object)eventHandler != (object)eventHandler2);
	}

	public void RemoveCancelled(System.EventHandler<System.EventArgs> handler)
	{
		// Same lock-free pattern as RemoveMapSelected, for the cancelled delegate.
		System.EventHandler<System.EventArgs> eventHandler = this.cancelled;
		System.EventHandler<System.EventArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			System.EventHandler<System.EventArgs> value = (System.EventHandler<System.EventArgs>)System.Delegate.Remove(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange<System.EventHandler<System.EventArgs>>(ref this.cancelled, value, eventHandler2);
		}
		while ((object)eventHandler != (object)eventHandler2);
	}

	/// <summary>
	/// The accessors route through the lock-free methods, so the field is never assigned directly.
	/// </summary>
	public event System.EventHandler<MapEventArgs> MapSelected
	{
		add { this.AddMapSelected(value); }
		remove { this.RemoveMapSelected(value); }
	}

	public event System.EventHandler<System.EventArgs> Cancelled
	{
		add { this.AddCancelled(value); }
		remove { this.RemoveCancelled(value); }
	}

	public override void LoadContent()
	{
		// Returns at once; LoadContentAsync does the work on a new thread, and base.LoadContent
		// runs on that thread when loading is done.
		new System.Threading.Thread(new System.Threading.ThreadStart(this.LoadContentAsync)).Start();
	}

	public override void UnloadContent()
	{
		// Dereferences mapList and mapTextures, so it expects the background load to have
		// finished. The list and the cache are emptied before their references are dropped.
		this.mapList.Maps.Clear();
		this.mapList = null;
		this.panelTexture = null;
		this.footerTexture = null;
		this.selectedTileTexture = null;
		this.tileTexture = null;
		this.rightArrowTexture = null;
		this.leftArrowTexture = null;
		this.lockTexture = null;
		this.mapTextures.Clear();
		this.mapTextures = null;
		base.UnloadContent();
	}

	public override void Update(float elapsed, bool otherScreenHasFocus, bool coveredByOtherScreen)
	{
		// Counts down even while the player browses; when it drops below zero AdvanceToNextMap
		// moves on and resets it to 8 s.
		this.autoAdvanceTimer -= elapsed;
		if (this.autoAdvanceTimer < 0f)
		{
			this.AdvanceToNextMap();
		}
		this.holdTime += elapsed;
		// Eases scrollOffset toward 0 from either side at 4 per second and clamps it at 0: with
		// elapsed 0.1, 1 becomes 0.6, and it reaches 0 after 0.25 s in total.
		if (this.scrollOffset > 0f)
		{
			this.scrollOffset = System.Math.Max(0f, this.scrollOffset - elapsed * 4f);
		}
		else
		{
			this.scrollOffset = System.Math.Min(0f, this.scrollOffset + elapsed * 4f);
		}
		base.Update(elapsed, otherScreenHasFocus, coveredByOtherScreen);
	}

	public override void HandleInput(InputState input)
	{
		// Confirm: a playable map (any map outside trial mode, or one within the medal limit)
		// raises MapSelected and exits. A locked map pushes the loading screen instead and does
		// not exit.
		if (input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.A) || input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.Start) || input.IsNewKeyPress(Microsoft.Xna.Framework.Input.Keys.Enter))
		{
			if (!GameProgress.isTrialMode || this.mapList.SelectedMap.MedalsRequired <= GameProgress.maxPlayers)
			{
				if (this.mapSelected != null)
				{
					this.mapSelected(this, new MapEventArgs(this.mapList.SelectedMap.Name, this.mapList.SelectedMap.MapType));
				}
				base.ExitScreen();
				return;
			}
			GetScreenManager().PushLoadingScreen();
			return;
		}
		else if (input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.B) || input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.Back) || input.IsNewKeyPress(Microsoft.Xna.Framework.Input.Keys.Escape))
		{
			// Cancel raises Cancelled if anyone is subscribed and exits in every case.
			if (this.cancelled != null)
			{
				this.cancelled(this, System.EventArgs.Empty);
			}
			base.ExitScreen();
			return;
		}
		else if (input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.X))
		{
			// Random pick: draw any map, then in trial mode redraw up to 100 times until an
			// unlocked one comes up. allLocked skips the loop when none exists, and after 100
			// misses the last locked draw remains and takes the locked branch below.
			int index = AbroniumData.RandomMath.Random.Next(0, this.mapList.Maps.Count);
			this.mapList.SelectedMap = this.mapList.Maps[index];
			if (GameProgress.isTrialMode)
			{
				int num = 0;
				while (!this.allLocked)
				{
					if (this.mapList.SelectedMap.MedalsRequired <= GameProgress.maxPlayers)
					{
						break;
					}
					if (num >= 100)
					{
						break;
					}
					index = AbroniumData.RandomMath.Random.Next(0, this.mapList.Maps.Count);
					this.mapList.SelectedMap = this.mapList.Maps[index];
					num++;
				}
			}
			this.autoAdvanceTimer = 8f;
			if (!GameProgress.isTrialMode || this.mapList.SelectedMap.MedalsRequired <= GameProgress.maxPlayers)
			{
				if (this.mapSelected != null)
				{
					this.mapSelected(this, new MapEventArgs(this.mapList.SelectedMap.Name, this.mapList.SelectedMap.MapType));
				}
				base.ExitScreen();
				return;
			}
			GetScreenManager().PushLoadingScreen();
			return;
		}
		else
		{
			// Left: a fresh press acts at once. A held D-pad or stick repeats once holdTime passes
			// 1 s, then every 0.1 s once isRepeating is set. Because && binds tighter than ||, the
			// hold timing applies only to the IsAnyButtonHeld terms.
			if ((((this.holdTime > 0.1f && this.isRepeating) || (!this.isRepeating && this.holdTime > 1f))) && (input.IsAnyButtonHeld(Microsoft.Xna.Framework.Input.Buttons.DPadLeft) || input.IsAnyButtonHeld(Microsoft.Xna.Framework.Input.Buttons.LeftThumbstickLeft)) || input.IsNewKeyPress(Microsoft.Xna.Framework.Input.Keys.Left) || input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.DPadLeft) || input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.LeftThumbstickLeft))
			{
				// Waits until the previous slide has eased back to 0, which spaces moves at least
				// 0.25 s apart.
				if (this.scrollOffset != 0f)
				{
					return;
				}
				// Only a held repeat, not a fresh press, switches on the fast 0.1 s repeat rate.
				if (!input.IsNewKeyPress(Microsoft.Xna.Framework.Input.Keys.Left) && !input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.DPadLeft) && !input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.LeftThumbstickLeft))
				{
					this.isRepeating = true;
				}
				this.holdTime = 0f;
				this.scrollOffset = 1f;
				// Wrap back: index 0 goes to the last map. IndexOf gives -1 if SelectedMap is not
				// in Maps, and that also takes the wrap branch.
				int num2 = this.mapList.Maps.IndexOf(this.mapList.SelectedMap);
				if (num2 > 0)
				{
					num2--;
				}
				else
				{
					num2 = this.mapList.Maps.Count - 1;
				}
				this.mapList.SelectedMap = this.mapList.Maps[num2];
				// A manual move delays auto-advance to 600 s, so the carousel does not move while
				// the player browses.
				this.autoAdvanceTimer = 600f;
				return;
			}
			else
			{
				// Right: same press and hold rules as the left branch, mirrored.
				if ((((this.holdTime > 0.1f && this.isRepeating) || (!this.isRepeating && this.holdTime > 1f))) && (input.IsAnyButtonHeld(Microsoft.Xna.Framework.Input.Buttons.DPadRight) || input.IsAnyButtonHeld(Microsoft.Xna.Framework.Input.Buttons.LeftThumbstickRight)) || input.IsNewKeyPress(Microsoft.Xna.Framework.Input.Keys.Right) || input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.DPadRight) || input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.LeftThumbstickRight))
				{
					if (this.scrollOffset != 0f)
					{
						return;
					}
					if (!input.IsNewKeyPress(Microsoft.Xna.Framework.Input.Keys.Right) && !input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.DPadRight) && !input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.LeftThumbstickRight))
					{
						this.isRepeating = true;
					}
					this.holdTime = 0f;
					this.scrollOffset = -1f;
					// Wrap forward: the last map goes back to index 0; with 5 maps, index 4
					// becomes 0.
					int num3 = this.mapList.Maps.IndexOf(this.mapList.SelectedMap);
					if (num3 < this.mapList.Maps.Count - 1)
					{
						num3++;
					}
					else
					{
						num3 = 0;
					}
					this.mapList.SelectedMap = this.mapList.Maps[num3];
					this.autoAdvanceTimer = 600f;
					return;
				}
				else
				{
					// No direction: once the slide has settled and no direction is held, leave
					// repeat mode so the next hold again waits 1 s.
					if (this.scrollOffset != 0f)
					{
						return;
					}
					if (!input.IsAnyButtonHeld(Microsoft.Xna.Framework.Input.Buttons.DPadLeft) && !input.IsAnyButtonHeld(Microsoft.Xna.Framework.Input.Buttons.DPadRight) && !input.IsAnyButtonHeld(Microsoft.Xna.Framework.Input.Buttons.LeftThumbstickLeft) && !input.IsAnyButtonHeld(Microsoft.Xna.Framework.Input.Buttons.LeftThumbstickRight))
					{
						this.isRepeating = false;
						this.holdTime = 0f;
					}
					return;
				}
			}
		}
	}

	/// <summary>
	/// Steps forward with the same slide as a right move. In trial mode it keeps calling NextMap
	/// past locked maps with no attempt limit, so the loop ends only when NextMap reaches an
	/// unlocked map; allLocked keeps it from running when none exists.
	/// </summary>
	private void AdvanceToNextMap()
	{
		this.autoAdvanceTimer = 8f;
		this.scrollOffset = -1f;
		this.mapList.NextMap(this.filterMaps, this.mapType);
		if (GameProgress.isTrialMode)
		{
			while (!this.allLocked && this.mapList.SelectedMap.MedalsRequired > GameProgress.maxPlayers)
			{
				this.mapList.NextMap(this.filterMaps, this.mapType);
			}
		}
	}

	public override void Draw(float elapsed)
	{
		// Every colour below is scaled by the transition alpha, so the whole screen fades in and
		// out together.
		GetScreenManager().FadeScreen(GetTransitionAlpha() * 0.9f, 1);
		float titleScale = 0.7f;
		float descriptionScale = 0.4f;
		// Squared transition position, used to slide the footer: at 0 the footer sits 55 px above
		// the bottom edge, and at 1 it is 1000 px lower, off screen.
		float num = (float)System.Math.Pow((double)GetTransitionPosition(), 2.0);
		Microsoft.Xna.Framework.Graphics.Viewport viewport = GetScreenManager().GetGraphicsDevice().Viewport;
		Microsoft.Xna.Framework.Vector2 vector = new Microsoft.Xna.Framework.Vector2((float)viewport.Width, (float)viewport.Height);
		Microsoft.Xna.Framework.Vector2 vector2 = GetScreenManager().GetFont().MeasureString(this.mapList.SelectedMap.PrintName) * titleScale;
		// Centres the title in a 150 px column whose left edge is 253 px left of the screen
		// centre. On a 1280 px wide screen with a 100 px title, X = 640 - 253 + 25 = 412.
		Microsoft.Xna.Framework.Vector2 position = new Microsoft.Xna.Framework.Vector2((float)((int)(vector.X / 2f) - 253) + (150f - vector2.X) / 2f, (float)((int)(vector.Y / 2f) - 150));
		Microsoft.Xna.Framework.Vector2 vector3 = GetScreenManager().GetFont().MeasureString(this.mapList.SelectedMap.Description) * descriptionScale;
		// The description uses the same column and starts 4 px below the scaled title height.
		Microsoft.Xna.Framework.Vector2 position2 = new Microsoft.Xna.Framework.Vector2((float)((int)(vector.X / 2f) - 253) + (150f - vector3.X) / 2f, (int)(vector.Y / 2f - 150f) + (vector2.Y + 4f));
		Microsoft.Xna.Framework.Vector2 position3 = new Microsoft.Xna.Framework.Vector2((vector.X - (float)this.footerTexture.Width) / 2f, vector.Y - ((float)this.footerTexture.Height + 55f - 1000f * num));
		Microsoft.Xna.Framework.Color color = new Microsoft.Xna.Framework.Color(255, 255, 255) * GetTransitionAlpha();
		FloodedRenderEngine.Drawing.DrawingManager.DrawOnHudLayer(this.rightArrowTexture, new Microsoft.Xna.Framework.Vector2((vector.X - (float)this.rightArrowTexture.Width) / 2f + 350f, (vector.Y - (float)this.rightArrowTexture.Height) / 2f), color, 1);
		FloodedRenderEngine.Drawing.DrawingManager.DrawOnHudLayer(this.leftArrowTexture, new Microsoft.Xna.Framework.Vector2((vector.X - (float)this.leftArrowTexture.Width) / 2f - 350f, (vector.Y - (float)this.leftArrowTexture.Height) / 2f), color, 1);
		FloodedRenderEngine.Drawing.DrawingManager.DrawOnHudLayer(this.panelTexture, new Microsoft.Xna.Framework.Vector2((vector.X - (float)this.panelTexture.Width) / 2f, (vector.Y - (float)this.panelTexture.Height) / 2f), color, 1);
		if (this.mapList.SelectedMap.OverviewTexture != null)
		{
			// The overview image is stretched to a fixed 340x305 box, whatever its own size.
			FloodedRenderEngine.Drawing.DrawingManager.DrawOnHudLayer(this.mapList.SelectedMap.OverviewTexture, new Microsoft.Xna.Framework.Rectangle((int)(vector.X / 2f) - 70, (int)(vector.Y - (float)this.panelTexture.Height) / 2 + 40, 340, 305), color, 1);
		}
		FloodedRenderEngine.Drawing.DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), this.mapList.SelectedMap.PrintName, position, color, 0f, Microsoft.Xna.Framework.Vector2.Zero, titleScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f, 1);
		FloodedRenderEngine.Drawing.DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), this.mapList.SelectedMap.Description, position2, color, 0f, Microsoft.Xna.Framework.Vector2.Zero, descriptionScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f, 1);
		FloodedRenderEngine.Drawing.DrawingManager.DrawOnHudLayer(this.footerTexture, position3, color, 1);
		// vector4 walks across the footer, placing three icon and label pairs. Each label sits 46
		// px right of its icon and 3 px higher, and the gaps between pairs are fixed pixel steps.
		Microsoft.Xna.Framework.Vector2 vector4 = position3;
		vector4.X += 86f;
		vector4.Y += 19f;
		FloodedRenderEngine.Drawing.DrawingManager.DrawOnHudLayer(GetScreenManager().iconTexture, vector4, null, new Microsoft.Xna.Framework.Color(255, 255, 255) * GetTransitionAlpha(), 0f, Microsoft.Xna.Framework.Vector2.Zero, 0.4f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f, 1);
		vector4.X += 46f;
		vector4.Y -= 3f;
		FloodedRenderEngine.Drawing.DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), LocalizedStrings.LocalizedText014(), vector4, new Microsoft.Xna.Framework.Color(0, 0, 0) * GetTransitionAlpha(), 0f, Microsoft.Xna.Framework.Vector2.Zero, 0.5f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f, 1);
		vector4.X += 130f;
		vector4.Y += 3f;
		vector4.X += 46f;
		vector4.X += 170f;
		FloodedRenderEngine.Drawing.DrawingManager.DrawOnHudLayer(GetScreenManager().panelTexture, vector4, null, new Microsoft.Xna.Framework.Color(255, 255, 255) * GetTransitionAlpha(), 0f, Microsoft.Xna.Framework.Vector2.Zero, 0.4f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f, 1);
		vector4.X += 46f;
		vector4.Y -= 3f;
		FloodedRenderEngine.Drawing.DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), LocalizedStrings.LocalizedText027, vector4, new Microsoft.Xna.Framework.Color(0, 0, 0) * GetTransitionAlpha(), 0f, Microsoft.Xna.Framework.Vector2.Zero, 0.5f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f, 1);
		vector4.X += 228f;
		vector4.Y += 3f;
		FloodedRenderEngine.Drawing.DrawingManager.DrawOnHudLayer(GetScreenManager().overlayTexture, vector4, null, new Microsoft.Xna.Framework.Color(255, 255, 255) * GetTransitionAlpha(), 0f, Microsoft.Xna.Framework.Vector2.Zero, 0.4f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f, 1);
		vector4.X += 46f;
		vector4.Y -= 3f;
		FloodedRenderEngine.Drawing.DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), LocalizedStrings.LocalizedText034, vector4, new Microsoft.Xna.Framework.Color(0, 0, 0) * GetTransitionAlpha(), 0f, Microsoft.Xna.Framework.Vector2.Zero, 0.5f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f, 1);
		// Anchors the map-type preview (168x172) and its label. num4 is 0 when the preview is
		// drawn, so its 40 px step adds no offset.
		Microsoft.Xna.Framework.Vector2 position4 = new Microsoft.Xna.Framework.Vector2((float)((int)(vector.X / 2f) - 260), (float)((int)(vector.Y / 2f) - 30));
		int num4 = 0;
		string text = string.Empty;
		MapTextureCache.MapTextureEntry entry = this.mapTextures.GetEntry(this.mapList.SelectedMap.MapType);
		text = entry.Label;
		if (entry.Preview != null)
		{
			FloodedRenderEngine.Drawing.DrawingManager.DrawOnHudLayer(entry.Preview, new Microsoft.Xna.Framework.Rectangle((int)position4.X + 40 * num4, (int)position4.Y, 168, 172), color, 1);
		}
		num4++;
		Microsoft.Xna.Framework.Vector2 position5 = new Microsoft.Xna.Framework.Vector2((float)((int)position4.X + 87), (float)((int)position4.Y) + 175f);
		// The origin is half the measured text size, so the label is centred on position5.
		FloodedRenderEngine.Drawing.DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), text, position5, color, 0f, GetScreenManager().GetFont().MeasureString(text) * 0.5f, 0.4f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f, 1);
		// A locked selected map gets a full-size lock icon 70 px up and 285 px right of the
		// preview anchor.
		if (GameProgress.isTrialMode && this.mapList.SelectedMap.MedalsRequired > GameProgress.maxPlayers)
		{
			position4.Y -= 70f;
			position4.X += 285f;
			FloodedRenderEngine.Drawing.DrawingManager.DrawOnHudLayer(new FloodedRenderEngine.Drawing.DrawRequest(this.lockTexture, position4, true, 0f, Microsoft.Xna.Framework.Vector2.One, color), 1, FloodedRenderEngine.Drawing.DrawingBlendingType.AlphaBlend);
		}
		if (this.showCarousel)
		{
			int num5 = this.mapList.Maps.IndexOf(this.mapList.SelectedMap);
			// Three tiles sit left of the selected one. While sliding right (scrollOffset < 0)
			// there is one extra tile on the left, and the start X moves further left to fit it.
			int num6 = 3;
			int num7 = num6;
			float num8 = -80f;
			if (this.scrollOffset < 0f)
			{
				num7 = num6 + 1;
				num8 = -107f + -250f * (1f - (float)(num7 + 1) * 0.1f - this.scrollOffset * 0.1f);
			}
			int num9 = 0;
			num5 -= num7;
			// Starting tile scale. When settled it is 0.7, grows by 0.1 per tile to 1.0 at the
			// selected tile, then shrinks back, giving 7 tiles scaled 0.7 to 1.0 to 0.7.
			float num10 = 1f - (float)num7 * 0.1f - this.scrollOffset * 0.1f;
			Microsoft.Xna.Framework.Vector2 vector5 = new Microsoft.Xna.Framework.Vector2(num8 - this.scrollOffset * 250f * num10, 30f);
			bool flag = true;
			// One extra tile is drawn during a slide so the edge tile sliding in is visible.
			int num11 = ((this.scrollOffset == 0f) ? 7 : 8);
			int i = num5;
			while (num9 < num11)
			{
				Microsoft.Xna.Framework.Color color2 = color;
				// The pivot is the selected tile, or the tile after it while sliding left. From
				// the pivot on, scale shrinks instead of growing, and during a slide the pivot
				// scale is interpolated with scrollOffset so the size change animates.
				if (i == num5 + num7)
				{
					if (this.scrollOffset <= 0f)
					{
						flag = false;
						if (this.scrollOffset < 0f)
						{
							num10 = 1f + 0.1f * this.scrollOffset;
						}
					}
				}
				else if (this.scrollOffset > 0f && i == num5 + num7 + 1)
				{
					flag = false;
					if (this.scrollOffset > 0f)
					{
						num10 = 0.9f + 0.1f * this.scrollOffset;
					}
				}
				// Thin dark-grey bars mark the left edge of index 0 and the right edge of the last
				// index. i is still unwrapped here, so the bars appear only at the real ends of
				// the list, not on wrapped copies.
				if (i == 0 || i == this.mapList.Maps.Count - 1)
				{
					Microsoft.Xna.Framework.Rectangle rectangle = new Microsoft.Xna.Framework.Rectangle((int)(vector5.X - 8f * num10), (int)(vector5.Y + 0f * num10), (int)(2f * num10), (int)((float)this.selectedTileTexture.Height * num10));
					if (i > 0)
					{
						rectangle.X += (int)(250f * num10);
					}
					FloodedRenderEngine.Drawing.DrawingManager.DrawFilledRectangle(1, rectangle, Microsoft.Xna.Framework.Color.DarkGray * GetTransitionAlpha(), true, FloodedRenderEngine.Drawing.DrawingBlendingType.AlphaBlend);
				}
				if (i != num5 + num7)
				{
					FloodedRenderEngine.Drawing.DrawingManager.DrawOnHudLayer(this.tileTexture, vector5, null, color2, 0f, Microsoft.Xna.Framework.Vector2.Zero, num10, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f, 1);
				}
				else
				{
					// The selected tile gets a blue fill, inset 5 px from the sides and 10 px from
					// the top, beneath its highlighted frame.
					Microsoft.Xna.Framework.Rectangle rectangle2 = new Microsoft.Xna.Framework.Rectangle((int)(vector5.X + 5f * num10), (int)(vector5.Y + 10f * num10), (int)((float)(this.selectedTileTexture.Width - 10) * num10), (int)(((float)this.selectedTileTexture.Height - 15f) * num10));
					FloodedRenderEngine.Drawing.DrawingManager.DrawFilledRectangle(1, rectangle2, new Microsoft.Xna.Framework.Color(49, 89, 165) * GetTransitionAlpha(), true, FloodedRenderEngine.Drawing.DrawingBlendingType.AlphaBlend);
					FloodedRenderEngine.Drawing.DrawingManager.DrawOnHudLayer(this.selectedTileTexture, vector5, null, color2, 0f, Microsoft.Xna.Framework.Vector2.Zero, num10, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f, 1);
				}
				// Wraps the index once so tiles past either end show maps from the other end;
				// num12 restores the unwrapped i afterwards. One wrap can leave i out of range on
				// short lists, and the check below then skips the tile: with 2 maps, -4 becomes
				// -2.
				int num12 = i;
				if (i >= this.mapList.Maps.Count)
				{
					i -= this.mapList.Maps.Count;
				}
				else if (i < 0)
				{
					i = this.mapList.Maps.Count + i;
				}
				if (i < this.mapList.Maps.Count && i >= 0)
				{
					// Inside each tile, the map overview (90x80) sits at offset 120,35 and the
					// type preview (80x81) at 20,35, both scaled by the tile scale.
					Microsoft.Xna.Framework.Rectangle rectangle3 = new Microsoft.Xna.Framework.Rectangle((int)(vector5.X + 120f * num10), (int)(vector5.Y + 35f * num10), (int)(90f * num10), (int)(80f * num10));
					if (this.mapList.Maps[i].OverviewTexture != null)
					{
						FloodedRenderEngine.Drawing.DrawingManager.DrawOnHudLayer(this.mapList.Maps[i].OverviewTexture, rectangle3, color2, 1);
					}
					Microsoft.Xna.Framework.Rectangle rectangle4 = new Microsoft.Xna.Framework.Rectangle((int)(vector5.X + 20f * num10), (int)(vector5.Y + 35f * num10), (int)(80f * num10), (int)(81f * num10));
					if (this.mapTextures.GetEntry(this.mapList.Maps[i].MapType).Preview != null)
					{
						FloodedRenderEngine.Drawing.DrawingManager.DrawOnHudLayer(this.mapTextures.GetEntry(this.mapList.Maps[i].MapType).Preview, rectangle4, color2, 1);
					}
					if (GameProgress.isTrialMode && this.mapList.Maps[i].MedalsRequired > GameProgress.maxPlayers)
					{
						Microsoft.Xna.Framework.Vector2 position6 = vector5;
						position6.Y += 33f * num10;
						position6.X += 135f * num10;
						// The tile lock icon is drawn at 40% of the tile scale.
						FloodedRenderEngine.Drawing.DrawingManager.DrawOnHudLayer(new FloodedRenderEngine.Drawing.DrawRequest(this.lockTexture, position6, true, 0f, new Microsoft.Xna.Framework.Vector2(num10 * 0.4f), color), 1, FloodedRenderEngine.Drawing.DrawingBlendingType.AlphaBlend);
					}
				}
				i = num12;
				// Moves one tile width (250 px at this tile's scale) and grows or shrinks the next
				// tile's scale by 0.1.
				vector5.X += 250f * num10;
				if (flag)
				{
					num10 += 0.1f;
				}
				else
				{
					num10 -= 0.1f;
				}
				num9++;
				i++;
			}
		}
	}

	private void FinishLoading()
	{
		// Runs on the loader thread after every field is assigned, so base.LoadContent is reached
		// only once the list and textures exist.
		base.LoadContent();
	}

	private void LoadContentAsync()
	{
		// Works on a clone of the loaded map list; the clone's Maps is then replaced with the list
		// filtered by filterMaps and mapType, with 100 as the third argument.
		this.mapList = GetScreenManager().GetContent().Load<AbroniumData.MapList>(StringDecoder.GetString(279172041)).Clone() as AbroniumData.MapList;
		this.mapList.Maps = this.mapList.GetFilteredMapList(this.filterMaps, this.mapType, 100);
		// The texture cache is built from the already filtered list.
		this.mapTextures = new MapTextureCache(GetScreenManager().GetContent(), this.mapList);
		if (GameProgress.isTrialMode)
		{
			this.allLocked = true;
			for (int i = 0; i < this.mapList.Maps.Count; i++)
			{
				if (this.mapList.Maps[i].MedalsRequired <= GameProgress.maxPlayers)
				{
					this.allLocked = false;
					break;
				}
			}
		}
		// The filtered list must hold at least one map here, since an index is drawn from [0,
		// Count) and used at once.
		int index = AbroniumData.RandomMath.Random.Next(0, this.mapList.Maps.Count);
		this.mapList.SelectedMap = this.mapList.Maps[index];
		if (GameProgress.isTrialMode)
		{
			// allLocked is recomputed with the same scan as above. Then, as with the X-button
			// pick, up to 100 redraws look for an unlocked start map.
			this.allLocked = true;
			for (int j = 0; j < this.mapList.Maps.Count; j++)
			{
				if (this.mapList.Maps[j].MedalsRequired <= GameProgress.maxPlayers)
				{
					this.allLocked = false;
					break;
				}
			}
			int num = 0;
			while (!this.allLocked)
			{
				if (this.mapList.SelectedMap.MedalsRequired <= GameProgress.maxPlayers)
				{
					break;
				}
				if (num >= 100)
				{
					break;
				}
				index = AbroniumData.RandomMath.Random.Next(0, this.mapList.Maps.Count);
				this.mapList.SelectedMap = this.mapList.Maps[index];
				num++;
			}
		}
		// Asset names come from StringDecoder by numeric key; all seven textures are loaded before
		// FinishLoading runs.
		this.panelTexture = GetScreenManager().GetContent().Load<Microsoft.Xna.Framework.Graphics.Texture2D>(StringDecoder.GetString(279172088));
		this.footerTexture = GetScreenManager().GetContent().Load<Microsoft.Xna.Framework.Graphics.Texture2D>(StringDecoder.GetString(279171993));
		this.selectedTileTexture = GetScreenManager().GetContent().Load<Microsoft.Xna.Framework.Graphics.Texture2D>(StringDecoder.GetString(279172021));
		this.tileTexture = GetScreenManager().GetContent().Load<Microsoft.Xna.Framework.Graphics.Texture2D>(StringDecoder.GetString(279171925));
		this.rightArrowTexture = GetScreenManager().GetContent().Load<Microsoft.Xna.Framework.Graphics.Texture2D>(StringDecoder.GetString(279171956));
		this.leftArrowTexture = GetScreenManager().GetContent().Load<Microsoft.Xna.Framework.Graphics.Texture2D>(StringDecoder.GetString(279171861));
		this.lockTexture = GetScreenManager().GetContent().Load<Microsoft.Xna.Framework.Graphics.Texture2D>(StringDecoder.GetString(279171895));
		this.FinishLoading();
	}
}
