/*
 * Holds one participant's controller, slot, name, texture and computer flag, together with a team
 * colour index whose tint is looked up in PlayerShip.TeamColors.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

public sealed class Player
{
    public PlayerIndex Controller;
    public byte Slot;
    public Color tint;
    private int _intTriangleColor;
    public string name;
    public Texture2D texture;
    private bool _isComputer;
    public bool IsActive = false;
    public Vector2 anchor = new Vector2(-1, -1);

    public Player(int triangleColor, string name, bool isComputer)
    {
        // A negative index skips the lookup and leaves tint at its default value, but the index
        // itself is still stored.
        if (triangleColor >= 0)
        {
            tint = PlayerShip.TeamColors[(byte)triangleColor];
        }
        _intTriangleColor = triangleColor;
        this.name = name;
        _isComputer = isComputer;
    }

    public void SetIndex(int triangleColor)
    {
        _intTriangleColor = triangleColor;
        // The index is cast to byte before the lookup into TeamColors.
        tint = PlayerShip.TeamColors[(byte)_intTriangleColor];
    }

    public int GetIndex()
    {
        return _intTriangleColor;
    }

    public bool IsComputer()
    {
        return _isComputer;
    }

    public void SetComputer(bool isComputer)
    {
        _isComputer = isComputer;
    }
}
