/*
 * Defines the map type values as an enum whose underlying integers count up from zero in
 * declaration order.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using FloodedRenderEngine;

namespace AbroniumData
{
    public enum MapTypes
    {
        /// <summary>
        /// All comes first, so it equals zero and is what an uninitialized MapTypes field holds.
        /// </summary>
        All,
        CTF, 
        RACE,
        LAPRACE,
        CHASE,
        FB,
        FETCH,
        DM,
        CLAIM,
        RECLAIM,
        CHECKPOINTFREE,
        CLEAN,
        DEFENSE,
        FLEE,
        BOSS,
        COLLECT,
        /// <summary>
        /// CHECKPOINTORDER is 16; adding members above it renumbers later ones, so stored numbers
        /// would map to different members.
        /// </summary>
        CHECKPOINTORDER
    }
}
