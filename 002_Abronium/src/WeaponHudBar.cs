/*
 * Shows the player's weapon slots as a strip of icons for a short time after the selected weapon
 * changes. Animate watches SelectedIndex: it fades the strip in, holds it for a moment, then fades
 * it out. DrawWeaponSlots draws the strip with the selected slot near the screen center at full
 * size, and the other slots smaller and dimmer the further they are from it.
 */
using System;
using Microsoft.Xna.Framework;
using Abronium;

internal sealed class WeaponHudBar
{
    private PlayerShip mParent;

    private float scale = 0;

    /// <summary>
    /// Used only as a hold timer: it counts from 1 down to 0 once the strip is fully shown.
    /// </summary>
    private float renderscale = 0;

    private bool flag = false;

    /// <summary>
    /// Last seen selected index; it also marks which slot is drawn as selected.
    /// </summary>
    private int last_count = 0;

    public WeaponHudBar(PlayerShip parent)
    {
        this.mParent = parent;

        if (this.mParent.GetWeapons() != null)
        {
            this.last_count = this.mParent.GetWeapons().SelectedIndex;
        }
    }

    public void Animate(float elapsed)
    {
        if (this.mParent != null && this.mParent.GetWeapons() != null)
        {
            // A change of selection restarts the fade-in and the hold.
            if (this.last_count != this.mParent.GetWeapons().SelectedIndex)
            {
                this.renderscale = 1;
                this.flag = true;
                this.last_count = this.mParent.GetWeapons().SelectedIndex;
            }
        }

        if (this.flag == true)
        {
            this.scale = System.Math.Min(1, this.scale + elapsed*2);

            // At the rate of 2 per second, the strip takes about 0.5 to fade in and holds for 0.5,
            // then clearing flag lets the next calls fade it out over another 0.5.
            if (this.scale == 1)
            {
                this.renderscale = System.Math.Max(0, this.renderscale - elapsed*2);

                if (this.renderscale == 0)
                {
                    this.flag = false;
                    return;
                }
            }
        }
        else if (this.scale != 0)
        {
            this.scale = System.Math.Max(0, this.scale - elapsed*2);

            if (this.scale == 0)
            {
                this.flag = false;
            }
        }
    }

    public void DrawWeaponSlots(int LayerDepth)
    {
        if (this.scale == 0) { return; } //Don't waste CPU ms when it's not visible ...

        var camera = FloodedRenderEngine.Drawing.DrawingManager.Cameras[FloodedRenderEngine.Drawing.DrawingManager.ActiveDrawingCamera];
        var screenSize = camera.ViewPortSize;
        var scale = camera.BaseZoom.X * 1.2f;
        var Size = 53f;
        
        var position = new Vector2((screenSize.X * 0.5f), (screenSize.Y * 0.4f));

        // The leftmost slot starts 0.1 smaller for each slot before the selected one.
        scale -= 0.1f * this.last_count;
        var scalebase = scale;

        // Moves the start left by one slot width for each earlier slot. Example: zoom 1 and
        // selection 2 give widths 58.3 and 63.6, which the draw loop nearly undoes, leaving the
        // selected slot about 5 pixels left of center.
        for (int i = 0; i < this.last_count; i++)
        {
            if (this.mParent.GetWeapons() == null) { continue; }
            if (this.mParent.GetWeapons().Count == 0) { continue; }

            if (this.last_count == i) { break; }
            scalebase += 0.1F;
            position.X -= Size * scalebase;
        }

        for (int i = 0; this.mParent.GetWeapons() != null && i < this.mParent.GetWeapons().Count; i++)
        {
            if (this.mParent.GetWeapons() == null) { continue; }
            if (this.mParent.GetWeapons().Count == 0) { continue; }
            
            var connectedWeapon = this.mParent.GetWeapons()[i];
            if (connectedWeapon == null) { continue; }
            if (connectedWeapon.PrimaryWeapon == null) { continue; }
			
            var weaponMaterial = connectedWeapon.PrimaryWeapon.GetMaterial();
            if(weaponMaterial == null) { continue; }
            if (weaponMaterial.Texture == null) { continue; }
            
            // Unselected slots draw at 60% of the fade alpha.
            var weaponColor =  Color.White * this.scale * 0.6f;
            if (this.last_count == i) { weaponColor = Color.White * this.scale; }

            // The icon tile is chosen by the weapon's ammo cost used as an index into the
            // material's tiles.
            var weaponTile = weaponMaterial.Tiles[connectedWeapon.PrimaryWeapon.GetAmmoCost()];
            var rectangle = weaponTile.SourceRectangle;

			FloodedRenderEngine.Drawing.DrawingManager.DrawOnLayer (new FloodedRenderEngine.Drawing.DrawRequest (weaponMaterial.Texture, position, true, rectangle, 0F, new Vector2 (scale), new Vector2 (0.5F), true, weaponColor, false, false, null), LayerDepth, FloodedRenderEngine.Drawing.DrawingBlendingType.AlphaBlend);
            
            // Half of the current width, then a scale change, then half of the new width, so
            // neighbouring slots touch. Scale grows up to the selected slot and shrinks after it.
            position.X += Size * scale * 0.5f;
            if (this.last_count <= i) { scale -= 0.1F; } else { scale += 0.1F; }
            position.X += Size * scale * 0.5f;
        }
    }
}
