/*
 * Runs a carousel main menu. Callers register callbacks per action through the Add/Remove methods.
 * LoadContent then starts a thread that builds the CarouselMenu from whichever callbacks and
 * player are set at that moment and from Config[1], loads textures, and finally runs the base
 * load. HandleInput runs the selected item's handler on confirm and the back callbacks on cancel.
 * Update ticks the menu, and Draw renders the title, its icon and the carousel. menu stays null
 * until that thread assigns it, and Update, Draw and HandleInput all dereference it.
 */
using System;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.InputHandling;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public sealed class MainMenuScreen : GameScreen
{
	private Texture2D titleIcon;

	/// <summary>
	/// When true, confirm presses are ignored; cancel and carousel navigation still work.
	/// </summary>
	private bool confirmDisabled;

	private string title;

	private CarouselMenu menu;

	/// <summary>
	/// The join item is offered only when this is set and neither IsActive nor IsMarked, and only
	/// when Config[1] is not 1.
	/// </summary>
	private PlayerProfile player;

	/// <summary>
	/// Never put on a menu item directly; it is attached to the confirmation box opened by
	/// ConfirmPlay.
	/// </summary>
	private EventHandler<EventArgs> playHandler;

	/// <summary>
	/// Backs the play item. ConfirmPlay is appended to it during menu construction, so host
	/// callbacks registered earlier run alongside the confirmation.
	/// </summary>
	private EventHandler<EventArgs> hostHandler;

	private EventHandler<EventArgs> joinHandler;

	/// <summary>
	/// Runs only when the tutorial confirmation box is accepted.
	/// </summary>
	private EventHandler<EventArgs> tutorialHandler;

	private EventHandler<EventArgs> continueHandler;

	/// <summary>
	/// Raised on cancel before the screen exits.
	/// </summary>
	private EventHandler<EventArgs> backHandler;

	private EventHandler<EventArgs> optionsHandler;

	private EventHandler<EventArgs> creditsHandler;

	/// <summary>
	/// Receives ConfirmTutorial during menu construction and backs the tutorial item.
	/// </summary>
	private EventHandler<EventArgs> tutorialPromptHandler;

	/// <summary>
	/// The screen starts focused and takes half a second to transition each way.
	/// </summary>
	public MainMenuScreen(string title)
	{
		this.title = title;
		SetFocused(true);
		SetTransitionOffTime(TimeSpan.FromSeconds(0.5));
		SetTransitionOnTime(TimeSpan.FromSeconds(0.5));
	}

	public MainMenuScreen(string title, bool confirmDisabled)
		: this(title)
	{
		this.confirmDisabled = confirmDisabled;
	}

	/// <summary>
	/// Each Add/Remove method updates its field without locks. It combines with (or removes from) a
	/// snapshot, then retries with Interlocked.CompareExchange until no other thread replaced the
	/// field in between, so concurrent registrations are not lost.
	/// </summary>
	public void AddPlayHandler(EventHandler<EventArgs> handler)
	{
		EventHandler<EventArgs> eventHandler = playHandler;
		EventHandler<EventArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler<EventArgs> value = (EventHandler<EventArgs>)Delegate.Combine(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref this.playHandler, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	/// <summary>
	/// Delegate.Remove drops the last matching entry; removing a handler never added leaves the
	/// field unchanged.
	/// </summary>
	public void RemovePlayHandler(EventHandler<EventArgs> handler)
	{
		EventHandler<EventArgs> eventHandler = playHandler;
		EventHandler<EventArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler<EventArgs> value = (EventHandler<EventArgs>)Delegate.Remove(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref this.playHandler, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	/// <summary>
	/// Hosts added after the menu is built are not seen by the play item, which keeps the delegate
	/// value captured at that moment.
	/// </summary>
	public void AddHostHandler(EventHandler<EventArgs> handler)
	{
		EventHandler<EventArgs> eventHandler = hostHandler;
		EventHandler<EventArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler<EventArgs> value = (EventHandler<EventArgs>)Delegate.Combine(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref this.hostHandler, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	public void RemoveHostHandler(EventHandler<EventArgs> handler)
	{
		EventHandler<EventArgs> eventHandler = hostHandler;
		EventHandler<EventArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler<EventArgs> value = (EventHandler<EventArgs>)Delegate.Remove(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref this.hostHandler, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	/// <summary>
	/// Must be registered before the loading thread runs for the join item to appear.
	/// </summary>
	public void AddJoinHandler(EventHandler<EventArgs> handler)
	{
		EventHandler<EventArgs> eventHandler = joinHandler;
		EventHandler<EventArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler<EventArgs> value = (EventHandler<EventArgs>)Delegate.Combine(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref this.joinHandler, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	public void RemoveJoinHandler(EventHandler<EventArgs> handler)
	{
		EventHandler<EventArgs> eventHandler = joinHandler;
		EventHandler<EventArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler<EventArgs> value = (EventHandler<EventArgs>)Delegate.Remove(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref this.joinHandler, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	/// <summary>
	/// Captured when ConfirmTutorial runs, not when the menu is built.
	/// </summary>
	public void AddTutorialHandler(EventHandler<EventArgs> handler)
	{
		EventHandler<EventArgs> eventHandler = tutorialHandler;
		EventHandler<EventArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler<EventArgs> value = (EventHandler<EventArgs>)Delegate.Combine(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref this.tutorialHandler, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	public void RemoveTutorialHandler(EventHandler<EventArgs> handler)
	{
		EventHandler<EventArgs> eventHandler = tutorialHandler;
		EventHandler<EventArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler<EventArgs> value = (EventHandler<EventArgs>)Delegate.Remove(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref this.tutorialHandler, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	/// <summary>
	/// The continue item appears only when Config[1] is 1 and this is already set at load time.
	/// </summary>
	public void AddContinueHandler(EventHandler<EventArgs> handler)
	{
		EventHandler<EventArgs> eventHandler = continueHandler;
		EventHandler<EventArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler<EventArgs> value = (EventHandler<EventArgs>)Delegate.Combine(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref this.continueHandler, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	public void RemoveContinueHandler(EventHandler<EventArgs> handler)
	{
		EventHandler<EventArgs> eventHandler = continueHandler;
		EventHandler<EventArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler<EventArgs> value = (EventHandler<EventArgs>)Delegate.Remove(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref this.continueHandler, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	/// <summary>
	/// The same retry loop applies to the back callbacks read on cancel.
	/// </summary>
	public void AddBackHandler(EventHandler<EventArgs> handler)
	{
		EventHandler<EventArgs> eventHandler = backHandler;
		EventHandler<EventArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler<EventArgs> value = (EventHandler<EventArgs>)Delegate.Combine(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref this.backHandler, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	public void RemoveBackHandler(EventHandler<EventArgs> handler)
	{
		EventHandler<EventArgs> eventHandler = backHandler;
		EventHandler<EventArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler<EventArgs> value = (EventHandler<EventArgs>)Delegate.Remove(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref this.backHandler, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	/// <summary>
	/// Needed before loading for the options item to be added.
	/// </summary>
	public void AddOptionsHandler(EventHandler<EventArgs> handler)
	{
		EventHandler<EventArgs> eventHandler = optionsHandler;
		EventHandler<EventArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler<EventArgs> value = (EventHandler<EventArgs>)Delegate.Combine(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref this.optionsHandler, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	public void RemoveOptionsHandler(EventHandler<EventArgs> handler)
	{
		EventHandler<EventArgs> eventHandler = optionsHandler;
		EventHandler<EventArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler<EventArgs> value = (EventHandler<EventArgs>)Delegate.Remove(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref this.optionsHandler, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	/// <summary>
	/// Needed before loading for the credits item to be added.
	/// </summary>
	public void AddCreditsHandler(EventHandler<EventArgs> handler)
	{
		EventHandler<EventArgs> eventHandler = creditsHandler;
		EventHandler<EventArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler<EventArgs> value = (EventHandler<EventArgs>)Delegate.Combine(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref this.creditsHandler, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	public void RemoveCreditsHandler(EventHandler<EventArgs> handler)
	{
		EventHandler<EventArgs> eventHandler = creditsHandler;
		EventHandler<EventArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler<EventArgs> value = (EventHandler<EventArgs>)Delegate.Remove(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref this.creditsHandler, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	/// <summary>
	/// Each menu build appends ConfirmTutorial here again.
	/// </summary>
	private void AddTutorialPromptHandler(EventHandler<EventArgs> handler)
	{
		EventHandler<EventArgs> eventHandler = tutorialPromptHandler;
		EventHandler<EventArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler<EventArgs> value = (EventHandler<EventArgs>)Delegate.Combine(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref this.tutorialPromptHandler, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	/// <summary>
	/// Must run before the loading thread reads player, or the join item is left out.
	/// </summary>
	public void SetPlayer(PlayerProfile profile)
	{
		player = profile;
	}

	public override void LoadContent()
	{
		// Loading happens on a new thread, so LoadContent returns before the menu exists.
		new System.Threading.Thread(LoadMenuContent).Start();
	}

	public override void UnloadContent()
	{
		base.UnloadContent();
	}

	public override void HandleInput(InputState input)
	{
		if (input.IsConfirm() && !confirmDisabled)
		{
			// Confirm acts only when the selected index lies inside the menu and the item's
			// allowFullAlpha flag is set.
			if (menu.selection[0] >= 0 && menu.selection[0] < menu.Count && menu[menu.selection[0]].allowFullAlpha)
			{
				if (menu.GetActiveHandler() != null)
				{
					// GetActiveHandler is called twice: once for the null check and once to invoke
					// it.
					menu.GetActiveHandler()(this, EventArgs.Empty);
				}
				// Items whose keepFocus flag is set close this screen after their handler runs.
				if (menu[menu.selection[0]].keepFocus)
				{
					ExitScreen();
				}
			}
		}
		else if (input.IsCancel())
		{
			// Cancel raises the back callbacks, if any, and always exits.
			if (backHandler != null)
			{
				backHandler(this, EventArgs.Empty);
			}
			ExitScreen();
		}
		// Carousel input is processed on every call, after the confirm or cancel branch, even when
		// the screen has just begun exiting.
		menu.ProcessInput(input, this);
	}

	private void ConfirmTutorial(object sender, EventArgs e)
	{
		// tutorialHandler is read here, so callbacks added to it afterwards are not attached to
		// the box.
		MessageBoxScreen screen = new MessageBoxScreen(LocalizedStrings.LocalizedText215, LocalizedStrings.LocalizedText216);
		screen.AddAccepted(tutorialHandler);
		GetScreenManager().AddScreen(screen);
		ExitScreen();
	}

	private void ConfirmPlay(object sender, EventArgs e)
	{
		// playHandler is read at this moment; the menu closes while the confirmation box stays.
		MessageBoxScreen screen = new MessageBoxScreen(LocalizedStrings.LocalizedText213, LocalizedStrings.LocalizedText214);
		screen.AddAccepted(playHandler);
		GetScreenManager().AddScreen(screen);
		ExitScreen();
	}

	public override void Update(float elapsed, bool otherScreenHasFocus, bool coveredByOtherScreen)
	{
		// Relies on the loading thread having built menu already.
		menu.Tick(elapsed);
		base.Update(elapsed, otherScreenHasFocus, coveredByOtherScreen);
	}

	public override void Draw(float elapsed)
	{
		// The background is darkened to 90% of the transition alpha.
		GetScreenManager().FadeScreen(GetTransitionAlpha() * 0.9f, 1);
		float num = 0.7f;
		Viewport viewport = GetScreenManager().GetGraphicsDevice().Viewport;
		Vector2 vector = new Vector2(viewport.Width, viewport.Height);
		// The title block is centered horizontally, 250 pixels above the screen center.
		Vector2 position = vector * 0.5f - new Vector2(0f, 250f);
		Color color = new Color(255, 255, 255) * GetTransitionAlpha();
		// Origins shift the icon and the scaled title so the pair is centered on position.
		// Example: a title 200 pixels wide and a 64-pixel icon give icon origin 32+70+10 = 112, so
		// the icon spans -112 to -48. The text origin is 100-60 = 40, scaled by 0.7, so the text
		// spans -28 to +112.
		DrawingManager.DrawOnHudLayer(titleIcon, position - new Vector2(0f, 0f), null, new Color(255, 255, 255) * GetTransitionAlpha(), 0f, new Vector2((float)titleIcon.Width * 0.5f, (float)titleIcon.Height * 0.5f) + new Vector2(GetScreenManager().GetFont().MeasureString(title).X * 0.5f * num + 10f, 0f), 1f, SpriteEffects.None, 0f, 1);
		DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), title, position, color, 0f, GetScreenManager().GetFont().MeasureString(title) * 0.5f - new Vector2(((float)titleIcon.Width * 0.5f + 10f) / num, 0f), num, SpriteEffects.None, 0f, 1);
		menu.DrawCarousel(elapsed, GetTransitionPosition(), GetScreenManager().GetFont(), 1);
	}

	private void LoadBaseContent()
	{
		base.LoadContent();
	}

	private void LoadMenuContent()
	{
		CarouselMenu.LoadArrowAssets(GetScreenManager().GetContent());
		menu = new CarouselMenu(true, 4);
		// Items are added in a fixed order: continue, options, credits, an item without a handler,
		// then tutorial or join, then play.
		if (GameHost.Config[1].SettingValue == 1 && continueHandler != null)
		{
			menu.Add(new MenuItem(LocalizedStrings.LocalizedText188, GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279180075)), continueHandler));
		}
		if (optionsHandler != null)
		{
			menu.Add(new MenuItem(LocalizedStrings.LocalizedText151, GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279179970)), optionsHandler, false, true));
		}
		if (creditsHandler != null)
		{
			menu.Add(new MenuItem(LocalizedStrings.LocalizedText139, GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279180025)), creditsHandler, false, true));
		}
		// Always added, and built without a handler argument.
		menu.Add(new MenuItem(LocalizedStrings.LocalizedText191, GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279179923))));
		// The starting selection comes from MenuItem's static instanceCount, not from menu.Count.
		menu.selection[0] = MenuItem.instanceCount - 1;
		// With Config[1] at 1, the tutorial item replaces the join item.
		if (GameHost.Config[1].SettingValue == 1)
		{
			if (tutorialHandler != null)
			{
				AddTutorialPromptHandler(ConfirmTutorial);
				menu.Add(new MenuItem(LocalizedStrings.LocalizedText215, GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279179852)), tutorialPromptHandler, false, true));
			}
		}
		else if (player != null && !player.IsActive && !player.IsMarked && joinHandler != null)
		{
			menu.Add(new MenuItem(LocalizedStrings.LocalizedText189, GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279179875)), joinHandler));
		}
		if (playHandler != null)
		{
			// The play item carries hostHandler as combined at this point, including ConfirmPlay.
			AddHostHandler(ConfirmPlay);
			menu.Add(new MenuItem(LocalizedStrings.LocalizedText187, GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279168315)), hostHandler, false, true));
		}
		titleIcon = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279179796));
		// The base content load runs last, on the loading thread.
		LoadBaseContent();
	}
}
