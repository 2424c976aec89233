/*
 * Keeps the game's settings and both users' map progress, plus static tuning values shared across
 * the game. The class is itself a dictionary of GameSetting keyed by GameSettingType cast to int,
 * and it adds typed SetGameSetting, indexer and ContainsKey members over that dictionary.
 * Initialize must run first: it binds the storage device, creates the two per-user stat
 * dictionaries, loads from storage, records the local player, then rebuilds medal totals from the
 * loaded stats. Save and Load move four XML files through a SaveStorage container, each file in
 * its own try, so one failing file does not stop the rest.
 */
using System;
using AbroniumData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using System.Xml;
using FloodedRenderEngine;
using Abronium;
using System.Xml.Serialization;
using System.IO;
using System.Xml.Schema;

public sealed partial class GameProgress : SerializableDictionary<int, GameSetting>
{
	private StorageDevice device;
	private int playerIndex;
	
	public const int NumUsers = 2;
	
	/// <summary>
	/// Indexed by user, 0 or 1. Entries are created in Initialize and replaced in Load, so they are
	/// null before Initialize runs.
	/// </summary>
	public SerializableDictionary<string, MapStats>[] mapStats = new SerializableDictionary<string, MapStats>[NumUsers];
	public int[] medalCounts = new int[NumUsers];
	/// <summary>
	/// Each inner array has one slot per medal level and is allocated only by ResetMedalCounts, so
	/// the entries are null until it runs.
	/// </summary>
	public int[][] medalTallies = new int[NumUsers][];
	
	public static string saveFolder;
	
	public float version;
	public float uiScale = 1f;
	public float textScale = 1f;

	public static Material defaultMaterial;
	public static Dictionary<int,GameplayObjectSetting> objectSettings;

	public static string saveFileName = StringDecoder.GetString(279179547);
	public static bool useVsync = true;
	public static bool isRunningSlowly;
	public static long frameLimit = 60L;
	public static long timeLimit = 40L;
	public static float volumeScale = 1f;
	public static bool isTrialMode = false;
	public static int maxPlayers = 2;
	public static bool fullScreen = false;
	public static Point viewportSize = new Point(1280, 720);
	public static float[] cameraZoomLevels = new float[] { 2f, 1f };
	public static float[] cameraZoomOffsets = new float[] { 1.9f, 0.1f };
	public static Category playerCategory = Category.Cat1;
	public static Category wallCategory = Category.Cat3;
	public static Category obstacleCategory = Category.Cat2;
	public static float gravityScale = 2f;
	public static float damping = 0.1f;
	public static float friction = 0.6f;
	public static float[] medalThresholds = new float[] { 10f, 20f, 25f };
	public static float[] medalTimeFactors = new float[] { 1e-06f, 1e-06f, 0.001f };
	public static float[] medalScores = new float[] { 0.075f, 0.265f, 0.3f };
	public static float[] medalScales = new float[] { 1f, 1f, 0.6f };
	public static GameDifficulty difficulty = default(GameDifficulty);

	public StorageDevice GetStorageDevice()
	{
		return device;
	}

	public int GetPlayerIndex()
	{
		return playerIndex;
	}

	public void SetPlayerIndex(int val)
	{
		playerIndex = val;
	}

	/// <summary>
	/// The width is forced to 1280 and the height is derived at 1280 * 0.5625 = 720, so both the
	/// returned size and viewportSize are 1280 by 720.
	/// </summary>
	public static Point ComputeScreenSize(int width, int height, bool isFullScreen)
	{
		width = 1280;
		Point size = new Point(width, (int)(width * 0.5625));
		viewportSize = new Point(width, (int)(width * 0.5625));
		return size;
	}
	
	public void Initialize(StorageDevice storageDevice, PlayerIndex localPlayer)
	{
		device = storageDevice;
		
		// Guide.IsTrialMode is read once here, so isTrialMode keeps the value it had at Initialize
		// time.
		isTrialMode = Guide.IsTrialMode;
		
		for (int i = 0; i < NumUsers; i++)
		{
			mapStats[i] = new SerializableDictionary<string, MapStats>();	
		}
		saveFolder = GenerateGamerTag();
		// Load runs before LocalHost is stored, so the current controller replaces any saved
		// LocalHost value. It also runs before ResetMedalCounts, so the totals come from the
		// loaded stats.
		Load();
		
		SetGameSetting(GameSettingType.LocalHost, (int)localPlayer);
		ResetMedalCounts();
	}
	
