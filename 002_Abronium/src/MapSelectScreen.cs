/*
 * Shows a carousel of map screenshots and mode icons beside an animated column of arrows, and lets
 * the player open the marketplace or back out. LoadContent starts a background thread that loads
 * the textures and the filtered map list, and that thread then calls the base LoadContent. Update
 * advances a timer-driven slide between maps and a wave of arrow scales, and Draw reads the same
 * indices and slide value to place the images. HandleInput raises the purchase or cancel event
 * before exiting. Both events are subscribed through add and remove methods that use a
 * compare-and-swap loop instead of a lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using FloodedRenderEngine.Drawing;

using AbroniumData;

public sealed class MapSelectScreen : GameScreen
{
    private Texture2D _background;
    private Texture2D _arrow;
    private MapList _maps;
    private Dictionary<int, Texture2D> _modeIcons;
    private GameProgress Contrl;
    /// <summary>
    /// Index of the map sliding out. It stays -1 until the first switch, so Draw has no outgoing
    /// map to draw before then.
    /// </summary>
    private int _previousIndex;
    private int _currentIndex;
    /// <summary>
    /// Slide progress, from 1 right after a switch down to 0 once the current map has settled. Draw
    /// multiplies its 700-pixel offsets by this value.
    /// </summary>
    private float _slide;
    /// <summary>
    /// Seconds left before the next automatic switch. It counts down only while no slide is
    /// running.
    /// </summary>
    private float _switchTimer;
    /// <summary>
    /// The arrow that is currently growing. A value equal to the array length means every arrow has
    /// been shown.
    /// </summary>
    private int _arrowIndex;
    private EventHandler<EventArgs> _cancelled;
    private EventHandler<EventArgs> _purchaseRequested;
    /// <summary>
    /// One scale value per arrow. Draw loops over 7 arrows, so this length must stay 7.
    /// </summary>
    private float[] _arrowScales = new float[7];
    /// <summary>
    /// Seconds to wait after the last arrow before the wave restarts.
    /// </summary>
    private float _arrowPause = 6;

    public MapSelectScreen()
    {
        // Получаем настройки
        this.Contrl = GameHost.Config;

        // Сдвиг
        this._previousIndex = -1;
        this._currentIndex = 0;
        this._slide = 0.0f;
        this._switchTimer = 4.0f;

        SetTransitionOffTime(TimeSpan.FromSeconds(0.5));

        this.SetTransitionOnTime(TimeSpan.FromSeconds(0.5f));
    }

    /// <summary>
    /// Combines the handler onto the value that was read, then swaps the result in with
    /// CompareExchange only if the field still holds that value. If another thread changed the
    /// field first, the loop retries with the newer value, so neither change is lost.
    /// </summary>
    public void AddCancelled(EventHandler<EventArgs> handler)
    {
        EventHandler<EventArgs> current = this._cancelled;
        EventHandler<EventArgs> previous;

        do
        {
            previous = current;

            EventHandler<EventArgs> value = (EventHandler<EventArgs>)Delegate.Combine(previous, handler);

            current = Interlocked.CompareExchange(ref this._cancelled, value, previous);
        }
        while ((object)(current) != (object)(previous));
    }

    /// <summary>
    /// Same compare-and-swap loop, using Delegate.Remove. Removing a handler that was never added
    /// leaves the list as it was.
    /// </summary>
    public void RemoveCancelled(EventHandler<EventArgs> handler)
    {
        EventHandler<EventArgs> current = this._cancelled;
        EventHandler<EventArgs> previous;

        do
        {
            previous = current;

            EventHandler<EventArgs> value = (EventHandler<EventArgs>)Delegate.Remove(previous, handler);

            current = Interlocked.CompareExchange(ref this._cancelled, value, previous);
        }
        while ((object)(current) != (object)(previous));
    }

    /// <summary>
    /// Same retry loop as AddCancelled, applied to the purchase event.
    /// </summary>
    public void AddPurchaseRequested(EventHandler<EventArgs> handler)
    {
        EventHandler<EventArgs> current = this._purchaseRequested;
        EventHandler<EventArgs> previous;

        do
        {
            previous = current;

            EventHandler<EventArgs> value = (EventHandler<EventArgs>)Delegate.Combine(previous, handler);

            current = Interlocked.CompareExchange(ref this._purchaseRequested, value, previous);
        }
        while ((object)(current) != (object)(previous));
    }

    public void RemovePurchaseRequested(EventHandler<EventArgs> handler)
    {
        EventHandler<EventArgs> current = this._purchaseRequested;
        EventHandler<EventArgs> previous;

        do
        {
            previous = current;

            EventHandler<EventArgs> value = (EventHandler<EventArgs>)Delegate.Remove(previous, handler);

            current = Interlocked.CompareExchange(ref this._purchaseRequested, value, previous);
        }
        while ((object)(current) != (object)(previous));
    }

    /// <summary>
    /// Loading runs on a new thread, so this method returns before the textures and map list exist.
    /// The base LoadContent runs only at the end of LoadScreenContent.
    /// </summary>
    public override void LoadContent()
    {
        Thread loader = new Thread(new ThreadStart(LoadScreenContent));
        loader.Start();
    }

    void LoadBaseContent()
    {
        base.LoadContent();
    }

    public override void UnloadContent()
    {
        this._background = null;

        base.UnloadContent();
    }

    /// <summary>
    /// Runs on the loader thread. The filtered Maps list is assigned on the result of Clone, not on
    /// the instance the content manager returned.
    /// </summary>
    void LoadScreenContent()
    {
        string backgroundName = GetScreenManager().GetLocalizedAssetPath(StringDecoder.GetString(279172107));

        this._background = GetScreenManager().GetContent().Load<Texture2D>(backgroundName);

        this._arrow = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279172140));

        // Получаем список карт
        this._maps = GetScreenManager().GetContent().Load<MapList>(StringDecoder.GetString(279172041)).Clone() as MapList;

        // Filter maps
        this._maps.Maps = this._maps.GetFilteredMapList(true, 0, 1000);

        this._modeIcons = new Dictionary<int, Texture2D>();

        foreach (MapListItem item in this._maps.Maps)
        {
            // Icons are keyed by MapType, so maps of the same type share one icon. Its asset name
            // comes from the GameMode of the first map seen with that type.
            if (!this._modeIcons.ContainsKey((int)item.MapType))
            {
                this._modeIcons.Add((int)item.MapType, GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279172054) + item.GameMode));
            }
        }

        // When loading ends, an active screen that is not Dimmed is set to Idle.
        if (GetScreenManager().GetActiveScreen() != null && GetScreenManager().GetActiveScreen().GetState() != MainMenuScene.SceneState.Dimmed)
        {
            GetScreenManager().GetActiveScreen().SetState(MainMenuScene.SceneState.Idle);
        }

        // Runs last, so base loading happens only after this screen's own content is in place.
        LoadBaseContent();
    }

    // Обработка ввода
    public override void HandleInput(InputState input)
    {
        // The default purchasing player is config entry 4, cast to PlayerIndex. It is used when no
        // signed-in gamer matches the A press checked below.
        PlayerIndex playerIndex = (PlayerIndex)(this.Contrl[4].SettingValue);

        if (input.IsNewButtonPress(Buttons.A) || input.IsNewKeyPress(Keys.A))
        {
            // ищем игрока, нажавшего A
            for (int i = 0; i < Gamer.SignedInGamers.Count; i++)
            {
                // If more than one signed-in gamer pressed A, the last one in the list wins.
                if (input.IsNewButtonPress(Buttons.A, Gamer.SignedInGamers[i].PlayerIndex)
                    || input.IsNewKeyPress(Keys.A, Gamer.SignedInGamers[i].PlayerIndex))
                {
                    playerIndex = Gamer.SignedInGamers[i].PlayerIndex;
                }
            }

            // Если игрок подключен к Live и может покупать контент, то открываем Маркетплейс
            if (Gamer.SignedInGamers[playerIndex].IsSignedInToLive && Gamer.SignedInGamers[playerIndex].Privileges.AllowPurchaseContent)
            {
                // This branch is reached only when the player is on Live and may buy content. The
                // event fires only if the screen is not already exiting, but the marketplace opens
                // and the screen exits either way.
                if (this._purchaseRequested != null && !this.IsExiting())
                {
                    this._purchaseRequested.Invoke(this, EventArgs.Empty);
                }
                
                Guide.ShowMarketplace(playerIndex);
                ExitScreen();
            } // Если профиль не подключен к Live, выводим соответствующее сообщение
            else if (!Gamer.SignedInGamers[playerIndex].IsSignedInToLive)
            {
                // Not signed in to Live: a message box is stacked on top and this screen stays
                // open.
                MessageBoxScreen notSignedInMessage = new MessageBoxScreen(LocalizedStrings.LocalizedText061, LocalizedStrings.LocalizedText057);
                GetScreenManager().AddScreen(notSignedInMessage);
            }
            else // иначе показываю сообщение об отсутствии права на покупку
            {
                // Signed in but without the purchase privilege: a different message is shown, and
                // this screen stays open.
                MessageBoxScreen noPrivilegeMessage = new MessageBoxScreen(LocalizedStrings.LocalizedText061, LocalizedStrings.LocalizedText059);
                GetScreenManager().AddScreen(noPrivilegeMessage);
            }
        }
        else if (input.IsNewButtonPress(Buttons.B) || input.IsNewButtonPress(Buttons.Back))
        {
            // Only gamepad B and Back are checked here, while the A branch also accepts the
            // keyboard. The cancel event fires unless the screen is already exiting, then the
            // screen closes.
            if (this._cancelled != null && !this.IsExiting())
            {
                this._cancelled.Invoke(this, EventArgs.Empty);
            }
            ExitScreen();
        }
    }

    public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        // A switch can start only while no slide is running. When the timer drops below zero it
        // restarts at 4 seconds, slide jumps to 1, and the index moves on, wrapping to 0 past the
        // last map. With 3 maps the order is 0, 1, 2, 0.
        if (this._switchTimer > 0.0f && this._slide == 0.0f)
        {
            this._switchTimer -= elapsedTime;
            if (this._switchTimer < 0.0f)
            {
                this._switchTimer = 4.0f;
                this._slide = 1.0f;
                this._previousIndex = this._currentIndex;
                this._currentIndex++;
                if (this._currentIndex >= this._maps.Maps.Count)
                {
                    this._currentIndex = 0;
                }
            }
        }
        else
        {
            // Slide falls by 1.5 per second, so a switch takes about 0.67 seconds. The clamp at 0
            // lets the countdown resume.
            this._slide = Math.Max(0.0f, this._slide - elapsedTime * 1.5f);
        }

        // показ стрелок
        for (int i = 0; i < this._arrowScales.Length; i++)
        {
            // The active arrow grows by 4 per second and hands over to the next one once full,
            // 0.25 seconds after starting from zero. Every other arrow shrinks by 2 per second,
            // which produces a wave down the column.
            if (i == this._arrowIndex)
            {
                this._arrowScales[i] = Math.Min(1.0f, this._arrowScales[i] + elapsedTime * 4.0f);
                if (this._arrowScales[i] == 1.0f)
                {
                    this._arrowIndex++;
                }
            }
            else
            {
                this._arrowScales[i] = Math.Max(0.0f, this._arrowScales[i] - elapsedTime * 2.0f);
            }
        }

        // Когда все стрелки показаны, ждём и начинаем заново
        if (this._arrowIndex >= this._arrowScales.Length)
        {
            // Once every arrow has been shown, all of them shrink during the 6-second pause, and
            // then the wave restarts from the first arrow.
            this._arrowPause -= elapsedTime;
            if (this._arrowPause < 0)
            {
                this._arrowPause = 6.0f;
                this._arrowIndex = 0;
            }
        }

        // The base update runs after this screen's animation state has been advanced.
        base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
    }

    // Рисование
    public override void Draw(float elapsedTime)
    {
        // Полупрозрачная вуаль
        GetScreenManager().FadeScreen(GetTransitionAlpha() * 0.5f, 1);

        // Получаем значение высоты и длины экрана
        Viewport viewport = GetScreenManager().GetGraphicsDevice().Viewport;
        Vector2 screenSize = new Vector2((float)viewport.Width, (float)viewport.Height);

        // Every draw below is tinted by the transition alpha, so the whole screen fades with its
        // transition.
        Color color = new Color(255, 255, 255) * GetTransitionAlpha();

        // Рисуем текущий скриншот
        Texture2D texture = _maps.Maps[_currentIndex].OverviewTexture;

        // The incoming map's x moves from 1650 at slide 1 to 950 at slide 0, and is 1300 at slide
        // 0.5. The screenshot sits at y 350 and the icon at y 570, both centred on their origin.
        DrawingManager.DrawOnHudLayer(texture, new Vector2(950.0f + 700.0f * _slide, 350.0f), null, color, 0.0f,
            new Vector2(texture.Width * 0.5f, texture.Height * 0.5f), 1.0f, SpriteEffects.None, 0.0f, 1);

        texture = _modeIcons[(int)_maps.Maps[_currentIndex].MapType];
        DrawingManager.DrawOnHudLayer(texture, new Vector2(950.0f + 700.0f * _slide, 570.0f), null, color, 0.0f,
            new Vector2(texture.Width * 0.5f, texture.Height * 0.5f), 1.0f, SpriteEffects.None, 0.0f, 1);

        // The outgoing map is drawn only during a slide. Its x moves from 950 to 250 as slide
        // falls from 1 to 0, so at slide 0.5 it sits at 600, 700 pixels left of the incoming map.
        if (this._previousIndex >= 0 && this._slide > 0)
        {
            texture = _maps.Maps[_previousIndex].OverviewTexture;
            DrawingManager.DrawOnHudLayer(texture, new Vector2(950.0f - 700.0f * (1.0f - this._slide), 350.0f), null, color, 0.0f,
                new Vector2(texture.Width * 0.5f, texture.Height * 0.5f), 1.0f, SpriteEffects.None, 0.0f, 1);

            texture = _modeIcons[(int)_maps.Maps[_previousIndex].MapType];
            DrawingManager.DrawOnHudLayer(texture, new Vector2(950.0f - 700.0f * (1.0f - this._slide), 570.0f), null, color, 0.0f,
                new Vector2(texture.Width * 0.5f, texture.Height * 0.5f), 1.0f, SpriteEffects.None, 0.0f, 1);
        }

        // Рисуем подбой экрана
        DrawingManager.DrawOnHudLayer(_background, new Vector2(0, 0), color, 1);

        // Рисуем стрелки
        for (int i = 0; i < 7; i++)
        {
            // Each arrow sits 10 pixels left of and 32 pixels below the previous one, from (125,
            // 378) down to (65, 570). Its scale runs from 1.0 to 1.3 with its animation value.
            DrawingManager.DrawOnHudLayer(_arrow, new Vector2(125 - 10*i, 378 + i*32), null, color, 0.0f, Vector2.Zero,
                1.0f + 0.3f*(_arrowScales[i]), SpriteEffects.None, 0.0f, 1);
        }

        // Рисуем левый кружок вниз
        Vector2 hintPosition = new Vector2(100, screenSize.Y - 85);
        // The bottom hint row starts with the first icon at (100, height - 85). Its text is placed
        // 43 pixels right and 3 pixels up, at (143, height - 88).
        DrawingManager.DrawOnHudLayer(GetScreenManager().iconTexture, hintPosition, null, color, 0.0f, Vector2.Zero, 0.4f, SpriteEffects.None, 0.0f,
            1);
        // Рисуем текст
        hintPosition.X += 43;
        hintPosition.Y -= 3;
        DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), LocalizedStrings.LocalizedText014(), hintPosition, color, 0.0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0.0f, 1);

        // Рисуем правый кружок вниз
        hintPosition.X += 70;
        // The second icon goes back down to the icon row at (213, height - 85), and its text sits
        // at (256, height - 88).
        hintPosition.Y += 3;
        DrawingManager.DrawOnHudLayer(GetScreenManager().overlayTexture, hintPosition, null, color, 0.0f, Vector2.Zero, 0.4f, SpriteEffects.None, 0.0f,
            1);
        // Рисуем текст
        hintPosition.X += 43;
        hintPosition.Y -= 3;
        DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), LocalizedStrings.LocalizedText015, hintPosition, color, 0.0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0.0f, 1);

    }

}
