/*
 * Tracks a hit combo and its score multiplier, and animates an on-screen counter with a particle
 * trail for it. RegisterHit adds hits and raises the multiplier. UpdateCombo runs per frame: it
 * decays the count, steps the multiplier down and refills the count, and pays bonuses into the
 * player's TargetScore after a short delay. DrawCombo renders the numbers and particles. All three
 * share the scale and alpha fields as animation state. UpdateCombo only moves particles or steps
 * the multiplier after DrawCombo has run once with the counter visible, because that is where
 * hasPlaced is set. CollectScore pays out what remains, and ResetCombo clears the counter state.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Abronium;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.SceneItems;

public sealed class ComboCounter
{
    /// <summary>
    /// Shown combo count; it can go negative when RegisterHit gets a negative Add, and UpdateCombo
    /// then walks it back up toward zero.
    /// </summary>
    public int ComboHits = 0;
    /// <summary>
    /// Score added by hits that has not yet been moved into the delayed energy bonus or collected.
    /// </summary>
    public int pendingScore = 0;

    private Vector2 Position;
    /// <summary>
    /// Screen corner the particles travel toward; DrawCombo picks it from the camera's viewport.
    /// </summary>
    private Vector2 NewPosition;

    /// <summary>
    /// Time left before decay starts; RegisterHit sets it to 1, so the count holds for one unit of
    /// elapsed after each hit.
    /// </summary>
    private float HoldTime = 0;
    private float Player1Scale = 0;
    /// <summary>
    /// Master visibility of the counter, squared into the text alpha; zero means hidden, which lets
    /// UpdateCombo return early and DrawCombo draw only particles.
    /// </summary>
    private float Player2Scale = 0;
    private float BonusScale = 0;
    private float BonusAppreance = 0;
    private float IncScale = 0;

    private float IncScaleBase1 = 0;
    private float IncScaleBase2 = 0;

    private string IncText = string.Empty;
    private string IncBaseText = "1";

    private string PlayerText1 = "1";

    /// <summary>
    /// Current multiplier, shown through PlayerText1.
    /// </summary>
    private float increaseBase = 0;

    /// <summary>
    /// Highest ComboHits since the multiplier last dropped to its floor; it is the amount the count
    /// refills to when the multiplier steps down.
    /// </summary>
    private int inc = 0;

    private bool IncreaseFlag = false;

    /// <summary>
    /// Countdown before energy_bonus_add is paid into the player's score.
    /// </summary>
    private float energy_bonus_showing = 0;
    private int energy_bonus_add = 0;

    /// <summary>
    /// Set by the first visible DrawCombo, after Position has been computed from the camera.
    /// </summary>
    public bool hasPlaced = false;

    private ParticleEffect BonusParticles;

    public ComboCounter()
    {
        hasPlaced = false;
        NewPosition = new Vector2(170, 70);

        BonusParticles = new ParticleEffect();
        // The particle setup comes from a template item in the active scene, so constructing a
        // counter needs that scene loaded.
        ParticleEffect ParticleTemplate = (ParticleEffect)SceneManager.ActiveScene.GetTemplateItem("bonus_counter_particle");
        ParticleTemplate.CopyValuesTo(BonusParticles);
        BonusParticles.Layer = 1;
        BonusParticles.Position = Position;
        BonusParticles.IgnoreCameraPosition = true;

        BonusParticles.Emitter.AttractorEnabled = false;
        
        BonusParticles.Emitter.AttractorForce = 10;
        BonusParticles.Stop();
    }

    /// <summary>
    /// Refreshes the displayed text only when the value changes, then stores it.
    /// </summary>
    private void SetPlayerBase(float Value)
    {
        if (increaseBase != Value)
        {
            PlayerText1 = Value.ToString();
        }

        increaseBase = Value;
    }

    /// <summary>
    /// Keeps the previous multiplier and its text so DrawCombo can fade it out while the new one
    /// fades in.
    /// </summary>
    private void SetPlayerNewBase(float Value)
    {
        IncScaleBase2 = Value;
        IncBaseText = IncScaleBase2.ToString();
    }

    /// <summary>
    /// Moves the current multiplier into IncScaleBase2 and raises it by BaseInc. For example, with
    /// increaseBase 1.5 and BaseInc 0.5, IncScaleBase2 becomes 1.5 and increaseBase becomes 2,
    /// shown as "2". The fade-out and fade-in values restart from their ends.
    /// </summary>
    public void RegisterHit(int Add, float BaseInc, string Text)
    {
        //Update
        SetPlayerNewBase(increaseBase);

        //Setting base
        SetPlayerBase(IncScaleBase2 + BaseInc);

        //1 and 0
        IncScaleBase1 = 0;
        IncScale = 1;

        //0 and 1
        BonusScale = 0;
        BonusAppreance = 1;

        //Flag
        IncreaseFlag = true;

        //Text it self
        IncText = Text;

        //Bonus in total
        pendingScore += Add;

        ComboHits += Add;
        // Keeps inc as the peak count, so a refill restores the best count reached.
        if (ComboHits > inc) { inc = ComboHits; }

        HoldTime = 1;

        if (Player2Scale == 0) { Player1Scale = 0; }

        // A tiny non-zero value wakes the counter: UpdateCombo no longer returns early and starts
        // growing it toward 1.
        if (Player2Scale == 0) { this.Player2Scale = 0.0001f; }

        BonusParticles.Play();

    }

    private void ShowEnergyBonus(int _Add)
    {
        energy_bonus_showing = 0.8f;
        energy_bonus_add += _Add;
    }

    public void UpdateCombo(PlayerShip player, float elapsed)
    {
        // Keeps running while hidden if an energy bonus still has to be paid.
        if (Player2Scale == 0 && energy_bonus_add == 0) { return; }

        if (HoldTime <= 0)
        {
            // Once the hold ends, pending score goes into the delayed bonus and is cleared.
            if (pendingScore != 0)
            {
                ShowEnergyBonus(pendingScore);
                pendingScore = 0;
            }

            // Decay is per call, not scaled by elapsed, and the steps stack. Example: 450 drops by
            // 2 to 448, by 5 to 443 because it is above 200, then by 10 to 433 because it is above
            // 400.
            if (ComboHits > 0) { ComboHits = System.Math.Max(0, ComboHits - 2); }
            
            if (ComboHits > 0 && ComboHits > 200) { ComboHits = System.Math.Max(0, ComboHits - 5); }

            if (ComboHits > 0 && ComboHits > 400) { ComboHits = System.Math.Max(0, ComboHits - 10); }

            // Negative counts climb by 2 per call, clamped at zero.
            if (ComboHits < 0)
            {
                ComboHits = System.Math.Min(0, ComboHits + 2);
                if (hasPlaced) { BonusParticles.Position = NewPosition; }
            }
            else if (ComboHits > 0 && hasPlaced)
            {
                BonusParticles.Position = Position;
                // The attractor offset is relative to the emitter, so this difference pulls the
                // particles from the counter to NewPosition.
                BonusParticles.Emitter.AttractorPositionOffset = -Position + NewPosition;
                BonusParticles.Emitter.AttractorEnabled = true;
            }
        }
        else
        {
            if (hasPlaced)
            {
                // During the hold, the particles sit at the counter or a fixed corner with the
                // attractor off.
                if (ComboHits < 0 && hasPlaced)
                {
                    BonusParticles.Position = new Vector2(170, 70);
                } else if (ComboHits > 0 && hasPlaced) 
                {
                    BonusParticles.Position = Position;
                }
                BonusParticles.Emitter.AttractorEnabled = false;
            }
        }

        if (hasPlaced)
        {
            // When the count runs out and the multiplier is above 1, it steps down and the count
            // refills. Example: inc 100 and base 2.5 are fractional, so the base becomes 2 and the
            // count refills to (int)(100*0.5)=50. Next time 2 is whole, so the base becomes 1 and
            // the count refills to 100. Each refill is also queued as a bonus.
            if (ComboHits == 0 && increaseBase > 1)
            {
                IncScaleBase1 = 0;
                IncScale = 1;

                // Starting at 3 makes the new number shrink down to 1 in the IncreaseFlag-false
                // animation below.
                BonusScale = 3;
                BonusAppreance = 1;

                SetPlayerNewBase(increaseBase);

                if (IncScaleBase2 != (int)IncScaleBase2)
                {
                    SetPlayerBase((int)increaseBase);
                    ComboHits = (int)(inc * (IncScaleBase2 % 1));
                    ShowEnergyBonus((int)(inc * (IncScaleBase2 % 1)));
                }
                else
                {
                    SetPlayerBase(increaseBase - 1F);
                    ComboHits = inc;
                    ShowEnergyBonus(inc);
                }

                IncreaseFlag = false;
            }
            else if (ComboHits == 0 && increaseBase < 2)
            {
                // The branch above takes any multiplier above 1, so this one runs only at a
                // multiplier of 1 or less. It fades out at 2 per second and stops the particles at
                // zero.
                if (Player2Scale > 0)
                {
                    Player2Scale -= elapsed * 2;
                }
                else
                {
                    Player2Scale = 0;
                    BonusParticles.Stop();
                }

                inc = 0;
                SetPlayerBase(0);
            }

            else if(ComboHits != 0)
            {
                // While hits remain, both scales grow toward 1 at 1 per second and are clamped
                // there.
                if (Player2Scale != 1 || Player1Scale != 1)
                {
                    if (Player2Scale < 1)
                    {
                        Player2Scale += elapsed * 1;
                    }
                    else
                    {
                        Player2Scale = 1;
                    }

                    if (Player1Scale < 1)
                    {
                        Player1Scale += elapsed * 1;
                    }
                    else
                    {
                        Player1Scale = 1;
                    }
                }
            }
            

            if (Player2Scale > 0)
            {
                // After a hit, the old multiplier grows and fades, while the new one fades in at
                // double speed and grows from 0 to 1.
                if (IncreaseFlag)
                {
                    if (IncScale > 0)
                    {
                        BonusAppreance += elapsed * 1;
                        IncScale -= elapsed * 1;
                    }
                    else IncScale = 0;

                    if (IncScaleBase1 < 1)
                    {
                        IncScaleBase1 += elapsed * 2;
                    }
                    else IncScaleBase1 = 1;

                    if (BonusScale < 1)
                    {
                        BonusScale += elapsed * 2;
                    }
                    else BonusScale = 1;
                }
                else
                {
                    // After a step down, the old multiplier shrinks as it fades, and BonusScale
                    // shrinks from 3 back to 1.
                    if (IncScale > 0)
                    {
                        BonusAppreance -= elapsed * 1;
                        IncScale -= elapsed * 1;
                    }
                    else IncScale = 0;

                    if (IncScaleBase1 < 1)
                    {
                        IncScaleBase1 += elapsed * 1;
                    }
                    else IncScaleBase1 = 1;

                    if (BonusScale > 1)
                    {
                        BonusScale -= elapsed * 2;
                    }
                    else BonusScale = 1;
                }
            }
            else
            {
                // While hidden, both multiplier texts fade out, and the label is cleared only when
                // nothing is left.
                if (IncScale > 0)
                {
                    IncScale -= elapsed * 1;
                }
                else IncScale = 0;

                if (IncScaleBase1 > 0)
                {
                    IncScaleBase1 -= elapsed * 1;
                }
                else IncScaleBase1 = 0;

                if (ComboHits == 0 && increaseBase == 0)
                {
                    IncText = string.Empty;
                }
            }
        }
        else
        {
            // HoldTime can drop below zero because the countdown subtracts a whole elapsed step.
            if (!hasPlaced && HoldTime < 0)
            {
                Player2Scale = 0;
            }
        }
        
        if (HoldTime > 0)
        {
            HoldTime -= elapsed * 1;
        }


        // The payout waits until the 0.8 countdown passes. Each ShowEnergyBonus restarts it, so
        // bonuses that come close together merge into one payout.
        energy_bonus_showing -= elapsed;

        if (energy_bonus_showing <= 0) { 
            if(energy_bonus_add != 0)
            {
                player.TargetScore += energy_bonus_add;
                energy_bonus_add = 0;
            }
        }
    }

    /// <summary>
    /// Computes Position and NewPosition from the camera on every call, and queues each text twice:
    /// a black copy offset by 2 pixels as a shadow, then a white copy.
    /// </summary>
    public void DrawCombo(SpriteFont _SpriteFont, SpriteBatch _Batch, float _Scale, Camera camera)
    {
        if (Player2Scale == 0)
        {
            // While hidden, particles are still updated and drawn as long as any are live, so the
            // trail can finish.
            if (BonusParticles.Emitter.ParticleTypes[0].TotalParticleCount > BonusParticles.Emitter.ParticleTypes[0].FreeParticleCount)
            {
                BonusParticles.Update(_Scale);
                BonusParticles.Draw(_Scale);
            }

            return;
        }

        if (!hasPlaced) { hasPlaced = true; }

        //Modification
        float ScaleBase1 = (float)Math.Pow(Player1Scale, 2);
        // Squaring eases the fade. For example, a Player1Scale of 0.5 gives 0.25, which is a text
        // scale of 0.125.
        float ScaleBase2 = (float)Math.Pow(Player2Scale, 2);

        Position = Vector2.Add(camera.ScreenCenter, new Vector2(-25, -100));
        // Short viewports move the counter 30 pixels lower.
        if (camera.ViewPortSize.Y < 720) { Position.Y += 30; }

        // Chooses the particles' target corner from the viewport offset and size.
        if (camera.ViewPortPosition.X > 0 && NewPosition.X != 1110)
        {
            NewPosition = new Vector2(470, 70);
        }
        else if (camera.ViewPortSize.X == GameProgress.viewportSize.X)
        {
            NewPosition = new Vector2(210, 90);
        }
        else if (NewPosition.X != 170)
        {
            NewPosition = new Vector2(170, 70);
        }	

        BonusParticles.Update(_Scale);
		BonusParticles.Draw(_Scale);

        // The upper "+" appears only with a multiplier above 1.
        if (increaseBase > 1)
        {
            DrawingManager.DrawOnLayer(new DrawRequest(_SpriteFont, "+", Position - new Vector2(10, 25), true, 0F, new Vector2(ScaleBase1 * 0.5F), new Color(0, 0, 0) * ScaleBase2), 1, DrawingBlendingType.AlphaBlend);
            DrawingManager.DrawOnLayer(new DrawRequest(_SpriteFont, "+", Position - new Vector2(8, 23), true, 0F, new Vector2(ScaleBase1 * 0.5F), new Color(255, 255, 255) * ScaleBase2), 1, DrawingBlendingType.AlphaBlend);
        }

        DrawingManager.DrawOnLayer(new DrawRequest(_SpriteFont, IncText, Position - new Vector2(2, 52), true, 0F, new Vector2(ScaleBase1 * 0.5F), new Color(0, 0, 0) * ScaleBase2), 1, DrawingBlendingType.AlphaBlend);
        DrawingManager.DrawOnLayer(new DrawRequest(_SpriteFont, IncText, Position - new Vector2(0, 50), true, 0F, new Vector2(ScaleBase1 * 0.5F), new Color(255, 255, 255) * ScaleBase2), 1, DrawingBlendingType.AlphaBlend);

        // The previous and current multipliers share one spot; they cross-fade through IncScale
        // and IncScaleBase1.
        if (IncScaleBase2 > 0)
        {
            DrawingManager.DrawOnLayer(new DrawRequest(_SpriteFont, IncBaseText, Position - new Vector2(2, 22) - new Vector2(35, 0), true, 0F, new Vector2(BonusAppreance), new Color(0, 0, 0) * IncScale), 1, DrawingBlendingType.AlphaBlend);
            DrawingManager.DrawOnLayer(new DrawRequest(_SpriteFont, IncBaseText, Position - new Vector2(0, 20) - new Vector2(35, 0), true, 0F, new Vector2(BonusAppreance), new Color(255, 255, 255) * IncScale), 1, DrawingBlendingType.AlphaBlend);
        }

        if (increaseBase > 0)
        {
            DrawingManager.DrawOnLayer(new DrawRequest(_SpriteFont, PlayerText1, Position - new Vector2(2, 22) - new Vector2(35, 0), true, 0F, new Vector2(BonusScale), new Color(0, 0, 0) * IncScaleBase1), 1, DrawingBlendingType.AlphaBlend);
            DrawingManager.DrawOnLayer(new DrawRequest(_SpriteFont, PlayerText1, Position - new Vector2(0, 20) - new Vector2(35, 0), true, 0F, new Vector2(BonusScale), new Color(255, 255, 255) * IncScaleBase1), 1, DrawingBlendingType.AlphaBlend);
        }
        
        DrawingManager.DrawOnLayer(new DrawRequest(_SpriteFont, "+", Position - new Vector2(12, 2), true, 0F, new Vector2(ScaleBase1 * 0.5F), new Color(0, 0, 0) * ScaleBase2), 1, DrawingBlendingType.AlphaBlend);
        DrawingManager.DrawOnLayer(new DrawRequest(_SpriteFont, "+", Position - new Vector2(10, 0), true, 0F, new Vector2(ScaleBase1 * 0.5F), new Color(255, 255, 255) * ScaleBase2), 1, DrawingBlendingType.AlphaBlend);
        
        // NumberText.ToCachedText supplies the combo number's text.
        DrawingManager.DrawOnLayer(new DrawRequest(_SpriteFont, NumberText.ToCachedText(ComboHits), Position - new Vector2(2, 2), true, 0F, new Vector2(ScaleBase1 * 0.5F), new Color(0, 0, 0) * ScaleBase2), 1, DrawingBlendingType.AlphaBlend);
        DrawingManager.DrawOnLayer(new DrawRequest(_SpriteFont, NumberText.ToCachedText(ComboHits), Position, true, 0F, new Vector2(ScaleBase1 * 0.5F), new Color(255, 255, 255) * ScaleBase2), 1, DrawingBlendingType.AlphaBlend);
    }

    /// <summary>
    /// Pays out pending score plus the unrefilled multiplier share, inc*(increaseBase-1). For
    /// example, inc 100 and base 2.5 add 150. It then clears the multiplier but leaves ComboHits
    /// and the animation as they are.
    /// </summary>
    public void CollectScore(PlayerShip player)
    {
        player.TargetScore += pendingScore;
        pendingScore = 0;

        player.TargetScore += (int)(inc * (increaseBase - 1));
        increaseBase = 0;
        IncScaleBase2 = 0;
        inc = 0;
    }

    /// <summary>
    /// Leaves energy_bonus_add, its countdown, hasPlaced and the particle emitter untouched, so a
    /// queued energy bonus still pays out on later updates.
    /// </summary>
    public void ResetCombo()
    {
        IncScaleBase2 = 0;
        increaseBase = 0;

        IncScaleBase1 = 0;
        IncScale = 0;

        BonusScale = 0;
        BonusAppreance = 0;

        IncBaseText = string.Empty;
        PlayerText1 = string.Empty;

        IncreaseFlag = false;

        ComboHits = 0;

        inc = 0;
        pendingScore = 0;

        Position = Vector2.Zero;

        HoldTime = 0;
        Player1Scale = 0;
        Player2Scale = 0;
    }
}
