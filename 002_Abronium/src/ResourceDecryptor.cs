/*
 * Reverses a byte-wise XOR stream over a buffer in place and returns the same array. The keystream
 * comes from a linear congruential generator seeded from key bytes 0 and 2 and the buffer length,
 * and each byte also mixes in the previous input byte.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using AbroniumData;
using FarseerPhysics;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.SceneItems;
using FloodedRenderEngine.Serialization;
using GameTypes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Abronium;

internal static class ResourceDecryptor
{
    public static byte[] Decrypt(byte[] key, byte[] data)
    {
        // The key needs at least three bytes; key[1] is XORed into every byte.
        byte seed = key[1];
        int length = data.Length;
        byte previous = (byte)(length + 11 ^ seed + 7);
        uint state = (key[0] | (uint)key[2] << 8) + ((uint)previous << 3);
        ushort bits = 0;
        for (int i = 0; i < length; i++)
        {
            // One generator step per two bytes: even indexes use the low byte of bits, odd indexes
            // the high byte.
            if ((i & 1) == 0)
            {
                state = state * 214013u + 2531011u;
                bits = (ushort)(state >> 16);
            }
            byte mix = (byte)bits;
            bits = (ushort)(bits >> 8);
            byte current = data[i];
            data[i] = (byte)(current ^ seed ^ previous + 3 ^ mix);
            previous = current;
        }
        return data;
    }
}