	/// <summary>
	/// Rebuilds totals from scratch rather than adjusting them. A Medal of 0 means no medal, and
	/// values 1 to 3 fill slots 0 to 2; a larger value throws IndexOutOfRangeException. For medals
	/// 0, 1, 3, 3 a user gets tallies [1, 0, 2] and a count of 3.
	/// </summary>
	public void ResetMedalCounts()
	{
		for (int i = 0; i < NumUsers; i++)
		{
			medalCounts[i] = 0;
			medalTallies[i] = new int[3];
			
			foreach (var mapStat in mapStats[i].Values)
			{
				if (mapStat.Medal > 0)
				{
					medalTallies[i][mapStat.Medal - 1]++;
					medalCounts[i]++;
				}
			}
		}
	}

	/// <summary>
	/// Returns the larger of the two users' first-slot tallies, which count Medal value 1; with
	/// tallies [4, ...] and [2, ...] the result is 4. ResetMedalCounts must have run first, or the
	/// inner arrays are null.
	/// </summary>
	public int GetMaxMedalCount(bool countAll)
	{
		return Math.Max(medalTallies[1][0], medalTallies[0][0]);
	}
	
	private static string GenerateGamerTag()
	{
		string gamerTag = string.Empty;
		return gamerTag;
	}
	
	/// <summary>
	/// Writes nothing unless a device is set and connected. Files are written in the order Load
	/// reads them: the settings dictionary, the scale values, user 1's map stats, then user 0's. An
	/// exception in one block is swallowed and the next block still runs.
	/// </summary>
	public void Save()
	{
		if (device != null && device.IsConnected)
		{
			SaveStorage container = new SaveStorage(saveFolder);
			string absoluteFilePath = Path.Combine(container.rootPath, StringDecoder.GetString(279179663));
			try
			{
				if (container.FileExists(absoluteFilePath))
				{
					container.DeleteFile(absoluteFilePath);
				}
				
				using (Stream stream = container.CreateFile(absoluteFilePath))
				{
					using (XmlWriter writer = XmlWriter.Create(stream))
					{
						WriteXml(writer);
						writer.Close();
					}
					
					stream.Close();
				}
			}
			catch { }
			
			// controller
			absoluteFilePath = Path.Combine(container.rootPath, StringDecoder.GetString(279179676));
			try
			{
				if (container.FileExists(absoluteFilePath))
				{
					container.DeleteFile(absoluteFilePath);
				}
				
				using (Stream stream = container.CreateFile(absoluteFilePath))
				{
					using (XmlWriter writer = XmlWriter.Create(stream))
					{
						// Load reads the root element and these three children back in exactly
						// this order. ValueX holds textScale, ValueY holds uiScale, and the fixed
						// 1.1 is written as Version.
						writer.WriteStartElement("ControllerSensitivityInfo");
						writer.WriteStartElement("Version");
						writer.WriteValue(1.1f);
						writer.WriteEndElement();
						writer.WriteStartElement("ValueX");
						writer.WriteValue(textScale);
						writer.WriteEndElement();
						writer.WriteStartElement("ValueY");
						writer.WriteValue(uiScale);
						writer.WriteEndElement();
						writer.WriteEndElement();
						
						
						writer.Close();
					}
					
					stream.Close();
				}
			}
			catch { }
			
			
			absoluteFilePath = Path.Combine(container.rootPath, StringDecoder.GetString(279179629));
			try
			{
				using(Stream stream = container.CreateFile(absoluteFilePath))	
				{
					using (XmlWriter writer = XmlWriter.Create(stream))
					{
						mapStats[1].WriteXml(writer);
						writer.Close();
					}
					stream.Close();
				}
			}
			catch { }
			
			absoluteFilePath = Path.Combine(container.rootPath, StringDecoder.GetString(279179638));
			
			try
			{
				if (container.FileExists(absoluteFilePath))
				{
					container.DeleteFile(absoluteFilePath);
				}
				
				using (Stream stream = container.CreateFile(absoluteFilePath))
				{
					using (XmlWriter writer = XmlWriter.Create(stream))
					{
						mapStats[0].WriteXml(writer);
						writer.Close();
					}
					
					stream.Close();
				}
			}
			catch { }
			

			container.CloseContainer();
		}
	}
	
