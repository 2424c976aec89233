/*
 * Turns an integer id into a string read from an embedded resource, and caches each result. On the
 * first uncached call, GetString opens the resource, reads its key header and folds checks on its
 * caller into the static state. Each call then seeks to a record derived from the id, decrypts it,
 * optionally expands it with Decompress and builds the text. The reader and key fields are shared
 * by all calls and guarded by the lock on the cache, and they are released when the cache reaches
 * its capacity.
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

internal static class StringDecoder
{
    /// <summary>
    /// Stays open across calls until the cache fills; while it is null, the next uncached lookup
    /// reruns the setup block.
    /// </summary>
    private static BinaryReader reader;
    private static byte[] sharedKey;
    private static short keyLength;
    private static int state;
    private static byte[] publicKeyToken;
    /// <summary>
    /// The initial capacity equals the count at which the resource is closed after an insert.
    /// </summary>
    private static readonly Dictionary<int, string> cache = new Dictionary<int, string>(760);

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string GetString(int id)
    {
        string value;
        // This lock also serialises use of the shared reader, whose stream position every lookup
        // moves.
        lock (cache)
        {
            if (cache.TryGetValue(id, out value))
            {
                return value;
            }
            if (reader == null)
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                state = 1610370;
                Stream resourceStream = assembly.GetManifestResourceStream("\u2000\u2001\u2001\u2005\u2007\u2004\u2003\u2003\u2000\u2002\u200B\u2005");
                int frameIndex = 1;
                // Frame 1 is the method that called GetString; its declaring type, or the lack of
                // one, changes the state value checked later.
                StackTrace stackTrace = new StackTrace();
                state ^= 6470 | frameIndex;
                StackFrame stackFrame = stackTrace.GetFrame(frameIndex);
                frameIndex--;
                MethodBase method = stackFrame != null ? stackFrame.GetMethod() : null;
                state ^= frameIndex + 128;
                Type declaringType = method != null ? method.DeclaringType : null;
                if (stackFrame == null)
                {
                    state ^= 219315;
                }
                bool isRuntimeCall = declaringType == typeof(RuntimeMethodHandle);
                state ^= 160;
                if (!isRuntimeCall)
                {
                    isRuntimeCall = declaringType == null;
                    if (isRuntimeCall)
                    {
                        state ^= 219283;
                    }
                }
                if (isRuntimeCall == (stackTrace != null))
                {
                    state ^= 32;
                }
                state ^= 6502 | frameIndex + 1;
                reader = new BinaryReader(resourceStream);
                // A nonzero decoded length means one key of that length serves every record; zero
                // means a key length follows instead, and a value of -1 makes each record carry
                // its own length.
                short headerLength = (short)(reader.ReadInt16() ^ 15770);
                if (headerLength == 0)
                {
                    keyLength = (short)(reader.ReadInt16() ^ -24986);
                }
                else
                {
                    sharedKey = reader.ReadBytes(headerLength);
                }
                publicKeyToken = assembly.GetName().GetPublicKeyToken();
                if (publicKeyToken != null && publicKeyToken.Length == 0)
                {
                    publicKeyToken = null;
                }
                state = state & 268435314 ^ 6788;
            }
            // The id, XORed with a constant, is the byte offset of the record within the resource.
            int offset = id ^ 279175119;
            reader.BaseStream.Position = offset;
            byte[] key;
            if (sharedKey != null)
            {
                key = sharedKey;
            }
            else
            {
                short length;
                if (keyLength == -1)
                {
                    length = (short)(reader.ReadInt16() ^ -24318 ^ offset);
                }
                else
                {
                    length = keyLength;
                }
                if (length == 0)
                {
                    key = null;
                }
                else
                {
                    key = reader.ReadBytes(length);
                }
            }
            // Top bit means one byte per char, the next bit means compressed, and the low 30 bits
            // are the payload byte count.
            int header = reader.ReadInt32() ^ offset ^ 1940871282;
            bool isSingleByte = (header & int.MinValue) != 0;
            bool isCompressed = (header & 1073741824) != 0;
            header &= 1073741823;
            byte[] decrypted = ResourceDecryptor.Decrypt(key, reader.ReadBytes(header));
            // Each byte is XORed with a token byte rotated left by three bits, cycling through the
            // eight token bytes; a token byte of 0xA1 becomes 0x0D.
            if ((publicKeyToken != null) != (state != 1607814))
            {
                for (int index = 0; index < header; index++)
                {
                    byte tokenByte = publicKeyToken[index & 7];
                    tokenByte = (byte)(tokenByte << 3 | tokenByte >> 5);
                    decrypted[index] = (byte)(decrypted[index] ^ tokenByte);
                }
            }
            int check = state - 12;
            byte[] data;
            int dataLength;
            if (!isCompressed)
            {
                data = decrypted;
                dataLength = header;
            }
            else
            {
                // Byte 1 is the most significant, then bytes 0, 3 and 2: bytes {0,0,1,2} give
                // 0x0201, which is 513.
                dataLength = decrypted[2] | decrypted[0] << 16 | decrypted[3] << 8 | decrypted[1] << 24;
                data = new byte[dataLength];
                Decompress(decrypted, 4, data);
            }
            string text;
            // Single-byte text maps each byte straight to a char; otherwise the bytes are read as
            // UTF-16 little-endian.
            if (isSingleByte && check == 1607802)
            {
                char[] chars = new char[dataLength];
                for (int index = 0; index < dataLength; index++)
                {
                    chars[index] = (char)data[index];
                }
                text = new string(chars);
            }
            else
            {
                text = Encoding.Unicode.GetString(data, 0, data.Length);
            }
            check += 127 + (check & 3) << 5;
            // When the state does not hold its expected value, the result is a hex number built
            // from the id and the length instead of the decoded text.
            if (check != 1611930)
            {
                text = (id + header ^ 936568 ^ check & 1293).ToString("X");
            }
            // Interning makes equal texts share one instance.
            value = string.Intern(text);
            cache.Add(id, value);
            // The resource is closed only when the count reaches exactly 760; a later uncached id
            // reopens it.
            if (cache.Count == 760)
            {
                reader.Close();
                reader = null;
                publicKeyToken = null;
                sharedKey = null;
            }
            return value;
        }
    }

    /// <summary>
    /// Fills output from input starting at position: a flag byte governs the next eight items, low
    /// bit first. A clear bit copies one literal byte, and a set bit reads two bytes as a
    /// back-reference. Returns -1 when a reference points before the start of output, and 0
    /// otherwise.
    /// </summary>
    private static int Decompress(byte[] input, int position, byte[] output)
    {
        int outputPosition = 0;
        int flags = 0;
        int mask = 128;
        int outputLength = output.Length;
        while (outputPosition < outputLength)
        {
            // Mask starts at 128, so the first pass reaches 256 and loads a flag byte.
            mask <<= 1;
            if (mask == 256)
            {
                mask = 1;
                flags = input[position++];
            }
            if ((flags & mask) != 0)
            {
                // The top six bits plus 3 give the count and the low ten bits give the distance,
                // so bytes 0x0C 0x05 copy 6 bytes starting 5 back.
                int count = (input[position] >> 2) + 3;
                int distance = (input[position] << 8 | input[position + 1]) & 1023;
                position += 2;
                int source = outputPosition - distance;
                if (source < 0)
                {
                    return -1;
                }
                // Copying byte by byte lets a count larger than the distance repeat output that
                // was just written.
                while (--count >= 0 && outputPosition < outputLength)
                {
                    output[outputPosition++] = output[source++];
                }
            }
            else
            {
                output[outputPosition++] = input[position++];
            }
        }
        return 0;
    }
}
