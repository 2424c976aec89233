/*
 * Pools Spark2 instances. Spawn reuses the first spark that is uninitialized but still has a body,
 * relaunching it. Otherwise it builds, initializes and appends a new spark. UpdateAll ticks every
 * spark. RemoveExpired instantly kills each still-initialized spark and then empties the list.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

public sealed class SparkList : List<Spark2>
{
    public SparkList()
    {
    }

    public void Spawn(Vector2 position, Vector2 velocity, FarseerPhysics.Dynamics.Fixture ignored)
    {
        foreach(Spark2 item in this)
        {
            if(!item.IsInitialized && item.GetBody()!=null)
            {
                item.Launch(position, velocity, ignored);
                // Returning here means each call relaunches at most one pooled spark.
                return;
            }
        }

        Spark2 spark = new Spark2(position, velocity, ignored);
        spark.Initialize();
        this.Add(spark);
        return;
    }

    public void UpdateAll(float elapsed)
    {
        foreach(Spark2 item in this)
        {
            item.Update(elapsed);
        }
    }

    public void RemoveExpired()
    {
        foreach(Spark2 item in this)
        {
            if(item.IsInitialized)
            {
                item.Die(null, true);
            }
        }
        this.Clear();
    }
}
