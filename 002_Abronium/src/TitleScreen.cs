/*
 * Runs the title sequence: a background thread loads the title textures and particle effects, an
 * intro drops the title in with a shake and smoke, and a press-start phase fades it into the menu
 * background. ActivateItem either opens the sign-in guide, when no player index is recorded, or
 * the storage selector for the recorded player; the selector callback initializes the game config
 * on another thread. Update advances chained fade values such as footerAlpha, titleDrop,
 * revealProgress and promptAlpha, and Draw turns them into positions and alphas. Once storage is
 * chosen and every fade reaches zero, the screen exits and opens the main menu.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.SceneItems.TileGridClasses;
using AbroniumData;
using Abronium;

public sealed class TitleScreen : GameScreen2
{
    private enum IntroPhase
    {
        Finished,
        Intro,
        PressStart,
    }

    private Texture2D backgroundTexture;
    private Effect backgroundEffect;
    private bool storageReady;
    private float loadingAlpha;
    private MainMenuScene menuScene;
    private MainMenuScreen2 mainMenu;
    private float waveTime;
    private Texture2D menuLogoTexture;
    private Texture2D titleTexture;
    private Texture2D subtitleTexture;
    private Texture2D footerTexture;
    private float titleDrop;
    private float footerAlpha;
    private float menuAlpha;
    private float revealProgress;
    private float hintProgress;
    private float revealDelay;
    private float promptAlpha;
    private bool particlesSpawned;
    private bool storageSelected;
    private bool skipRequested;
    private Effect transitionEffect;
    private Texture2D transitionTexture;
    private IconText promptText;
    private ParticleEffectManager particles;
    private EventHandler<SignedInEventArgs> signedInHandler;
    private bool signInPending;
    private bool signInCompleted;
    /// <summary>
    /// Static, so they outlive the instance; AssetsLoaded also gates input and the menu part of
    /// Draw.
    /// </summary>
    public static bool AssetsLoaded;
    public static bool AssetsInitialized;
    private IntroPhase phase = IntroPhase.Intro;
    private float titleAlpha = 1f;
    /// <summary>
    /// Starts at 0.4: after the title lands the shake lasts 0.4 of elapsed time, strong while above
    /// 0.3 and weak after.
    /// </summary>
    private float shakeTimer = 0.4f;
    /// <summary>
    /// selectorPlayer is the player the storage selector was opened for, -1 when none; ii is the
    /// candidate player from input or sign-in, -1 when none.
    /// </summary>
    private int selectorPlayer = -1;
    private int ii = -1;

    public TitleScreen()
    {
        SetTransitionOffTime(TimeSpan.FromSeconds(1d));
        SetTransitionOnTime(TimeSpan.FromSeconds(0.4));
        signedInHandler = new EventHandler<SignedInEventArgs>(OnGamerSignedIn);
        signInPending = false;
        signInCompleted = false;
    }

    public override void LoadContent()
    {
        // Loading runs on its own thread; the base content step happens only when LoadAssets
        // reaches MarkLoaded.
        new Thread(new ThreadStart(LoadAssets)).Start();
    }

    private void InitializeSharedAssets()
    {
        if (AssetsInitialized)
            return;

        AssetsInitialized = true;
        ScoreboardScreen.LoadTextures(GetScreenManager().GetContent());

        // Builds the shared default tile material once: one MaterialTile per TileSet entry, its
        // rectangle from X, Y, W, H and its list index i passed to Initialize, with animated tiles
        // also listed in the active scene.
        if (GameProgress.defaultMaterial == null)
        {
            Material material = new Material();
            material.Texture = GetScreenManager().GetContent().Load<Texture2D>(Path.Combine(StringDecoder.GetString(279181452), StringDecoder.GetString(279173813)));
            TileSet tileSet = GetScreenManager().GetContent().Load<TileSet>(Path.Combine(StringDecoder.GetString(279181452), StringDecoder.GetString(279181463)));
            ((FloodedAsset)material).Name = tileSet.MaterialName;

            for (int i = 0; i < tileSet.Tiles.Count; i++)
            {
                MaterialTile tile = new MaterialTile();
                tile.AnimationProperties = tileSet.Tiles[i].AnimationProperties;
                tile.TileName = tileSet.Tiles[i].TileName;
                tile.Initialize(material, new Rectangle(tileSet.Tiles[i].X, tileSet.Tiles[i].Y, tileSet.Tiles[i].W, tileSet.Tiles[i].H), i);
                if (tile.IsAnimated)
                    SceneManager.ActiveScene.AnimatedTiles.Add(tile);
                material.Tiles.Add(tile);
            }

            GameProgress.defaultMaterial = material;
        }

        if (GameProgress.objectSettings == null)
        {
            GameProgress.objectSettings = new Dictionary<int, GameplayObjectSetting>();
            ObjectSettings settings = GetScreenManager().GetContent().Load<ObjectSettings>(StringDecoder.GetString(279181472));
            // Settings are keyed by SettingID, and Dictionary.Add throws if two settings share an
            // id.
            foreach (GameplayObjectSetting setting in settings.GameplayObjectSettings)
                GameProgress.objectSettings.Add(setting.SettingID, setting);
        }

        menuScene = new MainMenuScene();
        menuScene.SetScreenManager(GetScreenManager());
        menuScene.LoadContent();

        mainMenu = new MainMenuScreen2();
        mainMenu.SetScreenManager(GetScreenManager());
        mainMenu.LoadContent();

        menuLogoTexture = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279181379));
        transitionTexture = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279181409));
        transitionEffect = GetScreenManager().GetContent().Load<Effect>(StringDecoder.GetString(279174952));
        backgroundTexture = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279171638));
        backgroundEffect = GetScreenManager().GetContent().Load<Effect>(StringDecoder.GetString(279171541));

        // Set last, so code that checks AssetsLoaded sees every texture, effect and menu above
        // already assigned.
        AssetsLoaded = true;
    }

    public override void UnloadContent()
    {
        menuLogoTexture = null;
        titleTexture = null;
        subtitleTexture = null;
        footerTexture = null;
        transitionEffect = null;
        transitionTexture = null;

        particles.UnregisterParticleEffect(11);
        particles.UnregisterParticleEffect(12);
        particles = null;

        SignedInGamer.SignedIn -= signedInHandler;

        // Clearing the statics makes the next title screen run InitializeSharedAssets again, which
        // rebuilds the menus but keeps defaultMaterial and objectSettings, since they are no
        // longer null.
        AssetsLoaded = false;
        AssetsInitialized = false;
        base.UnloadContent();
    }

    public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        // Prompt and title fade at 3 per second, then the footer and then the menu logo at 1 per
        // second each, so from full alpha about 0.33 + 1 + 1 seconds pass before the menu can
        // open.
        if (storageSelected)
        {
            // Fade everything out before opening the menu
            if (promptAlpha > 0f)
                promptAlpha -= elapsedTime * 3f;
            if (titleAlpha > 0f)
                titleAlpha -= elapsedTime * 3f;

            if (titleAlpha <= 0f)
            {
                titleAlpha = 0f;
                if (footerAlpha > 0f)
                {
                    footerAlpha -= elapsedTime;
                }
                else
                {
                    footerAlpha = 0f;
                    if (menuAlpha > 0f)
                    {
                        menuAlpha -= elapsedTime * 1f;
                    }
                    else
                    {
                        menuAlpha = 0f;
                        // Waits here, also skipping base.Update, until content, shared assets and
                        // the config thread started in OnStorageSelected are all done.
                        if (!GameRoot.contentReady || !AssetsLoaded || !storageReady)
                            return;

                        // The IsExiting check keeps later frames from opening the menu again after
                        // ExitScreen.
                        if (!IsExiting())
                        {
                            if (GetScreenManager().GetActiveScreen() == null)
                                GetScreenManager().AddScreen(menuScene);
                            OpenMainMenu();
                        }
                    }
                }
            }
        }
        else
        {
            // A sign-in recorded by OnGamerSignedIn is used only after the Guide closes;
            // ActivateItem(0) then moves on to the storage selector.
            if (signInCompleted && !Guide.IsVisible)
            {
                signInCompleted = false;
                ActivateItem(0);
            }

            if (phase == IntroPhase.Intro)
            {
                // A skip counts only once content and shared assets are ready; it sets revealDelay
                // to 0 so the reveal starts as soon as the title has faded.
                if (skipRequested && GameRoot.contentReady && AssetsLoaded)
                {
                    phase = IntroPhase.PressStart;
                    shakeTimer = 0f;
                    revealDelay = 0f;
                }
                else if (footerAlpha < 1f)
                {
                    // The footer fades in at 1 per second, then titleDrop climbs at 0.25 per
                    // second, so the title takes about 4 seconds to land.
                    footerAlpha += elapsedTime;
                }
                else
                {
                    footerAlpha = 1f;
                    if (titleDrop < 1f)
                    {
                        titleDrop += elapsedTime * 0.25f;
                    }
                    else
                    {
                        // Once titleDrop reaches 1 the shake timer counts down from 0.4; when it
                        // runs out the phase becomes PressStart with a reveal delay of 1.
                        if (shakeTimer > 0f)
                        {
                            shakeTimer -= elapsedTime;
                        }
                        else if (shakeTimer < 2f)
                        {
                            phase = IntroPhase.PressStart;
                            revealDelay = 1f;
                            shakeTimer = 0f;
                        }

                        // titleDrop is above 1 only on the frame it overshoots; clamping it means
                        // the landing sounds play once.
                        if (titleDrop > 1f)
                        {
                            titleDrop = 1f;
                            SoundManager.PlayCue2(EventCategory.UI_menu, StringDecoder.GetString(279181339));
                            SoundManager.PlayCue2(EventCategory.Weapons_action, StringDecoder.GetString(279169871));
                        }
                    }

                    // Fires once, at titleDrop 0.98, about 3.9 seconds into the drop: smoke
                    // effects 11 and 12 appear at the left and right edges of the centered title,
                    // 40 below the screen middle.
                    if (titleDrop > 0.98 && !particlesSpawned)
                    {
                        Viewport viewport = GetScreenManager().GetGraphicsDevice().Viewport;
                        particles.SpawnEffect(11, new Vector2((viewport.Width - titleTexture.Width) * 0.5f, viewport.Height * 0.5f + 40f), Color.Gray);
                        particles.SpawnEffect(12, new Vector2((viewport.Width + titleTexture.Width) * 0.5f, viewport.Height * 0.5f + 40f), Color.Gray);
                        particlesSpawned = true;
                    }
                }
            }
            else if (phase == IntroPhase.PressStart)
            {
                // PressStart waits, skipping base.Update, until content and shared assets are
                // ready.
                if (!GameRoot.contentReady || !AssetsLoaded)
                    return;

                if (GetScreenManager().GetActiveScreen() == null)
                    GetScreenManager().AddScreen(menuScene);

                menuAlpha = 1f;

                // After a skip the title fades at 2 per second, otherwise at 0.3 per second, about
                // 3.3 seconds from full.
                if (skipRequested)
                {
                    if (titleAlpha > 0f)
                        titleAlpha -= elapsedTime * 2f;
                }
                else if (titleAlpha > 0f)
                {
                    titleAlpha -= elapsedTime * 0.3f;
                }

                if (titleAlpha <= 0f)
                {
                    titleAlpha = 0f;
                    GetScreenManager().GetActiveScreen().SetState(MainMenuScene.SceneState.Active);

                    if (footerAlpha > 0f)
                        footerAlpha -= elapsedTime;
                    else
                        footerAlpha = 0f;

                    // revealDelay drains at 0.75 per second (1.33 seconds from 1, none after a
                    // skip), then revealProgress fills at 0.55 per second (about 1.8 seconds),
                    // hintProgress at 2 per second and promptAlpha at 1 per second.
                    revealDelay -= elapsedTime * 0.75f;
                    if (revealDelay < 0f)
                    {
                        revealDelay = 0f;
                        revealProgress += elapsedTime * 0.55f;
                        if (revealProgress >= 1f)
                        {
                            revealProgress = 1f;
                            hintProgress += elapsedTime * 2f;
                            if (hintProgress >= 1f)
                            {
                                hintProgress = 1f;
                                if (storageSelected)
                                    phase = IntroPhase.Finished;

                                promptAlpha += elapsedTime * 1f;
                                if (promptAlpha > 1f)
                                    promptAlpha = 1f;
                            }
                        }
                    }
                }
            }
        }

        base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
    }

    /// <summary>
    /// Advances waveTime and returns a point on a unit circle centered at (-0.7, -0.5); Draw calls
    /// it at speed 0.8 and scales by 0.25, so the background offset circles (-0.175, -0.125) with
    /// radius 0.25, one turn about every 7.85 seconds.
    /// </summary>
    private Vector2 GetWaveOffset(float elapsedTime, float speed)
    {
        waveTime += elapsedTime;
        double angle = waveTime * speed;
        float x = (float)Math.Cos(angle);
        float y = (float)Math.Sin(angle);
        x -= 0.7f;
        y -= 0.5f;
        return new Vector2(x, y);
    }

    public override void HandleInput(InputState input)
    {
        if (!AssetsLoaded)
            return;

        // Input is read only before storage is chosen, with no sign-in waiting to be used and
        // selectorPlayer at -1 or 0.
        if (!storageSelected && !signInCompleted && selectorPlayer < 1)
        {
            // ii is cleared on each call, so it holds the last player in the signed-in list who
            // pressed A, Start, the A key or Enter this time, or -1 if none did or nobody is
            // signed in.
            ii = -1;
            for (int i = 0; i < Gamer.SignedInGamers.Count; i++)
            {
                PlayerIndex player = Gamer.SignedInGamers[i].PlayerIndex;
                if (input.IsNewButtonPress(Buttons.A, player) || input.IsNewButtonPress(Buttons.Start, player) || input.IsNewKeyPress(Keys.A, player) || input.IsNewKeyPress(Keys.Enter, player))
                {
                    // During the intro a press only requests a skip and returns before
                    // base.HandleInput.
                    if (phase == IntroPhase.Intro)
                    {
                        skipRequested = true;
                        return;
                    }

                    signInCompleted = false;
                    signInPending = false;
                    ii = (int)player;
                }
            }
            base.HandleInput(input);
        }
    }

    private void OnGamerSignedIn(object sender, SignedInEventArgs e)
    {
        // Only a sign-in that ActivateItem asked for through signInPending is recorded; Update
        // then waits for the Guide to close before using it.
        if (!storageSelected && selectorPlayer < 1 && signInPending && !signInCompleted)
        {
            ii = -1;
            ii = (int)e.Gamer.PlayerIndex;
            signInCompleted = true;
            signInPending = false;
        }
    }

    protected override void ActivateItem(int index)
    {
        if (!AssetsLoaded || storageSelected)
        {
            signInPending = false;
            ii = -1;
            return;
        }

        int selection = index;
        if (selection != 0)
            return;

        // With a candidate player and no selector opened yet, records that player and opens the
        // storage selector; nothing happens while the Guide is visible.
        if (ii >= 0 && selectorPlayer < 0)
        {
            if (!Guide.IsVisible)
            {
                selectorPlayer = ii;
                StorageDevice.BeginShowSelector((PlayerIndex)ii, new AsyncCallback(OnStorageSelected), null);
                return;
            }
        }
        else if (ii == -1)
        {
            // With no candidate player, opens a one-pane sign-in that does not require an online
            // profile, and marks it pending for OnGamerSignedIn.
            Guide.ShowSignIn(1, false);
            signInPending = true;
        }
    }

    public override void PreRender(float elapsedTime)
    {
        // promptText is rendered through the screen manager's sprite batch here; Draw only places
        // it and fades it by promptAlpha times menuAlpha.
        promptText.Render(GetScreenManager().GetSpriteBatch());
        base.PreRender(elapsedTime);
    }

    public override void Draw(float elapsedTime)
    {
        // Quartic easing: at titleDrop 0.5 titleEase is 0.0625, so the title sits at 279 - 0.9375
        // * 800 = -471 and the subtitle at 384 + 0.9375 * 600 = 946.5; at 1 they rest at 279 and
        // 384.
        float titleEase = (float)Math.Pow(titleDrop, 4d);
        float reveal = (float)Math.Pow(revealProgress, 0.9f);
        float shake = 0f;

        // Shake is 5 to 8 while the timer is above 0.3 and -1 to 2 after; the (int) casts below
        // drop the fraction, so 7.6 gives 7.
        if (titleDrop >= 1f && shakeTimer > 0.3)
            shake = RandomMath.RandomBetween(5f, 8f);
        else if (titleDrop >= 1f && shakeTimer > 0d)
            shake = RandomMath.RandomBetween(-1f, 2f);

        Vector2 logoPosition, position;

        if (AssetsLoaded)
        {
            Viewport viewport = GetScreenManager().GetGraphicsDevice().Viewport;
            logoPosition = new Vector2((viewport.Width - menuLogoTexture.Width) / 2 + 160, (float)((GetScreenManager().GetGraphicsDevice().Viewport.Height - menuLogoTexture.Height) / 2));

            backgroundEffect.Parameters[StringDecoder.GetString(279171581)].SetValue(GetWaveOffset(elapsedTime, 0.8f) * 0.25f);
            transitionEffect.Parameters[StringDecoder.GetString(279174190)].SetValue(40f);
            // One minus the reveal plus the faded share of the menu, capped at 1: reveal 0.5 with
            // menuAlpha 1 gives 0.5, and reveal 1 with menuAlpha 0.4 gives 0.6.
            transitionEffect.Parameters[StringDecoder.GetString(279174206)].SetValue(Math.Min(1f, 1f - reveal + (1f - menuAlpha)));

            // The transition texture and effect are used until the reveal completes, then the
            // background texture with its wave effect; the logo is drawn inside the same Begin and
            // End effect pair.
            if (reveal < 1f)
            {
                DrawingManager.DrawOnHudLayer(new DrawRequest(transitionTexture, Vector2.Zero, false, null, 0f, Vector2.Zero, Vector2.Zero, false, Color.White, false, false, null, transitionEffect, EffectRequestType.Begin, true), 1, DrawingBlendingType.AlphaBlend);
            }
            else
            {
                DrawingManager.DrawOnHudLayer(new DrawRequest(backgroundTexture, Vector2.Zero, false, null, 0f, Vector2.Zero, Vector2.Zero, false, Color.White, false, false, null, backgroundEffect, EffectRequestType.Begin, true), 1, DrawingBlendingType.AlphaBlend);
            }

            DrawingManager.DrawOnHudLayer(new DrawRequest(menuLogoTexture, logoPosition, true, null, 0f, Vector2.One, Vector2.Zero, false, new Color(255, 255, 255) * menuAlpha, false, false, null), 1, DrawingBlendingType.AlphaBlend);
            DrawingManager.DrawOnHudLayer(new DrawRequest(null, Vector2.Zero, false, null, 0f, Vector2.Zero, Vector2.Zero, false, Color.White, false, false, null, null, EffectRequestType.End, false), 1, DrawingBlendingType.AlphaBlend);
        }

        // Subtitle rises from below
        position = new Vector2((float)((GetScreenManager().GetGraphicsDevice().Viewport.Width - subtitleTexture.Width) / 2 - 4), (int)shake + 384f + (1f - titleEase) * 600f);
        DrawingManager.DrawOnHudLayer(new DrawRequest(subtitleTexture, position, true, null, 0f, Vector2.One, Vector2.Zero, false, new Color(255, 255, 255) * titleAlpha, false, false, null), 1, DrawingBlendingType.AlphaBlend);

        DrawingManager.DrawOnHudLayer(new DrawRequest(footerTexture, new Vector2(0f, (float)((int)shake + GetScreenManager().GetGraphicsDevice().Viewport.Height - footerTexture.Height)), true, null, 0f, Vector2.One, Vector2.Zero, false, new Color(255, 255, 255) * footerAlpha, false, false, null), 1, DrawingBlendingType.AlphaBlend);

        // Title drops from above
        position = new Vector2((float)((GetScreenManager().GetGraphicsDevice().Viewport.Width - titleTexture.Width) / 2), (int)shake + 279f - (1f - titleEase) * 800f);
        DrawingManager.DrawOnHudLayer(new DrawRequest(titleTexture, position, true, null, 0f, Vector2.One, Vector2.Zero, false, new Color(255, 255, 255) * titleAlpha, false, false, null), 1, DrawingBlendingType.AlphaBlend);

        if (revealProgress >= 1f)
        {
            promptText.DrawOnHud(new Vector2(GetScreenManager().GetGraphicsDevice().Viewport.Width - promptText.GetSize().X - 165f, (float)(GetScreenManager().GetGraphicsDevice().Viewport.Height - 150)), promptAlpha * menuAlpha, 1);
        }

        if (particles != null)
            DrawingManager.DrawGPUParticles(1);

        // While the config thread started by OnStorageSelected is running, a loading text fades in
        // at 0.2 per second up to 0.3, which takes 1.5 seconds.
        if (storageSelected && !storageReady)
        {
            loadingAlpha = Math.Min(loadingAlpha + elapsedTime * 0.2f, 0.3f);
            DrawingManager.DrawOnHudLayer(new DrawRequest(GetScreenManager().GetFont(), LocalizedStrings.LocalizedText114, DrawingManager.Cameras[DrawingManager.ActiveDrawingCamera].ScreenCenter,
                GetScreenManager().GetFont().MeasureString(LocalizedStrings.LocalizedText114) * 0.5f, false, true, 0f, Vector2.One,
                new Color(1f, 1f, 1f) * loadingAlpha), 1, DrawingBlendingType.AlphaBlend);
        }
    }

    protected void OnStorageSelected(IAsyncResult result)
    {
        if (result.IsCompleted)
        {
            StorageDevice device = StorageDevice.EndShowSelector(result);
            // A null device means nothing was chosen; selectorPlayer goes back to -1 so
            // ActivateItem can open the selector again.
            if (device != null)
            {
                // Config setup runs on its own thread, and storageReady is set only when it
                // finishes; Update waits on that before opening the menu.
                new Thread(() =>
                {
                    GameHost.Config = new GameProgress();
                    GameHost.Config.Initialize(device, (PlayerIndex)selectorPlayer);
                    SoundManager.ApplyGlobalVariables();
                    storageReady = true;
                }).Start();
                // Set at once, before the thread ends, so the fade-out and the loading text start
                // while the config loads.
                storageSelected = true;
                return;
            }
            selectorPlayer = -1;
        }
    }

    private void OpenMainMenu()
    {
        ExitScreen();
        mainMenu.LoadSettings();
        GetScreenManager().AddScreen(mainMenu);
    }

    /// <summary>
    /// Empty override, so cancelling does nothing and the base CancelItem is not called.
    /// </summary>
    protected override void CancelItem()
    {
    }

    private void MarkLoaded()
    {
        base.LoadContent();
    }

    private void LoadAssets()
    {
        promptText = new IconText(LocalizedStrings.LocalizedText124, 0.7f, GetScreenManager().GetSpriteBatch());
        titleTexture = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279181355));
        subtitleTexture = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279181259));
        footerTexture = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279181284));

        if (SceneManager.ParticleEffectManager == null)
            SceneManager.ParticleEffectManager = new ParticleEffectManager(GetScreenManager().GetContent(), GetScreenManager().GetGraphicsDevice());

        particles = SceneManager.ParticleEffectManager;
        particles.RegisterParticleEffect(11, GameTypes.ParticleEffectType.IntroSmokeLeft.ToString(), 1);
        particles.RegisterParticleEffect(12, GameTypes.ParticleEffectType.IntroSmokeRight.ToString(), 1);

        SignedInGamer.SignedIn += signedInHandler;

        MarkLoaded();

        // Shared assets are built here only if GameRoot.contentReady is already true, and the call
        // is skipped once AssetsLoaded is set.
        if (GameRoot.contentReady && !AssetsLoaded)
            InitializeSharedAssets();
    }
}
