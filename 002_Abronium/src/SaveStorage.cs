/*
 * Wraps a StorageContainer from the game's storage device for save files and turns container
 * failures into quiet defaults. The constructor opens the container synchronously; each file
 * method then calls into it and swallows exceptions, returning false, Stream.Null or nothing.
 * CloseContainer disposes the container at the end of use.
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

public sealed class SaveStorage
{
    private StorageContainer container;
    public string rootPath = string.Empty;
    public SaveStorage(string path)
    {
        IAsyncResult asyncResult = GameHost.Config.GetStorageDevice().BeginOpenContainer(GameProgress.saveFolder, null, null);
        // Blocks the calling thread until the device finishes opening the container.
        asyncResult.AsyncWaitHandle.WaitOne();
        try
        {
            // If EndOpenContainer throws, container stays null and later calls end in their catch
            // blocks: FileExists gives false, OpenFile and CreateFile give Stream.Null.
            this.container = GameHost.Config.GetStorageDevice().EndOpenContainer(asyncResult);
        }
        catch
        {
        }
        this.rootPath = path;
    }
    public bool FileExists(string fileName)
    {
        bool file;
        try
        {
            file = this.container.FileExists(fileName);
        }
        catch
        {
            return false;
        }
        return file;
    }
    public Stream OpenFile(string fileName, FileMode mode)
    {
        Stream stream;
        try
        {
            stream = this.container.OpenFile(fileName, mode);
        }
        catch
        {
            // Stream.Null reads as empty and discards writes, so callers see no error when the
            // file cannot be opened.
            return Stream.Null;
        }
        return stream;
    }
    public Stream CreateFile(string fileName)
    {
        Stream stream;
        try
        {
            stream = this.container.CreateFile(fileName);
        }
        catch
        {
            return Stream.Null;
        }
        return stream;
    }
    public void CopyFile(string sourceName, string targetName)
    {
        try
        {
            using (Stream stream = this.container.OpenFile(sourceName, FileMode.Open))
            {
                using (Stream stream1 = this.container.CreateFile(targetName))
                {
                    using (StreamWriter streamWriter = new StreamWriter(stream1))
                    {
                        // Copies as text line by line, so the target's line endings become
                        // StreamWriter's newline; any failure, including a missing source, returns
                        // without a signal.
                        using (StreamReader streamReader = new StreamReader(stream))
                        {
                            while (true)
                            {
                                string str = streamReader.ReadLine();
                                if (str == null)
                                {
                                    break;
                                }
                                streamWriter.WriteLine(str);
                            }
                        }
                    }
                    stream1.Close();
                }
                stream.Close();
            }
        }
        catch
        {
            return;
        }
    }
    /// <summary>
    /// A missing file or any other failure raises nothing.
    /// </summary>
    public void DeleteFile(string fileName)
    {
        try
        {
            this.container.DeleteFile(fileName);
        }
        catch
        {
        }
    }
    /// <summary>
    /// Does nothing when no container was opened; errors from Dispose are ignored.
    /// </summary>
    public void CloseContainer()
    {
        if (this.container != null)
        {
            try
            {
                this.container.Dispose();
            }
            catch
            {
            }
        }
    }
}
