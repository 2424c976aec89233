// Type: PaletteSlot

using Microsoft.Xna.Framework;

/// <summary>
/// Pairs a palette index with its team color; both constructors and SetPaletteIndex keep Tint in
/// step with the index, though the constructor casts the index to byte first.
/// </summary>
public sealed class PaletteSlot
{
    public Color Tint;
    int paletteIndex;
    public int SortOrder;
    public bool IsSelected;

    public PaletteSlot(int paletteIndex, bool isSelected)
    {
        this.Tint = PlayerShip.TeamColors[(byte)paletteIndex];
        this.paletteIndex = paletteIndex;
        this.IsSelected = isSelected;
    }

    public void SetPaletteIndex(int paletteIndex)
    {
        this.paletteIndex = paletteIndex;
        this.Tint = PlayerShip.TeamColors[this.paletteIndex];
    }

    public int GetPaletteIndex()
    {
        return this.paletteIndex;
    }
}
