/*
 * Implements a capturable map object that a nearby opposing ship takes over by staying in range
 * while a countdown runs out. Update rescans for the nearest eligible ship every 0.6 seconds
 * through FindNearestTarget. It then advances or resets the countdown, fades the countdown text,
 * and runs a one-second colour blend after each capture. DrawOverlay draws three tile layers, the
 * middle one tinted by owner colour, plus the countdown text. The font and effect manager are
 * static and shared by all instances, so LoadContent must run before any drawing or capture, and
 * UnloadContent clears them.
 */
using System;
using FloodedRenderEngine;
using FloodedRenderEngine.SceneItems;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AbroniumData;
using GameTypes;
using FloodedRenderEngine.Tiles;

namespace Abronium
{
    abstract class PurifyObject : WorldMapObject
    {
        /// <summary>
        /// Seconds until the next target scan; it starts at zero, so the first Update scans at
        /// once.
        /// </summary>
        float m_responseTime = 0f;
        protected float attackRange = 150f;
        /// <summary>
        /// Distance to m_t from the last scan; zero when no target was found, since the null check
        /// on m_t then blocks purifying.
        /// </summary>
        float m_distance = 0f;
        PlayerShip m_t;

        protected float attackDelay = 3f;
        Color colorGoal = Color.White;
        /// <summary>
        /// Team number in team matches, else squad id, of the last nearest target; -1 makes the
        /// next found target count as a change.
        /// </summary>
        int lastExcelStationNr = -1;

        string m_renderText;
        Vector2 m_measureString = Vector2.Zero;
        Vector2 m_origin = Vector2.Zero;
        protected float delayCountdown;
        /// <summary>
        /// Whole-second value last turned into m_renderText; the text and its centred origin are
        /// rebuilt only when this changes.
        /// </summary>
        int m_renderInt;
        bool m_isReactivating;
        /// <summary>
        /// Text alpha from 0 to 1, rising one unit per second while purifying and falling at the
        /// same rate afterwards.
        /// </summary>
        float m_renderAlp;
        /// <summary>
        /// Progress from 0 to 1 of the post-capture colour blend; while m_ExcelMsgActive is true,
        /// scanning and purifying pause.
        /// </summary>
        float m_timeLastExcelNotify;
        bool m_ExcelMsgActive;

        static SpriteFont Font;
        public static FloodedRenderEngine.ParticleEffectManager AudioManager;

        protected PurifyObject()
        {            
        }

        static bool m_Loaded = false;
        public static bool IsContentLoaded()
        {
            return m_Loaded;
        }

        public static void SetContentLoaded(bool loaded)
        {
            m_Loaded = loaded;
        }

        /// <summary>
        /// Overrides attackRange from setting 22, truncated to int, and attackDelay from setting 13
        /// when present, then starts the countdown full. Each setup adds one to ScoreLimits[0].
        /// </summary>
        public override void  SetUp(ProjectileSpawner c, PlayerShip t)
        {
            base.SetUp(c, t);
            isLocked = false;
            isSolid = false;
            isHighlighted = false;
            isVisible = false;
            isActive = false;
            if (c.settings.ContainsKey(22))
                attackRange = (int)c.settings[22];
            if (c.settings.ContainsKey(13))
                attackDelay = (float)c.settings[13];
            delayCountdown = attackDelay;
            m_ExcelMsgActive = false;
            MatchRules.ScoreLimits[0]++;
        }

        public override void Initialize()
        {
 	        IsInitialized = true;
        }
        
