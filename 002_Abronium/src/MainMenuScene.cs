/*
 * Runs the animated main-menu backdrop as a GameScreen. LoadContent loads the panel textures, a
 * cloned background shader with three textures, a sun, ten asteroids and the menu music cue, then
 * starts the music. Update moves the sun and asteroids and drives five visibility values (sun,
 * title, corner, bottom panel, overlay). Each value moves toward a target chosen by the SceneState
 * given to SetState, and the speed is scaled by the screen transition. Update also animates the
 * shader offsets. Draw queues the shader quad, a black fade, the sun, the asteroids and the
 * overlay. DrawPanels separately slides the three panels using those same visibility values. Once
 * Closing has faded everything to zero, the state becomes Inactive, and from then on Update, Draw
 * and DrawPanels all return immediately.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using AbroniumData;
using Abronium;

/// <summary>
/// Animated main menu backdrop: shader background, sun, asteroids and sliding panels.
/// </summary>
public sealed class MainMenuScene : GameScreen, IDisposable
{
    /// <summary>
    /// Update treats Active and Idle alike. Dimmed holds the corner at 0.1, the title at 0.4 and
    /// the bottom panel at 0.3. PanelsHidden hides the corner, title and bottom panel. SunHidden
    /// hides the sun and the bottom panel. Closing hides all five values and then sets Inactive.
    /// </summary>
    public enum SceneState
    {
        Inactive = 0,
        Active = 1,
        PanelsHidden = 2,
        Idle = 3,
        Closing = 4,
        SunHidden = 5,
        Dimmed = 6
    }

    #region Fields

    private Texture2D titleTexture;
    private Texture2D cornerTexture;
    private Texture2D bottomTexture;
    private Texture2D overlayTexture;
    private DrawRequest titleRequest;
    private DrawRequest cornerRequest;
    private DrawRequest bottomRequest;
    private DrawRequest overlayRequest;
    private Effect backgroundEffect;
    /// <summary>
    /// Set to 1 on every Update and written to the shader each Draw.
    /// </summary>
    private float effectIntensity;
    private float elapsedTime;
    private float pulseTime;
    /// <summary>
    /// Only X and Y are animated; Z and W stay zero from LoadContent.
    /// </summary>
    private Vector4 offsetA;
    private Vector4 offsetB;
    private VertexBuffer vertexBuffer;
    private VertexDeclaration vertexDeclaration;
    private EffectParameter firstTextureParam;
    private EffectParameter secondTextureParam;
    private EffectParameter thirdTextureParam;
    private EffectParameter intensityParam;
    private EffectParameter offsetAParam;
    private EffectParameter offsetBParam;
    private Texture2D firstBackgroundTexture;
    private Texture2D secondBackgroundTexture;
    private Texture2D thirdBackgroundTexture;
    private DrawRequest beginEffectRequest;
    private DrawRequest endEffectRequest;
    private SunDynamic sun;
    /// <summary>
    /// Taken from the sun position at load time, with z = 20, and passed to every asteroid Draw; it
    /// is not updated as the sun slides.
    /// </summary>
    private Vector3 lightPosition;
    /// <summary>
    /// Defaults to Inactive (0), so nothing updates or draws until SetState picks another state.
    /// </summary>
    private SceneState state;
    /// <summary>
    /// The five visibility values each stay within 0..1, or within the dimmed targets, because
    /// every step is clamped with Math.Min or Math.Max.
    /// </summary>
    private float sunVisibility;
    private float titleVisibility;
    private float cornerVisibility;
    private float bottomPanelVisibility;
    private float overlayVisibility;
    private Cue musicCue;
    /// <summary>
    /// Static, so other code can force a restart; it is cleared after the cue is restarted.
    /// </summary>
    public static bool ForceMusicRestart;
    private List<Asteroid> asteroids = new List<Asteroid>();

    #endregion

    #region Constructors and Destructors

    public MainMenuScene()
    {
        SetTransitionOffTime(TimeSpan.FromSeconds(2d));
        SetTransitionOnTime(TimeSpan.FromSeconds(1d));
    }

    ~MainMenuScene()
    {
        Dispose(false);
    }

    #endregion

    #region State

    public void SetState(SceneState newState)
    {
        this.state = newState;
    }

    public SceneState GetState()
    {
        return this.state;
    }

    #endregion

    #region Content

    public override void LoadContent()
    {
        ContentManager content = GetScreenManager().GetContent();

        titleTexture = content.Load<Texture2D>(StringDecoder.GetString(279170375));
        cornerTexture = content.Load<Texture2D>(StringDecoder.GetString(279170407));
        bottomTexture = content.Load<Texture2D>(StringDecoder.GetString(279170311));
        overlayTexture = content.Load<Texture2D>(StringDecoder.GetString(279170344));

        // The Contains check keeps the default material from being added twice to the active scene
        // when content loads again.
        SceneBase activeScene = (SceneBase)SceneManager.ActiveScene;
        if (!activeScene.Materials.Contains(GameProgress.defaultMaterial))
            activeScene.Materials.Add(GameProgress.defaultMaterial);

        sun = new SunDynamic();
        sun.SetUp(new ProjectileSpawner(89, StringDecoder.GetString(279170246), StringDecoder.GetString(279170284), content, null), null);
        sun.Layer = 2;
        sun.Position = Vector2.Zero;
        sun.Initialize();
        lightPosition = new Vector3(sun.Position, 20f);

        Asteroid.LoadContent(content);
        // Ten asteroids, each bounded by the rectangle from the origin to the viewport size.
        for (int index = 0; index < 10; index++)
        {
            Asteroid asteroid = new Asteroid();
            asteroid.Layer = 2;
            asteroid.Initialize(GetScreenManager().GetGraphicsDevice(), Vector2.Zero, new Vector2(GameProgress.viewportSize.X, GameProgress.viewportSize.Y));
            asteroid.InitAsteroidPosition();
            asteroids.Add(asteroid);
        }

        // The music bank is loaded before a cue is requested from it.
        SoundManager.LoadBanks(EventCategory.Music_MainMenu);
        musicCue = SoundManager.GetCue2(EventCategory.Music_MainMenu, StringDecoder.GetString(279170232));

        offsetA = Vector4.Zero;
        offsetB = Vector4.Zero;

        // full screen quad made of two triangles
        vertexBuffer = new VertexBuffer(GetScreenManager().GetGraphicsDevice(), typeof(VertexPositionColor), 6, BufferUsage.WriteOnly);
        // The two triangles are (0,0)-(1280,0)-(1280,720) and (0,0)-(1280,720)-(0,720), both
        // listed in the same rotational order and in fixed 1280×720 units whatever the real
        // viewport size.
        VertexPositionColor[] vertices = new VertexPositionColor[6];
        vertices[0] = new VertexPositionColor(new Vector3(0f, 0f, 0f), Color.White);
        vertices[1] = new VertexPositionColor(new Vector3(1280f, 0f, 0f), Color.White);
        vertices[2] = new VertexPositionColor(new Vector3(1280f, 720f, 0f), Color.White);
        vertices[3] = new VertexPositionColor(new Vector3(0f, 0f, 0f), Color.White);
        vertices[4] = new VertexPositionColor(new Vector3(1280f, 720f, 0f), Color.White);
        vertices[5] = new VertexPositionColor(new Vector3(0f, 720f, 0f), Color.White);
        vertexBuffer.SetData<VertexPositionColor>(vertices);

        // Clone gives this screen its own Effect instance, so setting parameters leaves the
        // content manager's cached effect untouched, and Dispose can release the clone on its own.
        backgroundEffect = content.Load<Effect>(StringDecoder.GetString(279170121)).Clone();
        firstTextureParam = backgroundEffect.Parameters[StringDecoder.GetString(279170130)];
        secondTextureParam = backgroundEffect.Parameters[StringDecoder.GetString(279170149)];
        thirdTextureParam = backgroundEffect.Parameters[StringDecoder.GetString(279170168)];
        intensityParam = backgroundEffect.Parameters[StringDecoder.GetString(279170059)];
        offsetAParam = backgroundEffect.Parameters[StringDecoder.GetString(279170073)];
        offsetBParam = backgroundEffect.Parameters[StringDecoder.GetString(279170086)];

        firstBackgroundTexture = content.Load<Texture2D>(StringDecoder.GetString(279170099));
        secondBackgroundTexture = content.Load<Texture2D>(StringDecoder.GetString(279170003));
        thirdBackgroundTexture = content.Load<Texture2D>(StringDecoder.GetString(279170035));
        // The three textures are bound once here; only the intensity and the two offsets change
        // per frame.
        firstTextureParam.SetValue(firstBackgroundTexture);
        secondTextureParam.SetValue(secondBackgroundTexture);
        thirdTextureParam.SetValue(thirdBackgroundTexture);

        vertexDeclaration = VertexPositionColor.VertexDeclaration;

        titleRequest = new DrawRequest(titleTexture, Vector2.Zero, true, 0f, Vector2.One, Color.White);
        cornerRequest = new DrawRequest(cornerTexture, Vector2.Zero, true, 0f, Vector2.One, Color.White);
        bottomRequest = new DrawRequest(bottomTexture, Vector2.Zero, true, 0f, Vector2.One, Color.White);
        overlayRequest = new DrawRequest(overlayTexture, Vector2.Zero, true, 0f, Vector2.One, Color.White);
        beginEffectRequest = new DrawRequest((Texture2D)null, Vector2.Zero, true, (Rectangle?)null, 0f, Vector2.One, Vector2.Zero, false, Color.White, false, false, (SpriteFont)null, backgroundEffect, EffectRequestType.Begin, false);
        endEffectRequest = new DrawRequest((Texture2D)null, Vector2.Zero, true, (Rectangle?)null, 0f, Vector2.One, Vector2.Zero, false, Color.White, false, false, (SpriteFont)null, backgroundEffect, EffectRequestType.End, false);

        // Music starts only after everything above has loaded.
        musicCue.Play();
        base.LoadContent();
    }

    public override void UnloadContent()
    {
        // Drops references only; the content manager owns the loaded assets, and Asteroid content
        // is unloaded through its static method.
        sun = null;
        Asteroid.UnloadContent();
        bottomTexture = null;
        cornerTexture = null;
        titleTexture = null;
        overlayTexture = null;
        backgroundEffect = null;
        firstTextureParam = null;
        secondTextureParam = null;
        thirdTextureParam = null;
        intensityParam = null;
        offsetAParam = null;
        offsetBParam = null;
        firstBackgroundTexture = null;
        secondBackgroundTexture = null;
        thirdBackgroundTexture = null;
        musicCue = null;
        base.UnloadContent();
    }

    #endregion

    #region Update and Draw

    public override void Update(float elapsed, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        // Returns before base.Update as well, so the transition state is frozen while Inactive.
        if (state == SceneState.Inactive)
            return;

        if (sun != null)
            sun.Update(elapsed);

        foreach (Asteroid asteroid in asteroids)
            asteroid.Update(elapsed);

        // Passes false for coveredByOtherScreen, so the base never treats this screen as covered.
        base.Update(elapsed, otherScreenHasFocus, false);

        // When the transition position is 0, step is 1 and fades run at full speed. At 0.5 they
        // run at half speed, and at 1 they stop.
        float step = 1f - GetTransitionPosition();

        // sun slides in and out
        if (state != SceneState.SunHidden && state != SceneState.Closing)
        {
            // At step 1 the sun goes from 0 to 1 in one second of elapsed time.
            if (sunVisibility < 1f)
                sunVisibility = Math.Min(1f, sunVisibility + elapsed * step);
        }
        else if (sunVisibility > 0f)
        {
            sunVisibility = Math.Max(0f, sunVisibility - elapsed * step);
        }

        // The sun slides along the diagonal: visibility 0 puts it at (-400,-400), 0.5 at
        // (-200,-200), and 1 at the origin.
        if (sun != null)
            sun.Position = new Vector2(-((1f - sunVisibility) * 400f), -((1f - sunVisibility) * 400f));

        // top panels
        if (state == SceneState.Dimmed)
        {
            // Moves toward 0.1 from either side without overshooting, at 0.5 per second; from 1
            // this takes 1.8 s.
            if (cornerVisibility < 0.1f)
                cornerVisibility = Math.Min(0.1f, cornerVisibility + elapsed * 0.5f * step);
            else
                cornerVisibility = Math.Max(0.1f, cornerVisibility - elapsed * 0.5f * step);

            // The title moves toward 0.4 at 0.2 per second, so from 1 it takes 3 s.
            if (titleVisibility < 0.4f)
                titleVisibility = Math.Min(0.4f, titleVisibility + elapsed * 0.2f * step);
            else
                titleVisibility = Math.Max(0.4f, titleVisibility - elapsed * 0.2f * step);
        }
        else if (state != SceneState.PanelsHidden && state != SceneState.Closing)
        {
            // Rising takes the corner 2 s and the title 5 s at step 1; falling takes 1 s each.
            if (cornerVisibility < 1f)
                cornerVisibility = Math.Min(1f, cornerVisibility + elapsed * 0.5f * step);
            if (titleVisibility < 1f)
                titleVisibility = Math.Min(1f, titleVisibility + elapsed * 0.2f * step);
        }
        else
        {
            if (cornerVisibility > 0f)
                cornerVisibility = Math.Max(0f, cornerVisibility - elapsed * step);
            if (titleVisibility > 0f)
                titleVisibility = Math.Max(0f, titleVisibility - elapsed * step);
        }

        // bottom panel
        if (state == SceneState.Dimmed)
        {
            // The bottom panel settles at 0.3 from either side at 1 per second.
            if (bottomPanelVisibility < 0.3f)
                bottomPanelVisibility = Math.Min(0.3f, bottomPanelVisibility + elapsed * step);
            else
                bottomPanelVisibility = Math.Max(0.3f, bottomPanelVisibility - elapsed * step);
        }
        else if (state != SceneState.SunHidden && state != SceneState.PanelsHidden && state != SceneState.Closing)
        {
            if (bottomPanelVisibility < 1f)
                bottomPanelVisibility = Math.Min(1f, bottomPanelVisibility + elapsed * step);
        }
        else if (bottomPanelVisibility > 0f)
        {
            bottomPanelVisibility = Math.Max(0f, bottomPanelVisibility - elapsed * step);
        }

        // overlay; once everything has faded while closing the scene goes inactive
        if (state != SceneState.Closing)
        {
            // The overlay rises over 5 s, but while Closing it falls at 1 per second.
            if (overlayVisibility < 1f)
                overlayVisibility = Math.Min(1f, overlayVisibility + elapsed * 0.2f * step);
        }
        else if (overlayVisibility > 0f)
        {
            overlayVisibility = Math.Max(0f, overlayVisibility - elapsed * step);
        }
        else if (bottomPanelVisibility == 0f && cornerVisibility == 0f && titleVisibility == 0f && sunVisibility == 0f)
        {
            state = SceneState.Inactive;
        }

        // restart menu music once it ended, unless the scoreboard music is playing
        if (musicCue != null && musicCue.IsStopped)
        {
            // While the scoreboard music plays and no restart is forced, the stopped cue is left
            // alone and checked again next frame.
            if (ScoreboardScreen.Music == null || !ScoreboardScreen.Music.IsPlaying || ForceMusicRestart)
            {
                // A stopped Cue is not replayed; a fresh cue is fetched each time.
                musicCue = SoundManager.GetCue2(EventCategory.Music_MainMenu, StringDecoder.GetString(279170232));
                musicCue.Play();
                ForceMusicRestart = false;
            }
        }

        elapsedTime += elapsed;
        pulseTime += elapsed * 2f;
        effectIntensity = 1f;
        // Each offset is k × (sin or cos + 1), so it ranges from 0 to 2k; offsetA.X, for example,
        // swings between 0 and about 0.0405, with a period of about 126 s.
        offsetA.X = (float)(0.02027027027027027 * (Math.Sin(elapsedTime * 0.1f / 2d) + 1d));
        offsetA.Y = (float)(0.10869565217391304 * (Math.Cos(elapsedTime * 0.1f / 1.4) + 1d));
        offsetB.X = (float)(0.06756756756756757 * (Math.Sin((double)(elapsedTime * 0.1f)) + 1d));
        offsetB.Y = (float)(0.07608695652173912 * (Math.Cos(elapsedTime * 0.1f / 1.3) + 1d));
    }

    public override void Draw(float elapsed)
    {
        if (state == SceneState.Inactive)
            return;

        // These three requests go to HUD layer 3 as Begin, Draw, End; the Draw request's count of
        // 2 matches the two triangles in the vertex buffer.
        DrawingManager.DrawOnHudLayer(new CustomDrawRequest(backgroundEffect, EffectRequestType.Begin, (EffectParameterStruct[])null, vertexDeclaration, vertexBuffer, PrimitiveType.TriangleList, 0), 3);
        intensityParam.SetValue(effectIntensity);
        offsetAParam.SetValue(offsetA);
        offsetBParam.SetValue(offsetB);
        DrawingManager.DrawOnHudLayer(new CustomDrawRequest(backgroundEffect, EffectRequestType.Draw, (EffectParameterStruct[])null, (VertexDeclaration)null, (VertexBuffer)null, PrimitiveType.TriangleList, 2), 3);
        DrawingManager.DrawOnHudLayer(new CustomDrawRequest(backgroundEffect, EffectRequestType.End, (EffectParameterStruct[])null, (VertexDeclaration)null, (VertexBuffer)null, PrimitiveType.TriangleList, 0), 3);

        // Below 0.5 overlay visibility, fade = (0.5 − overlay) × 2. For example, an overlay of
        // 0.25 gives a fade of 0.5, so the sun is drawn at half brightness under a half-opaque
        // black rectangle, and an overlay of 0 gives full black.
        if (overlayVisibility < 0.5)
        {
            float fade = (0.5f - overlayVisibility) * 2f;
            if (fade > 1f)
                fade = 1f;
            else if (fade < 0f)
                fade = 0f;

            if (fade == 1f && overlayVisibility > 0.1)
                fade = 0f;

            if (sun != null)
                sun.SetBrightness(1f - fade);

            DrawingManager.DrawFilledRectangle(2, Vector2.Zero, new Vector2(1280f, 720f), new Color(0, 0, 0) * fade, true, DrawingBlendingType.AlphaBlend);
        }

        // The sun and asteroids are drawn through camera 4, with the fixed light position set at
        // load.
        if (sun != null)
            sun.DrawMarkers(elapsed, GetScreenManager().GetSpriteBatch(), DrawingManager.Cameras[4]);

        foreach (Asteroid asteroid in asteroids)
            asteroid.Draw(elapsed, GetScreenManager().GetSpriteBatch(), DrawingManager.Cameras[4], lightPosition);

        // Overlay alpha follows its visibility directly.
        overlayRequest.tint = new Color(255, 255, 255) * overlayVisibility;
        DrawingManager.DrawOnHudLayer(overlayRequest, 2, DrawingBlendingType.AlphaBlend);
    }

    /// <summary>
    /// Draws the sliding menu panels
    /// </summary>
    public void DrawPanels(float elapsed)
    {
        if (state == SceneState.Inactive)
            return;

        Viewport viewport = GetScreenManager().GetSpriteBatch().GraphicsDevice.Viewport;

        // offset = (v − 1)², so v = 1 puts the panel fully in place and v = 0 moves it out by its
        // full height. With a 720 px viewport, a 200 px texture and v = 0.5, the offset is 0.25
        // and y = 720 − 150 = 570.
        float offset = (float)Math.Pow((double)(bottomPanelVisibility - 1f), 2d);
        bottomRequest.position = new Vector2(0f, (float)(viewport.Height - (int)(bottomTexture.Height * (1f - offset))));
        // Panel alpha follows the screen transition, separate from the sliding visibility.
        bottomRequest.tint = new Color(255, 255, 255) * GetTransitionAlpha();
        DrawingManager.DrawOnHudLayer(bottomRequest, 1, DrawingBlendingType.AlphaBlend);

        offset = (float)Math.Pow((double)(cornerVisibility - 1f), 2d);
        // Right-aligned 40 px from the right edge and raised above the top by the corner height ×
        // offset.
        cornerRequest.position = new Vector2((float)(viewport.Width - (cornerTexture.Width + 40)), (float)(-(int)(cornerTexture.Height * offset)));
        cornerRequest.tint = new Color(255, 255, 255) * GetTransitionAlpha();
        DrawingManager.DrawOnHudLayer(cornerRequest, 1, DrawingBlendingType.AlphaBlend);

        // The fourth power keeps the title nearer its place. At the dimmed value 0.4, offset =
        // 0.6⁴ ≈ 0.13, so only about 13% of its height sits above the top edge.
        offset = (float)Math.Pow((double)(titleVisibility - 1f), 4d);
        titleRequest.position = new Vector2(50f, (float)(-(int)(titleTexture.Height * offset)));
        titleRequest.tint = new Color(255, 255, 255) * GetTransitionAlpha();
        DrawingManager.DrawOnHudLayer(titleRequest, 1, DrawingBlendingType.AlphaBlend);
    }

    #endregion

    #region IDisposable

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only the cloned effect is disposed; the textures belong to the content manager and are just
    /// released. Dispose(false) from the finalizer touches nothing.
    /// </summary>
    protected void Dispose(bool disposing)
    {
        if (disposing)
        {
            lock (this)
            {
                sun = null;
                bottomTexture = null;
                cornerTexture = null;
                titleTexture = null;
                overlayTexture = null;
                if (backgroundEffect != null)
                {
                    backgroundEffect.Dispose();
                    backgroundEffect = null;
                }
            }
        }
    }

    #endregion
}