	public void Load()
	{
		if (device != null && device.IsConnected)
		{
			SaveStorage container = new SaveStorage(saveFolder);
			string absoluteFilePath;
			
			absoluteFilePath = Path.Combine(container.rootPath, StringDecoder.GetString(279179663));
			
			try
			{
			if (container.FileExists(absoluteFilePath))
			{
				using (Stream stream = container.OpenFile(absoluteFilePath, FileMode.Open))
				{
					using (XmlReader reader = XmlReader.Create(stream))
					{
						try
						{
							// An InvalidOperationException is ignored and the file is kept. Any
							// other read failure deletes the settings file, so the same broken
							// file is not read again on the next Load.
							ReadXml(reader);
						}
						catch (InvalidOperationException)
						{
						}
						catch
						{
							try
							{
								System.IO.File.Delete(absoluteFilePath);
							}
							catch
							{
							}
						}
						reader.Close();
					}
					stream.Close();
				}
			}
			}
			catch{}
			
			//controller
			absoluteFilePath = Path.Combine(container.rootPath, StringDecoder.GetString(279179676));
			
			try
			{
				if (container.FileExists(absoluteFilePath))
				{
					using (Stream stream = container.OpenFile(absoluteFilePath, FileMode.Open))
					{
						using (XmlReader reader = XmlReader.Create(stream))
						{
							try
							{
								// The reads must follow the element order that Save writes. A
								// failure partway through leaves the earlier fields already
								// updated, for example textScale changed while uiScale keeps its
								// old value, and the error is swallowed.
								reader.ReadStartElement();
								reader.ReadStartElement("Version");
								version = reader.ReadContentAsFloat();
								reader.ReadEndElement();
								reader.ReadStartElement("ValueX");
								textScale = reader.ReadContentAsFloat();
								reader.ReadEndElement();
								reader.ReadStartElement("ValueY");
								uiScale = reader.ReadContentAsFloat();
								reader.ReadEndElement();
								reader.ReadEndElement();
							}
							catch (InvalidOperationException)
							{
							}
							catch
							{
							}
							reader.Close();
						}
						stream.Close();
					}
				}
			}
			catch{}
			
			absoluteFilePath = Path.Combine(container.rootPath, StringDecoder.GetString(279179629));
			// The dictionary is replaced before reading, so a missing or unreadable file leaves
			// this user with empty stats rather than any previously held ones.
			mapStats[1] = new SerializableDictionary<string, MapStats>();
			
			try
			{
				if (container.FileExists(absoluteFilePath))
				{
					Stream stream = container.OpenFile(absoluteFilePath, FileMode.Open);
					XmlReader reader = XmlReader.Create(stream);
						try
						{
							// On a read failure the file is deleted, so the next Load starts empty
							// for this user.
							mapStats[1].ReadXml(reader);
						}
						catch
						{
							try
							{
								System.IO.File.Delete(absoluteFilePath);
							}
							catch
							{
							}
						}
					reader.Close();
					stream.Close();
				}
			}
			catch{}
			
			absoluteFilePath = Path.Combine(container.rootPath, StringDecoder.GetString(279179638));
			
			// Same replace-then-read steps as for user 1, applied to user 0's file.
			mapStats[0] = new SerializableDictionary<string, MapStats>();
			
			try
			{
				if (container.FileExists(absoluteFilePath))
				{
					Stream stream = container.OpenFile(absoluteFilePath, FileMode.Open);
					XmlReader reader = XmlReader.Create(stream);
					try
					{
						mapStats[0].ReadXml(reader);
					}
					catch
					{
						try
						{
							System.IO.File.Delete(absoluteFilePath);
						}
						catch
						{
						}
					}
					reader.Close();
					stream.Close();
				}
			}
			catch{}


			container.CloseContainer();
		}
	}

	public void SetGameSetting(GameSettingType settingType, int p)
	{
		// The first call for a type, or one whose entry is null, stores a new GameSetting. Later
		// calls only change SettingValue on the existing entry.
		if (!base.ContainsKey((int)settingType) || base[(int)settingType] == null)
		{
			base[(int)settingType] = new GameSetting(settingType, p);
			return;
		}
		GameSetting value = base[(int)settingType];
		value.SettingValue = p;
	}

	/// <summary>
	/// Read-only typed access. Entries exist only for types passed to SetGameSetting or loaded by
	/// ReadXml, so check ContainsKey first.
	/// </summary>
	public GameSetting this[GameSettingType settingType]
	{
		get { return base[(int)settingType]; }
	}

	public bool ContainsKey(GameSettingType settingType)
	{
		return base.ContainsKey((int)settingType);
	}
}