        /// <summary>
        /// Only draws when on screen; materialRef must hold keys 0, 2 and 3, and layer 2 carries
        /// the owner tint.
        /// </summary>
        public void DrawOverlay(float time, Material material, System.Collections.Generic.Dictionary<int, int> materialRef, SpriteBatch spriteBatch, Camera camera)
        {
            if (camera.OnScreen(this.Position, GetSize()))
            {
                Color tColor = colorGoal;
                if (Owner != null)
                {
                    tColor = Owner.GetTeamColor();
                }
                // Blends from colorGoal, the previous owner's colour or white if the object was
                // neutral, to the new owner's colour. Owner is non-null here because capture
                // assigns it before the blend starts.
                if (m_ExcelMsgActive)
                {
                    tColor = Color.Lerp(colorGoal, Owner.GetTeamColor(), m_timeLastExcelNotify);
                }

                Draw(time, spriteBatch, material.Texture, material.Tiles[materialRef[0]].SourceRectangle, Color.White, camera);
                Draw(time, spriteBatch, material.Texture, material.Tiles[materialRef[2]].SourceRectangle, tColor, camera);
                Draw(time, spriteBatch, material.Texture, material.Tiles[materialRef[3]].SourceRectangle, Color.White, camera);
                    
                if (m_isReactivating)
                {
                    // The text is drawn twice from one request: black at a (-2,-2) offset as a
                    // shadow, then white at Position, both at the current alpha.
                    float tScale = 0.8f * camera.Zoom.X;
                    Vector2 tPos = Position;
                    tPos -= new Vector2(2f, 2f);
                    DrawRequest NegativeText = new DrawRequest(PurifyObject.Font, m_renderText, tPos, m_origin, false, false, GetRotationInternal(), new Vector2(tScale), Color.Black * m_renderAlp);
                    DrawingManager.DrawOnLayer(NegativeText, 1, DrawingBlendingType.AlphaBlend);
                    tPos += new Vector2(2f, 2f);
                    NegativeText.position = tPos;
                    NegativeText.tint = Color.White * m_renderAlp;
                    DrawingManager.DrawOnLayer(NegativeText, 1, DrawingBlendingType.AlphaBlend);
                }
            }
        }

        public override void Draw(float time, SpriteBatch spriteBatch, Texture2D tex, Rectangle? sourceRect, Color tint, Camera camera)
        {
            base.Draw(time, spriteBatch, tex, sourceRect, tint, camera);
        }

        public override void Update(float time)
        {
            if (!m_ExcelMsgActive)
            {
                // In CLAIM mode an owned object stops scanning, so only neutral ones can change
                // hands; other modes always scan.
                if (AbroniumData.Map.currentGameMode != AbroniumData.MapTypes.CLAIM || Owner == null)
                {
                    m_responseTime = (float)Math.Max(0.0, (double)m_responseTime - (double)time);
                    if ((double)m_responseTime == 0.0)
                    {
                        FindNearestTarget();
                        m_responseTime = 0.6f;
                    }
                }                
            }

            bool purifying = false;
            if (!m_ExcelMsgActive)
            {
                if ((double)m_distance < (double)attackRange)
                {
                    if ((m_t != null) && (!m_t.IsDying))
                    {
                        if (AbroniumData.Map.currentGameMode != AbroniumData.MapTypes.CLAIM || Owner == null)
                        {
                            purifying = true;
                            m_isReactivating = true;
                            // With attackDelay 3 the first frame shows "2" because (int)2.98 is 2,
                            // then "1". Capture fires once the countdown drops below 1, about two
                            // seconds in.
                            delayCountdown = (float)Math.Max(0.0, (double)delayCountdown - (double)time);
                            if (m_renderInt != (int)delayCountdown)
                            {
                                m_renderInt = (int)delayCountdown;
                                m_renderText = m_renderInt.ToString();
                                m_measureString = PurifyObject.Font.MeasureString(m_renderText);
                                m_origin = new Vector2(m_measureString.X / 2f, m_measureString.Y / 2f);
                            }

                            if ((int)delayCountdown == 0)
                            {
                                // Setting the distance to attackRange stops purifying until the
                                // next scan refreshes it.
                                m_distance = attackRange;
                                // A neutral capture adds to ScoreCaps[0]; otherwise the previous
                                // owner loses one team score in team matches and one RoundDeaths,
                                // and its colour becomes the blend start.
                                if (Owner == null)
                                    MatchRules.ScoreCaps[0]++;
                                else
                                {
                                    if (AbroniumData.Map.currentTeamMatch)
                                        Owner.GameContext.Score -= 1;
                                    Owner.RoundDeaths--;
                                    colorGoal = Owner.GetTeamColor();
                                }
                                Owner = m_t;
                                if (AbroniumData.Map.currentTeamMatch)
                                    Owner.GameContext.Score += 1;
                                Owner.RoundDeaths++;
                                m_isReactivating = false;
                                delayCountdown = 0f;
                                m_timeLastExcelNotify = 0.0f;
                                m_ExcelMsgActive = true;
                                lastExcelStationNr = -1;
                                
                                // Credits the new owner's combo with 300 and plays effect 17,
                                // which LoadContent registers, in the new team colour.
                                Owner.GetCombo().RegisterHit(300, 0f, string.Empty);
                                if (AudioManager != null)
                                    AudioManager.SpawnEffect(17, Position, Owner.GetTeamColor());
                                SoundManager.PlayCueAt(EventCategory.Weapons_fire, "Station_Excel", this);
                            }

                            m_renderAlp = (float)Math.Min(1.0, (double)m_renderAlp + (double)time);
                        }
                    }
                }
            }

            // Out of range or paused, the countdown is restored to full. Fading text clears
            // m_isReactivating only when its alpha was already 0 at the start of the frame, so it
            // lingers one extra frame.
            if (!purifying)
            {
                if (m_isReactivating)
                {
                    if (m_renderAlp == 0.0)
                    {
                        m_isReactivating = false;
                    }
                    delayCountdown = attackDelay;//reset timer
                    m_renderAlp = (float)Math.Max(0.0, (double)m_renderAlp - (double)time);
                }
                else
                {
                    delayCountdown = attackDelay;
                }
            }

            if (m_ExcelMsgActive)
            {
                // The blend lasts one second of accumulated time, then scanning resumes.
                m_timeLastExcelNotify = (float)Math.Min(1.0, (double)m_timeLastExcelNotify + (double)time);
                if (m_timeLastExcelNotify == 1.0f)
                    m_ExcelMsgActive = false;
            }
            
            base.Update(time);
        }
        
