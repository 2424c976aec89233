// Type: WeaponSelection

using Abronium;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.SceneItems;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;


/// <summary>
/// List of a ship's weapon groups plus a current selection; every selection change marks the owner
/// dirty, and only the selected group is fired, updated and drawn.
/// </summary>
public sealed class WeaponSelection : List<ConnectedWeapons>
{
    public bool SelectionChanged;
    PlayerShip owner;
    public ConnectedWeapons SelectedWeapon;
    public int SelectedIndex;

    public WeaponSelection(ConnectedWeapons weapon, PlayerShip owner)
    {
        this.owner = owner;
        this.AddWeapon(weapon);
    }

    public WeaponSelection(PlayerShip owner)
    {
        this.owner = owner;
    }

    /// <summary>
    /// Linear search by weapon id; entries with id -1 never match, so a search for -1 returns null.
    /// </summary>
    public ConnectedWeapons FindById(int weaponId)
    {
        for (int index = 0; index < this.Count; ++index)
        {
            if (this[index].GetWeaponId() != -1 && this[index].GetWeaponId() == weaponId)
                return this[index];
        }
        return null;
    }

    public void AddWeapon(ConnectedWeapons weapon)
    {
        // A lone entry without a primary weapon is a placeholder and is dropped before the new
        // weapon is added.
        if (this.Count == 1 && this[0].PrimaryWeapon == null)
            this.Clear();
        // Weapons with id -1 are always appended; others are appended only when no entry has the
        // same id, so duplicates are skipped.
        if (weapon.GetWeaponId() == -1 || this.FindById(weapon.GetWeaponId()) == null)
            this.Add(weapon);
        // If the weapon was a duplicate and was not added, Select does not find it, clears the
        // selection, and the fallback below picks the first entry.
        if (this.SelectedWeapon == null || this.SelectedWeapon.PrimaryWeapon == null)
            this.Select(weapon);
        if (this.SelectedWeapon == null)
        {
            this.SelectedWeapon = this[0];
            this.owner.IsDirty = true;
        }
    }

    public void Select(ConnectedWeapons weapon)
    {
        if (weapon != null && this.Contains(weapon))
        {
            this.SelectedWeapon = weapon;
            this.SelectionChanged = true;
        }
        else
        {
            if (this.SelectedWeapon != null)
                this.SelectionChanged = true;
            this.SelectedWeapon = null;
        }
        // The index is found through the id, so a selection whose id is -1 gets index -1.
        if (this.Count > 0 && this.SelectedWeapon != null)
            this.SelectedIndex = this.IndexOf(this.FindById(this.SelectedWeapon.GetWeaponId()));
        this.owner.IsDirty = true;
    }

    /// <summary>
    /// Requires a current selection; id -1 installs a fresh empty group that is not added to the
    /// list, and a known id reuses the list entry only when the current selection has a primary
    /// weapon, otherwise building a new group from the faction.
    /// </summary>
    public void SetSelectedById(int weaponId, PlayerShip ship)
    {
        if (weaponId == -1)
        {
            this.SelectedWeapon = new ConnectedWeapons(null, ship);
        }
        else
        {
            ConnectedWeapons found = null;
            if (this.SelectedWeapon.PrimaryWeapon != null)
                found = this.FindById(weaponId);
            if (found == null)
                found = GameSession.Match.factions[weaponId].CreateConnectedWeapons(ship);
            this.SelectedWeapon = found;
        }
        this.owner.IsDirty = true;
    }

    public void SelectNext()
    {
        if (this.Count > 0)
        {
            // Wraps to the first entry when nothing is selected or the current entry is last; with
            // three entries and the current one at index 2, the next is index 0.
            int currentIndex = this.SelectedWeapon == null ? -1 : this.IndexOf(this.FindById(this.SelectedWeapon.GetWeaponId()));
            if (this.SelectedWeapon == null || currentIndex >= this.Count - 1)
                this.SelectedWeapon = this[0];
            else
                this.SelectedWeapon = this[this.IndexOf(this.FindById(this.SelectedWeapon.GetWeaponId())) + 1];
            // An entry without a primary weapon is removed when reached and the step repeats; each
            // pass shrinks the list, and the repetition stops at one entry.
            if (this.SelectedWeapon != null && this.SelectedWeapon.PrimaryWeapon == null && this.Count > 1)
            {
                this.Remove(this.SelectedWeapon);
                this.SelectNext();
            }
            else
                this.SelectionChanged = true;
            if (this.Count > 0 && this.SelectedWeapon != null)
                this.SelectedIndex = this.IndexOf(this.FindById(this.SelectedWeapon.GetWeaponId()));
        }
        this.owner.IsDirty = true;
    }

    public void SelectPrevious()
    {
        if (this.Count > 0)
        {
            int currentIndex = this.SelectedWeapon == null ? -1 : this.IndexOf(this.FindById(this.SelectedWeapon.GetWeaponId()));
            // Mirror of SelectNext: it wraps to the last entry from the first one or from no
            // selection, and removes entries without a primary weapon the same way.
            if (this.SelectedWeapon == null || currentIndex <= 0)
                this.SelectedWeapon = this[this.Count - 1];
            else
                this.SelectedWeapon = this[currentIndex - 1];
            if (this.SelectedWeapon != null && this.SelectedWeapon.PrimaryWeapon == null && this.Count > 1)
            {
                this.Remove(this.SelectedWeapon);
                this.SelectPrevious();
            }
            else
                this.SelectionChanged = true;
            if (this.Count > 0 && this.SelectedWeapon != null)
                this.SelectedIndex = this.IndexOf(this.FindById(this.SelectedWeapon.GetWeaponId()));
        }
        this.owner.IsDirty = true;
    }

    public void StartFiring()
    {
        if (this.SelectedWeapon == null)
            return;
        this.SelectedWeapon.FirePrimary();
    }

    public void StopFiring()
    {
        if (this.SelectedWeapon == null)
            return;
        this.SelectedWeapon.FireSecondary();
    }

    public void Update(float elapsed)
    {
        if (this.SelectedWeapon == null)
            return;
        this.SelectedWeapon.Update(elapsed);
    }

    public void Draw(float elapsed, SpriteBatch spriteBatch, Camera camera)
    {
        if (this.SelectedWeapon == null)
            return;
        this.SelectedWeapon.DrawWeapons(elapsed, spriteBatch, camera);
    }
}
