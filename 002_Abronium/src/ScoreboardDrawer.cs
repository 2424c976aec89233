/*
 * Draws a scoreboard panel centred on a point of a HUD screen. The panel is a white frame around a
 * black fill, with a title line, and a legend row of two icons with labels along the bottom. Above
 * the legend, each active team gets a row with its number, its players and its played-match count.
 * A separate row counter packs the rows, so null or inactive teams leave no gaps between them,
 * while selectedIndex is compared against the raw team index. Nothing is drawn if teams or players
 * is null.
 */
using AbroniumData;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

sealed class ScoreboardDrawer
{
    public ScoreboardDrawer() { }

    public static void DrawScoreboard(GameRoot game, int screen, Vector2 center, Teams teams, PlayerProfile[] players, int selectedIndex, string title)
    {
        if(teams==null) return;

        if(players==null) return;

        int row = 0;
        int count = teams.Count;
        // Height is a 42 px header, 20 px per team, 10 px padding and the icon height scaled by
        // 0.45. For example, 3 teams and a 100 px icon give 42+60+10+45=157. The count includes
        // inactive teams, so skipped teams leave empty space above the legend.
        Rectangle rectangle = new Rectangle(0, 0, 474, 42+count*20+10+(int)(game.iconTexture.Height * 0.45f));
        rectangle.X = (int)center.X - rectangle.Width / 2;
        rectangle.Y = (int)center.Y - rectangle.Height / 2;
        DrawingManager.DrawFilledRectangle(screen, rectangle, Color.White, true, DrawingBlendingType.AlphaBlend);
        // Insetting the black fill by 2 px on each side leaves a 2 px white border.
        DrawingManager.DrawFilledRectangle(screen, new Rectangle(rectangle.X + 2, rectangle.Y + 2, rectangle.Width - 4, rectangle.Height - 4), Color.Black, true, DrawingBlendingType.AlphaBlend);
        DrawingManager.DrawOnHudLayer(new DrawRequest(game.GetFont(),string.Format(LocalizedStrings.LocalizedText197,title), new Vector2(rectangle.X + 12, rectangle.Y + 2), true, 0f, new Vector2(0.5f), Color.LightGray), screen, DrawingBlendingType.AlphaBlend);

        // The legend row sits one scaled icon height above the panel bottom. Each item then steps
        // right by a fixed offset, with the text nudged 3 px up relative to the icons.
        Vector2 position = new Vector2((float)(rectangle.X + 20),rectangle.Bottom-game.iconTexture.Height*0.45f);
        DrawingManager.DrawOnHudLayer(game.iconTexture, position, null, Color.White, 0f, Vector2.Zero, 0.4f, SpriteEffects.None, 0f, 1);
        position.X += 43;position.Y -= 3;
        DrawingManager.DrawOnHudLayer(game.GetFont(), LocalizedStrings.LocalizedText014(),position, Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0f, 1);
        position.X += 106; position.Y += 3;
        DrawingManager.DrawOnHudLayer(game.overlayTexture,position,null,Color.White,0,Vector2.Zero,0.4f,SpriteEffects.None,0f, 1);
        position.X += 43; position.Y -= 3;
        DrawingManager.DrawOnHudLayer(game.GetFont(), LocalizedStrings.LocalizedText024, position, Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0f, 1);

        for (int i = 0; i < count; i++)
        {
             Team team=null;team=teams[i];
            if(team!=null&&team.Active)
            {
                bool flag=false;
                string text=team.TeamNr.ToString()+"#";
                // Player names start 17 px right of the team number, on the same line at
                // y+32+20*row.
                Vector2 vector2 = new Vector2((float)(rectangle.X + 12 + 17), (float)(rectangle.Y + 20 * row + 32));
                for (int h = 0; h < players.Length; h++)
                {
                     // A player is listed under this team when its character's GameContext
                     // compares equal to the team. The null checks skip empty slots and players
                     // without a character or context.
                     if (players[h] != null && players[h].Character() != null && (players[h].Character().GameContext!=null) && (players[h].Character().GameContext == team)) 
                     {
                         string str;
                         // Active players are shown as LocalizedText196 in full light gray and
                         // mark the team as having someone active. Inactive players show their own
                         // label at half opacity.
                         if(players[h].IsActive) 
                         {
                            flag=true;
                            str = LocalizedStrings.LocalizedText196;
                            DrawingManager.DrawOnHudLayer(new DrawRequest(game.GetFont(), str, vector2, true, 0f, new Vector2(0.5f), Color.LightGray), screen, DrawingBlendingType.AlphaBlend);
                         }
                         else 
                         {
                            str = players[h].Label();
                            DrawingManager.DrawOnHudLayer(new DrawRequest(game.GetFont(), str, vector2, true, 0f, new Vector2(0.5f), Color.LightGray * 0.5f), screen, DrawingBlendingType.AlphaBlend);
                         }
                         // Text is drawn at scale 0.5, so half the measured width plus a 6 px gap
                         // moves the cursor past the name.
                         vector2.X += (game.GetFont().MeasureString(str).X * 0.5f) + 6;

                     }
                 }
                Color color = Color.LightGray*0.5f;
                // The team number and match count use the team colour only when at least one
                // listed player is active. Otherwise they use faded gray.
                if(flag) {color=team.Color;}
                // The highlight is keyed to the team index i, not the packed row. It starts 10 px
                // below the row's text y, at +42 rather than +32.
                if(selectedIndex==i)
                {
                    DrawingManager.DrawFilledRectangle(screen,new Rectangle(rectangle.X+12,rectangle.Y+20*row+42,450,20),new Color(140,050,00)*0.4f,true,DrawingBlendingType.AlphaBlend);
                }
                DrawingManager.DrawOnHudLayer(new DrawRequest(game.GetFont(), text, new Vector2((float)(rectangle.X + 12), (float)(rectangle.Y + 20 * row + 32)), true, 0f, new Vector2(0.5f), color), screen, DrawingBlendingType.AlphaBlend);
                text=LocalizedStrings.LocalizedText199+team.PlayedMatches;
                // Right-aligned: the x is the panel's right edge minus 12 px minus the half-scale
                // text width.
                DrawingManager.DrawOnHudLayer(new DrawRequest(game.GetFont(), text, new Vector2((float)(rectangle.Right - 12 - game.GetFont().MeasureString(text).X * 0.5f), (float)(rectangle.Y + 20 * row + 32)), true, 0f, new Vector2(0.5f), color), screen, DrawingBlendingType.AlphaBlend);
                row++;
            }
        }
    }
}
