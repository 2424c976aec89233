/*
 * Banner shows one timed message step: text on a dark box, a picture, rotating rings, or a row of
 * tip icons, all faded in and out by one shared alpha. Show arms it. Each frame, Advance moves its
 * timers and Draw submits requests to DrawingManager layer 1 around the camera's screen centre.
 * Advance returns true on the frame the step's Duration runs out; the banner keeps drawing while
 * it fades out, then deactivates. Tip and ring textures are static and shared by every banner, so
 * LoadContent must run before any Draw, and Unload drops them for all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.SceneItems;
using AbroniumData;

sealed internal class Banner 
{
    /// <summary>
    /// Tip icon textures keyed by STARTMSG value; Draw looks up every IconIds entry here, so an id
    /// with no entry throws KeyNotFoundException.
    /// </summary>
    private static Dictionary<int, Texture2D> Tips = new Dictionary<int, Texture2D>();

    static Texture2D frameTexture;
    static Texture2D outerRing;
    static Texture2D innerRing;

    public enum STARTMSG
    {
        NO_WEAPON,
        RESPAWN_WEAPON,
        TACTICS,
        CHARGE,
        RACE_REVERSE,
        SPEED_BOOST,
        LAP,
        OBJECTIVE
    }

    public enum BannerStyle
    {
        Start,
        Race,
        Location,
        Tutorial
    }

    public BannerStyle Style;
    public List<int> IconIds;
    public string Text;
    public Texture2D Picture;
    public float Duration;
    public bool IsActive;
    /// <summary>
    /// Set once when Duration first runs out and never cleared, so Advance reports true at most
    /// once per banner.
    /// </summary>
    bool Readable;
    /// <summary>
    /// Time since the banner went active, compared with Duration.
    /// </summary>
    float hackDelayCounter;
    /// <summary>
    /// Total active time, used as the rotation angle of the Race-style rings.
    /// </summary>
    float hackDelayCounter2;
    /// <summary>
    /// Fade alpha between 0 and 1, multiplied into every colour the banner draws.
    /// </summary>
    float hackDelayCounter3;

    public Banner(List<int> tips, string text, float delay)
    {
        Style = BannerStyle.Start;
        IconIds = tips;
        Text = text;
        Duration = delay;
        IsActive = false;
        Readable = false;
        hackDelayCounter = 0;
        hackDelayCounter3 = 0;
    }
    public Banner(BannerStyle style, string text, Texture2D image, float delay)
    {
        Style = style;
        IconIds = new List<int>();
        Text = text;
        Picture = image;
        Duration = delay;
        IsActive = false;
        Readable = false;
        hackDelayCounter = 0;
        hackDelayCounter3 = 0;
    }

    public void Show()
    {
        IsActive = true;
    }
    /// <summary>
    /// With re_start the elapsed time jumps to Duration, so the step ends on this call and the
    /// fade-out begins. Example with Duration 3 and dt 0.1: alpha rises 0.2 per call and is full
    /// after five calls; on the call where elapsed reaches 3 the method returns true, and from that
    /// same call alpha falls 0.2 per call until IsActive turns false.
    /// </summary>
    public bool Advance(float dt, bool re_start)
    {
        if (!IsActive)
            return false;

        if (re_start)
            hackDelayCounter = Duration;

        bool result = false;

        hackDelayCounter += dt;
        hackDelayCounter2 += dt;

        if (hackDelayCounter >= Duration)
        {
            if (!Readable)
            {
                Readable = true;
                result = true;
            }

            // The Max clamp makes alpha land on exactly 0, which is the condition that ends the
            // banner; fading from full takes half a time unit.
            hackDelayCounter3 = Math.Max(0, hackDelayCounter3 - dt * 2);
            if (hackDelayCounter3 == 0)
                IsActive = false;
        }
        else
        {
            hackDelayCounter3 = Math.Min(1, hackDelayCounter3 + dt * 2);
        }

        return result;
    }

    public void Draw(SpriteBatch SpriteBatch, Camera camera, SpriteFont font, Vector2 Resolution)
    {
        if (!IsActive)
            return;

        // Text scale is 0.6 times the horizontal resolution factor, with that factor floored at
        // 0.8: factor 1 gives 0.6, and factor 0.5 gives 0.48.
        float fontScale = 0.6f * Math.Max(Resolution.X, 0.8f);
        Vector2 textSize = font.MeasureString(Text) * fontScale;
        Vector2 textPos = camera.ScreenCenter - textSize * 0.5f;
        // Text
        if (Text.Length > 0 && Style == BannerStyle.Start)
        {
            // Only Start-style banners draw text, and an empty Text draws nothing, so such a step
            // is a timed pause unless it has a picture or icons. The box reaches 10 units past the
            // text on each side, 5 above and 10 below, at 60% of the fade alpha.
            DrawingManager.DrawFilledRectangle(1, new Vector2(textPos.X - 10, textPos.Y - 5), new Vector2(textSize.X + 20, textSize.Y + 15), new Color(0,0,0) * (hackDelayCounter3 * 0.6f), true, DrawingBlendingType.InAlphaOutAlpha);
            // A black copy offset by (2, 2) is drawn before the white text as its shadow.
            DrawingManager.DrawOnLayer(new DrawRequest(font, Text,
                    textPos + new Vector2(2, 2), true, 0.0f, new Vector2(fontScale), new Color(0, 0, 0) * hackDelayCounter3),
                    1, DrawingBlendingType.InAlphaOutAlpha);
            DrawingManager.DrawOnLayer(new DrawRequest(font, Text,
                    textPos, true, 0.0f, new Vector2(fontScale), new Color(1f, 1f, 1f) * hackDelayCounter3),
                    1, DrawingBlendingType.InAlphaOutAlpha);
        }
        else if (Style == BannerStyle.Race)
        {
            // Race style skips the text and draws two rings on the screen centre, turned by the
            // same angle in opposite directions, so they counter-rotate as time accumulates.
            DrawingManager.DrawOnLayer(new DrawRequest(outerRing, camera.ScreenCenter, true, null, -hackDelayCounter2, Resolution, new Vector2(outerRing.Width * 0.5f, outerRing.Height * 0.5f), false, new Color(89, 123, 57) * hackDelayCounter3, false, false, null), 1, DrawingBlendingType.InAlphaOutAlpha);
            DrawingManager.DrawOnLayer(new DrawRequest(innerRing, camera.ScreenCenter, true, null, hackDelayCounter2, Resolution, new Vector2(innerRing.Width * 0.5f, innerRing.Height * 0.5f), false, new Color(85, 98, 75) * hackDelayCounter3, false, false, null), 1, DrawingBlendingType.InAlphaOutAlpha);
        }

        if (Picture != null)
        {
            // The picture is drawn for any style, pivoted on its own midpoint and scaled by
            // Resolution.
            DrawingManager.DrawOnLayer(new DrawRequest(Picture, camera.ScreenCenter, true, null, 0.0f, Resolution, new Vector2(Picture.Width * 0.5f, Picture.Height * 0.5f), false, Color.White * hackDelayCounter3, false, false, null), 1, DrawingBlendingType.InAlphaOutAlpha);
        }

        // Tips
        if (IconIds.Count > 0)
        {
            // Icons are laid out in one row that starts 50 above the screen centre. Every icon
            // uses the first icon's size for spacing, with a step of width × Resolution.X + 15.
            Vector2 TipPos = Vector2.Zero;

            TipPos.X = camera.ScreenCenter.X;
            TipPos.Y = camera.ScreenCenter.Y - 50;

            // Example at factor 1 with 64-wide icons, giving a step of 79: three icons start 79 +
            // 32 = 111 left of centre, and two icons start 79 left of centre; either way the row
            // is also raised by half the first icon's height.
            if (IconIds.Count % 2 == 0)
            {
                TipPos.X -= (IconIds.Count / 2) * (Tips[IconIds[0]].Width * Resolution.X + 15);
                TipPos.Y -= Tips[IconIds[0]].Height * Resolution.X / 2;
            }
            else
            {
                TipPos.X -= ((IconIds.Count / 2) * (Tips[IconIds[0]].Width * Resolution.X + 15) + (Tips[IconIds[0]].Width * Resolution.X / 2));
                TipPos.Y -= Tips[IconIds[0]].Height * Resolution.X / 2;
            }

            foreach (int line in IconIds)
            {
                // The cast to STARTMSG and back to int leaves the lookup key unchanged.
                STARTMSG TIP = (STARTMSG)line;

                DrawingManager.DrawOnLayer(new DrawRequest(Tips[(int)TIP], TipPos, true, 0, Resolution, new Color(1f, 1f, 1f) * hackDelayCounter3), 1, DrawingBlendingType.InAlphaOutAlpha);

                TipPos.X += Tips[(int)TIP].Width * Resolution.X + 15;
            }
        }
    }

    public void ClearPicture()
    {
        Picture = null;
    }

    /// <summary>
    /// The ContainsKey guard loads the eight tip textures only when they are absent, so repeated
    /// calls do not add duplicate keys. The ring textures are reloaded on every call.
    /// </summary>
    public static void LoadContent(ContentManager Content)
    {
        if (!Tips.ContainsKey((int)STARTMSG.NO_WEAPON))
        {
            Tips.Add((int)STARTMSG.NO_WEAPON, Content.Load<Texture2D>(StringDecoder.GetString(279182670)));
            Tips.Add((int)STARTMSG.RESPAWN_WEAPON, Content.Load<Texture2D>(StringDecoder.GetString(279182697)));
            Tips.Add((int)STARTMSG.TACTICS, Content.Load<Texture2D>(StringDecoder.GetString(279182601)));
            Tips.Add((int)STARTMSG.CHARGE, Content.Load<Texture2D>(StringDecoder.GetString(279182630)));
            Tips.Add((int)STARTMSG.RACE_REVERSE, Content.Load<Texture2D>(StringDecoder.GetString(279182529)));
            Tips.Add((int)STARTMSG.SPEED_BOOST, Content.Load<Texture2D>(StringDecoder.GetString(279182589)));
            Tips.Add((int)STARTMSG.LAP, Content.Load<Texture2D>(StringDecoder.GetString(279182491)));
            Tips.Add((int)STARTMSG.OBJECTIVE, Content.Load<Texture2D>(StringDecoder.GetString(279182415)));
        }

        frameTexture = Content.Load<Texture2D>(StringDecoder.GetString(279182439));
        outerRing = Content.Load<Texture2D>(StringDecoder.GetString(279174546));
        innerRing = Content.Load<Texture2D>(StringDecoder.GetString(279174479));
    }
    /// <summary>
    /// Clearing Tips makes the next LoadContent reload every tip texture; until then, any banner
    /// with icons throws in Draw.
    /// </summary>
    public static void Unload()
    {
        Tips[(int)STARTMSG.NO_WEAPON] = null;
        Tips[(int)STARTMSG.RESPAWN_WEAPON] = null;
        Tips[(int)STARTMSG.TACTICS] = null;
        Tips[(int)STARTMSG.CHARGE] = null;
        Tips[(int)STARTMSG.RACE_REVERSE] = null;
        Tips[(int)STARTMSG.SPEED_BOOST] = null;
        Tips[(int)STARTMSG.LAP] = null;
        Tips[(int)STARTMSG.OBJECTIVE] = null;
        Tips.Clear();
        frameTexture = null;
        outerRing = null;
        innerRing = null;
    }
}