        /// <summary>
        /// Picks the nearest non-dying character, skipping the owner's own team (team matches) or
        /// squad (otherwise); any character qualifies when unowned. m_t stays null if none qualify.
        /// </summary>
        protected void FindNearestTarget()
        {
            m_distance = 0f;
            m_t = null;

            float tDistance;

            foreach (PlayerProfile tPlayer in GameSession.Match.players)
            {
                if (tPlayer != null)
                {
                    if (!tPlayer.Character().IsDying)
                    {
                        if (Owner == null || (AbroniumData.Map.currentTeamMatch && tPlayer.Character().GameContext.TeamNr != Owner.GameContext.TeamNr || !AbroniumData.Map.currentTeamMatch && tPlayer.Character().SquadId != Owner.SquadId))
                        {
                            tDistance = Vector2.Distance(tPlayer.Character().Position, this.Position);

                            if (m_t == null || tDistance < m_distance)
                            {
                                m_distance = tDistance;
                                m_t = tPlayer.Character();
                            }
                        }
                    }
                }
            }

            if (m_t != null)
            {
                // When the nearest side differs from the last one, the countdown restarts and
                // blend progress resets to 0, so switching challengers cannot carry over progress.
                if (AbroniumData.Map.currentTeamMatch && m_t.GameContext.TeamNr != lastExcelStationNr || !AbroniumData.Map.currentTeamMatch && m_t.SquadId != lastExcelStationNr)
                {
                    if (AbroniumData.Map.currentTeamMatch)
                        lastExcelStationNr = m_t.GameContext.TeamNr;
                    else
                        lastExcelStationNr = m_t.SquadId;

                    delayCountdown = attackDelay;//reset timer
                    m_timeLastExcelNotify = 0.0f;
                }
            }
        }

        /// <summary>
        /// Returns false for every contact.
        /// </summary>
        public override bool Touch(PhysicsItem cider)
        {
            return false;
        }

        /// <summary>
        /// Returns false for every damage call, so the object has no health.
        /// </summary>
        public override bool Damage(PhysicsItem cider, float amount)
        {
            return false;
        }

        /// <summary>
        /// Only the first call after unloading has effect, and Effects must be non-null because it
        /// is used without a check.
        /// </summary>
        public static void LoadContent(SpriteFont SpriteFont, FloodedRenderEngine.ParticleEffectManager Effects)
        {
            if (!m_Loaded)
            {
                PurifyObject.AudioManager = Effects;
                PurifyObject.AudioManager.RegisterParticleEffect(17, ParticleEffectType.Spinner.ToString(), 4);

                PurifyObject.Font = SpriteFont;
                m_Loaded = true;
            }
        }

        /// <summary>
        /// Clearing the flag lets LoadContent run again. Once AudioManager is null, Update skips
        /// the capture effect.
        /// </summary>
        public static void UnloadContent()
        {
            m_Loaded = false;
            if (PurifyObject.AudioManager != null)
            {
                PurifyObject.AudioManager.UnregisterParticleEffect(17);
                PurifyObject.AudioManager = null;
            }
            PurifyObject.Font = null;
        }
    }
}
