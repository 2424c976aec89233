/*
 * Pops up a score panel in the middle of the screen whenever a team's score changes, then hides it
 * again. Update compares each team's score with the last value seen and stores old and new
 * strings. It drives three animations: Ratio for the whole panel's fade and growth, ScoreRatios
 * for each team's number scroll, and TimerDouble as a hold before hiding. Draw reads these values
 * to draw the rings, the team-coloured panels and both score strings clipped to each panel.
 * LoadContent must run before Draw.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.SceneItems;
using AbroniumData;

sealed internal class TeamScoreHud 
{
    Boolean Active;

    float Ratio;

    float ActiveTime;

    /// <summary>
    /// New and previous score strings for each team. These per-team arrays hold two entries, so the
    /// loops expect at most two teams.
    /// </summary>
    string[] new_Score = { StringDecoder.GetString(279173841), StringDecoder.GetString(279173841) };
    string[] old_Score = { StringDecoder.GetString(279173841), StringDecoder.GetString(279173841) };

    int[] OldValue = new int[2] { 0, 0 };
    int[] ValueHolder = new int[2] { 0, 0 };

    float[] ScoreRatios = new float[2] { 1, 1 };

    float TimerDouble;

    Texture2D Red;
    Texture2D image;
    Texture2D Top;
    Texture2D Bot;

    BitmapFont NumberDrawer;

    public TeamScoreHud() { }

    public void LoadContent(ContentManager content, GameRoot root)
    {
        Red = content.Load<Texture2D>(StringDecoder.GetString(279171804));
        image = content.Load<Texture2D>(StringDecoder.GetString(279171837));
        Top = content.Load<Texture2D>(StringDecoder.GetString(279174546));
        Bot = content.Load<Texture2D>(StringDecoder.GetString(279174479));

        NumberDrawer = new BitmapFont(content, StringDecoder.GetString(279171737), 26, 43);
    }

    public void Update(float gameTime)
    {
        for (int i = 0; i < GameSession.Match.teams.Count; i++)
        { 
            if(GameSession.Match.teams[i].Score  != ValueHolder[i])
            {
                // A change resets the hold to 0.5 and restarts that team's scroll from 0. The
                // scroll then climbs by gameTime per frame and completes after one time unit.
                TimerDouble = 0.5f;
                Active = true;

                OldValue[i] = ValueHolder[i];
                old_Score[i] = OldValue[i].ToString();

                ValueHolder[i] = GameSession.Match.teams[i].Score;
                new_Score[i] = ValueHolder[i].ToString();

                ScoreRatios[i] = 0;
            }
            else
                ScoreRatios[i] = Math.Min(1, ScoreRatios[i] + gameTime);
        }

        ActiveTime += gameTime;

        if (Active)
        {
            // The panel reaches full Ratio in a third of a time unit. The 0.5 hold counts down
            // only once Ratio and both score scrolls are complete, and Active turns off when it
            // reaches 0.
            Ratio = Math.Min(1, Ratio + gameTime * 3);

            if (Ratio == 1 && ScoreRatios[0] == 1 && ScoreRatios[1] == 1)
            {
                TimerDouble = Math.Max(0, TimerDouble - gameTime);
                if (TimerDouble == 0)
                {
                    Active = false;
                }
            }
        }
        else if (Ratio != 0)
        {
            // With Active off, Ratio shrinks at the same rate and hides the panel in a third of a
            // time unit; a score change in the meantime reactivates it.
            Ratio = Math.Max(0, Ratio - gameTime * 3);
            if (Ratio == 0)
            {
                Active = false;
            }
        }
    }

    public void Draw(int layer)
    {
        if (Ratio == 0)
            return;

        Point Resolution = GameProgress.viewportSize;

        // Size grows at twice the fade rate, so the panel is full size at Ratio 0.5 while its
        // alpha is still at half.
        float ScaleFactor = Math.Min(1, 1 * Ratio * 2);

        Vector2 gohere = new Vector2(Resolution.X * 0.5f, Resolution.Y * 0.5f);

        Color tint = Color.White * Ratio;

        DrawingManager.DrawOnHudLayer(new DrawRequest(Top, gohere, new Vector2(0.5f),
            true, true, -ActiveTime, new Vector2(ScaleFactor), tint), layer, DrawingBlendingType.InAlphaOutAlpha);
        DrawingManager.DrawOnHudLayer(new DrawRequest(Bot, gohere, new Vector2(0.5f),
           true, true, ActiveTime, new Vector2(ScaleFactor), tint), layer, DrawingBlendingType.InAlphaOutAlpha);
        DrawingManager.DrawOnHudLayer(new DrawRequest(Red, gohere, new Vector2(0.5f),
            true, true, 0,
            new Vector2(ScaleFactor), tint), layer, DrawingBlendingType.InAlphaOutAlpha);

        // Team panels sit 104 apart, centred 52 left and 52 right of the screen centre.
        gohere.X -= 52;

        for (int i = 0; i < GameSession.Match.teams.Count; i++)
        {
            Team team = GameSession.Match.teams[i];
            Rectangle clipping = new Rectangle((int)(gohere.X - image.Width * 0.5f), (int)(gohere.Y - image.Height * 0.5f), image.Width, image.Height);
            DrawingManager.DrawOnHudLayer(new DrawRequest(image, gohere, new Vector2(0.5f),
                true, true, 0, new Vector2(ScaleFactor), team.Color * Ratio), layer, DrawingBlendingType.InAlphaOutAlpha);
            // As the scroll goes from 0 to 1, the new score rises from 64 below the panel centre
            // to the centre and the old score rises from the centre to 64 above. Both are clipped
            // to the unscaled image bounds of the panel.
            NumberDrawer.DrawCenteredClipped(new_Score[i], gohere + new Vector2(0, 64 - 64 * ScoreRatios[i]), clipping, Color.White * Ratio, ScaleFactor);
            NumberDrawer.DrawCenteredClipped(old_Score[i], gohere + new Vector2(0, -64 * ScoreRatios[i]), clipping, Color.White * Ratio, ScaleFactor);
            gohere.X += 104;
        }
    }
}
