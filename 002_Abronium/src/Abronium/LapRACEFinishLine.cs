/*
 * Invisible, inactive finish line that records laps when a player ship touches it. A crossing
 * counts only for a ship with no finish time, no spawn protection and IsHidden set. Counting a
 * crossing clears IsHidden, so that ship's next crossing counts only after something sets the flag
 * again. Each counted crossing appends Map.startTicks to the ship's LapTimes, picks a finish,
 * last-lap or ordinary outcome by comparing the lap count with MatchRules.GetScoreGoal(), plays a
 * cue and posts a floating time message through the static LevelContent manager.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine;
using FloodedRenderEngine.Helpers;
using FloodedRenderEngine.SceneItems;
using AbroniumData;

namespace Abronium
{
    /// <summary>
    /// goal for a lapRACE map
    /// </summary>
    public sealed class LapRACEFinishLine : PowerUp
    {
        //var to check whether this class is ready
        protected static bool isAbleToUseClass = false;

        /// <summary>
        /// readonly var whether this class is ready
        /// </summary>
        /// <returns>If loaded</returns>
        public static bool IsContentLoaded()
        {
            return isAbleToUseClass;
        }

        /// <summary>
        /// privately loads / unloads this class
        /// while setting isAbleToUseClass to true
        /// </summary>
        /// <param name="_isAbleToUseClass">If loaded or unloaded</param>
        public static void SetContentLoaded(bool _isAbleToUseClass)
        {
            isAbleToUseClass = _isAbleToUseClass;
        }


        /// <summary>
        /// Message manager set by LoadContent. Touch adds its floating messages here, so
        /// LoadContent must run before any lap is counted.
        /// </summary>
        public static IngameMessageManager LevelContent;

        public LapRACEFinishLine()
        {
        }

        public override void SetUp(ProjectileSpawner weaponData, PlayerShip player)
        {
            base.SetUp(weaponData, player);

            // Turns off PowerUp's pulsing scale and spin in Draw and Update.
            IsBobbing = false;

            // Starts hidden, inactive and not selected; it acts through Touch alone.
            isVisible = false;
            isActive = false;
            isSelected = false;
        }


        public override PhysicsItem NewInstance()
        {
            return new LapRACEFinishLine();
        }

        /// <summary>
        /// Empty override, so no markers are drawn for the finish line.
        /// </summary>
        public override void DrawMarkers(float updateSpeed, SpriteBatch spriteBatch, Camera activeCamera)
        {
        }


        public override bool Touch(PhysicsItem other)
        {
            if (other is PlayerShip)
            {
                PlayerShip p = (PlayerShip)other;

                //only modify if not invulnerable, not already finished and ready to go

                if (p.FinishTime.TotalSeconds <= 0 && !p.IsSpawnProtected() && p.IsHidden)
                {
                    

                    p.IsHidden = false;

                    String cachedTime = String.Empty;
                    // Added before the checks below, so LapTimes.Count already includes this
                    // crossing.
                    p.LapTimes.Add(Map.startTicks);

                    // Map.startTicks is assigned to the TimeSpan FinishTime, so its text looks
                    // like "00:01:23.4560000". That has 16 characters, and Substring(3, 8) gives
                    // "01:23.45". On a whole second the text is "00:01:23", only 8 characters, so
                    // Substring(3, 5) gives "01:23" and " s" is appended.
                    if (Map.startTicks.ToString().Length >= 11)
                    {
                        cachedTime = Map.startTicks.ToString().Substring(3, 8);
                    }
                    else
                    {
                        cachedTime = Map.startTicks.ToString().Substring(3, 5) + " s";
                    }

                    //check whether tour complete
                    if (p.LapTimes.Count >= MatchRules.GetScoreGoal())
                    {
                        //check whether time is important (retrive from settings)
                        if (GameHost.Config[2].SettingValue > 0)
                        {
                            // When setting 2 is positive, the finish time is also added to the
                            // ship's GameContext.Time total; either way, FinishTime is stored and
                            // stops further laps from counting.
                            p.FinishTime = Map.startTicks;
                            p.GameContext.Time += p.FinishTime;
                        }
                        else
                        {
                            p.FinishTime = Map.startTicks;
                        }
                        
                        cachedTime = "finish! time: " + cachedTime;

                        SoundManager.PlayCueAt(EventCategory.Ingame_Events, "ingame_event_objective_completed", this);
                    }
                    else if (p.LapTimes.Count == MatchRules.GetScoreGoal() - 1)
                    {
                        // Reached one counted crossing before the goal. With a goal of 3, the
                        // second crossing lands here and the third finishes. It also registers a
                        // combo hit worth 500.
                        p.GetCombo().RegisterHit(500, 1f, "last lap!");
                        cachedTime = "last lap! time: " + cachedTime;

                        SoundManager.PlayCueAt(EventCategory.Ingame_Events, "ingame_event_objective_currently_completing", this);
                    }
                    else
                    {
                        SoundManager.PlayCueAt(EventCategory.Ingame_Events, "ingame_event_objective_currently_completing", this);
                    }

                    //finally create new textElement

                    FloatingMessage element = new FloatingMessage(cachedTime, p.Velocity);
                    
                    // The message is shown at the finish line's position and is given the ship's
                    // velocity through its constructor.
                    element.Position = Position;
                    element.Initialize();
                    
                    LevelContent.Messages.Add(element);
                }
            }
            // Passes on to PowerUp.Touch, which calls Die for player ships; Die is empty here, so
            // the line stays in the map.
            return base.Touch(other);
        }


        public static void LoadContent(GameRoot loadedContent, IngameMessageManager messageManager, ParticleEffectManager particleManager, Map mc)
        {
            SetContentLoaded(true);

            if (loadedContent.GetContent() == null)
                throw new ArgumentNullException("contentManager");

            // Every instance shares this one manager.
            LevelContent = messageManager;
        }

        public static void UnloadContent()
        {
            // Unoad the class
            SetContentLoaded(false);
        }

        /// <summary>
        /// Does nothing for any collider or cleanUp value.
        /// </summary>
        public override void Die(PhysicsItem collider, bool cleanUp)        
        {
        }
    }
}
