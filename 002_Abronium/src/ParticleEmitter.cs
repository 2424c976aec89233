/*
 * Keeps at most one Spark per OuterBody value, keyed by that value cast to int. Emitting a kind
 * that is already present only refreshes its lifetime, while a new kind gets the next sequence
 * number. Update passes the running count to every spark and then drops the dead ones.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public sealed class ParticleEmitter : Dictionary<int, Spark>
{
    #region Fields and properties
    private Vector2 _frameSize;
    private int _count;
    private List<OuterBody> _removed;
    #endregion

    public ParticleEmitter(Vector2 frameSize)
    {
        this._frameSize = frameSize;
        _removed = new List<OuterBody>();
    }

    #region Add, remove and update objects
    public void Emit(OuterBody icon)
    {
        if (this.ContainsKey((int)icon))
        {
            this[(int)icon].ResetLife();
        }
        else
        {
            string display = string.Empty;

            this.Emit(icon, display);
        }
    }

    public void Emit(OuterBody icon, string display)
    {
        if (this.ContainsKey((int)icon))
        {
            this[(int)icon].ResetLife();
        }
        else
        {
            // _count only grows, so each new spark gets a higher index than every earlier one. The
            // frame size is passed in as the spark's position.
            this.Add((int)icon, new Spark(_frameSize, 0, 0, icon, _count));
            _count++;
        }
    }

    public void Update(float elapsedTime)
    {
        foreach (Spark spark in this.Values)
        {
            spark.Update(elapsedTime, _count);

            if (!spark.alive)
            {
                // Dead sparks are collected during the loop and removed after it, because the
                // dictionary cannot change while its values are being enumerated.
                _removed.Add(spark.kind);
            }
        }

        foreach (OuterBody icon in _removed)
        {
            this.Remove((int)icon);
        }
        _removed.Clear();
    }

    public void Draw(float elapsedTime, SpriteBatch spriteBatch)
    {
        foreach (Spark spark in this.Values)
        {
            spark.Draw(elapsedTime, spriteBatch);
        }
    }
    #endregion
}
