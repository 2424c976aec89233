/*
 * Builds one projectile or entity type from a settings string and creates instances of it by
 * reflection. The constructor parses ';'-separated "key:value" entries into the settings
 * dictionary, resolves the texture material and tile map, and registers the particle effects and
 * systems they name with the manager. The create methods resolve TypeName with Type.GetType, store
 * the first instance of each type in the shared Prototypes cache and clone later ones with
 * NewInstance. They then pass this spawner to the instance's SetUp. The Invoke methods call static
 * LoadContent and UnloadContent on the same type.
 */
using System;
using System.Collections.Generic;
using Abronium;
using GameTypes;
using FloodedRenderEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

public sealed class ProjectileSpawner
{
    public int Id;
    public string TypeName;
	public string Label = string.Empty;
    public Material Material;
	/// <summary>
	/// Maps a key to a tile index, filled by 'a'-type settings.
	/// </summary>
	public Dictionary<int, int> tileIndexMap;
	/// <summary>
	/// Parsed values keyed by SettingName number; 't' and 'a' settings are not stored here.
	/// </summary>
	public Dictionary<int, object> settings;

	/// <summary>
    /// Parses the settings string, then writes all data to our collections
    /// </summary>
    /// <param name="id">id of the type</param>
    /// <param name="Name">class name of the type</param>
	/// <param name="Setting">settings of the type</param>
    /// <param name="content">content manager used for textures</param>
    /// <param name="manager">manager of the particle effects</param>
    public ProjectileSpawner(int id, string Name, string Setting, Microsoft.Xna.Framework.Content.ContentManager content, ParticleEffectManager manager)
    {
        Id = id;
		TypeName = Name;
		settings = new Dictionary<int, object>();
		tileIndexMap = new Dictionary<int, int>();

        // Each entry must be "number:value". An empty entry, as from a trailing ';', makes
        // int.Parse throw.
        string[] settingsFromString = Setting.Split(';');//create setting array
        foreach (string setting in settingsFromString)
		{
            string[] valueName = setting.Split(':');//parsing setting strings
            object value = null;// creating base object for our data
            GameTypes.SettingName name = (GameTypes.SettingName)int.Parse(valueName[0]);

			// The setting's number picks its parse kind from SettingTypes.settingTypes.
			switch (SettingTypes.settingTypes[(int)name]) 
            {
				case GameTypes.SettingType.s:
					value = valueName[1];
					break;
				case GameTypes.SettingType.b:
					value = bool.Parse(valueName[1]);
					break;
                case GameTypes.SettingType.f://convert to float type
                    // Commas are swapped for the first character of the current culture's currency
                    // decimal separator before parsing under the current culture.
                    value = float.Parse(valueName[1].Replace(',', System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator.ToCharArray()[0]));
					break;
                case GameTypes.SettingType.i://convert to int type
                    value = int.Parse(valueName[1]);

					// Besides storing the number, particle settings register the effect or system
					// under its enum name.
					if (name == SettingName.ParticleEffect) {
						int l = 1;
						manager.RegisterParticleEffect ((int)value, ((GameTypes.ParticleEffectType)value).ToString(), l);
					} else if (name == SettingName.ParticleSystem_main || name == SettingName.ParticleSystem_explosion || name == SettingName.ParticleSystem_explosionsmoke || name == SettingName.ParticleSystem_explosion2) {
						manager.RegisterParticleSystem ((int)value, ((GameTypes.ParticleSystemType)value).ToString ());
					}

					break;
				case SettingType.c://convert to color type
                    string[] valueColorString = valueName[1].Split(',');
                    // Three comma-separated integers give R, G and B.
                    value = new Color(int.Parse(valueColorString[0]), int.Parse(valueColorString[1]), int.Parse(valueColorString[2]));
					break;
				case SettingType.v3:
                    string[] valuePositionString = valueName[1].Split(',');
                    // Unlike the float case, this swaps '.' for the culture's separator in each of
                    // the three parts.
                    value = new Vector3(float.Parse(valuePositionString[0].Replace('.', System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator.ToCharArray()[0])), float.Parse(valuePositionString[1].Replace('.', System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator.ToCharArray()[0])), float.Parse(valuePositionString[2].Replace('.', System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator.ToCharArray()[0])));
					break;
                case GameTypes.SettingType.iList://convert to a list of ints
					string[] list = valueName [1].Split (',');
					List<int> tiles = new List<int> ();

                    foreach(string l in list)
                    {
                        tiles.Add(int.Parse(l));
                    } 

                    value = tiles;
					break;
                case GameTypes.SettingType.t://load the material, or keep the value as label
					if (name == SettingName.Texture) {
						// The scene's material is preferred; otherwise a new Material is made with
						// the texture loaded from "Textures/" plus the name. A failed load is
						// swallowed and leaves that Material without a texture.
						Material = ((SceneBase)SceneManager.ActiveScene).GetMaterial (valueName [1]);

                        if (Material == null)
                        {
                            try 
                            {
                                this.Material = new Material();

								this.Material.Texture = content.Load<Texture2D>("Textures/" + valueName[1]);
							}
							catch { }
						}
                    } 
                    else 
                    {
                        // Any other 't' setting becomes the label.
                        this.Label = valueName[1];
                    }

					break;
                case GameTypes.SettingType.a://tile index from target string
					// With three or more '|' parts, the third part gives the index. Otherwise the
					// tile is looked up by name in Material, so the Texture entry must come
					// earlier in the string.
					string[] mapColors = valueName[1].Split ('|');

					if(mapColors.Length > 2)
					{
						this.tileIndexMap.Add(int.Parse(mapColors[0]), int.Parse(mapColors[2]));
					}
                    else
                    {
                        this.tileIndexMap.Add(int.Parse(mapColors[0]), this.Material.GetTileByName(mapColors[1]).TileIndex);
                    }

					break;
			}
			
			// Dictionary.Add throws if a key appears twice.
			if(value != null)
			this.settings.Add((int)name, value);
		}
	}

	/// <summary>
	/// Shared by all spawners: one cached instance per type, used as the source for later
	/// NewInstance calls.
	/// </summary>
	public static Dictionary<Type, PhysicsItem> Prototypes = new Dictionary<Type, PhysicsItem>();

    /// <summary>
    /// Create new projectile
    /// </summary>
    /// <param name="_owner"></param>
    /// <param name="_position"></param>
    /// <returns></returns>
    public Projectile CreateProjectile(PlayerShip _owner, Vector2 _position)
    {
		Projectile projectile;
		Type type = Type.GetType (this.TypeName);

		if (Prototypes.ContainsKey (type)) {
			projectile = (Projectile)Prototypes [type].NewInstance ();
		} else {
			Type[] types = new Type[]{ };
			// The first instance is built with the parameterless constructor and is both cached
			// and returned.
			projectile = (Projectile)type.GetConstructor (types).Invoke (null);
			Prototypes.Add (type, projectile);
		}

		// SetUp runs before Reset, and both receive the spawn position.
		projectile.SetUp (this, _owner, _position);

        projectile.Reset(_position);

        return projectile;
    }

    /// <summary>
    /// Create new projectile with autofire
    /// </summary>
    /// <param name="_owner"></param>
    /// <param name="_position"></param>
    /// <param name="AutoFire"></param>
    /// <returns></returns>
    public Projectile CreateProjectileWithFlag(PlayerShip _owner, Vector2 _position, bool AutoFire)
    {
		Projectile projectile;
		Type type = Type.GetType (this.TypeName);

		if (Prototypes.ContainsKey (type)) {
			projectile = (Projectile)Prototypes [type].NewInstance ();
		} else {
			Type[] types = new Type[]{ };
			projectile = (Projectile)type.GetConstructor (types).Invoke (null);
			Prototypes.Add (type, projectile);
		}

		// Same as CreateProjectile except that AutoFire is passed to SetUp.
		projectile.SetUp (this, _owner, _position, AutoFire);

        projectile.Reset(_position);

        return projectile;
	}

	public ConnectedWeapons CreateConnectedWeapons(PlayerShip _owner)
    {
        ConnectedWeapons wpnsys = new ConnectedWeapons(this,_owner);

        return wpnsys;
    }

    /// <summary>
    /// This function Creates an item of the current class.
    /// </summary>
    /// <returns></returns>
    public PhysicsItem CreateEntity(Vector2 position, PlayerShip owner)
    {
		PhysicsItem item = null;
		Type type = Type.GetType (this.TypeName);

		if (Prototypes.ContainsKey (type)) {
			item = Prototypes [type].NewInstance ();
		} else {
			Type[] types = new Type[]{ };
			item = (PhysicsItem)type.GetConstructor (types).Invoke (null);
			Prototypes.Add (type, item);
		}

		// Entities get SetUp without the position; the position is assigned afterward, and Reset
		// is not called.
		item.SetUp(this, owner);
        item.Position = position;
       
		return item;
	}

    /// <summary>
    /// Calls the type's public static LoadContent with these four arguments in this order.
    /// </summary>
    public void InvokeStaticHook(GameRoot _Root, IngameMessageManager _Messages, ParticleEffectManager _ParticleEffectManager, AbroniumData.Map _Map)
    {
		Type type = Type.GetType (this.TypeName);
		System.Reflection.MethodInfo mi = type.GetMethod ("LoadContent", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new Type[] { typeof(GameRoot), typeof(IngameMessageManager), typeof(ParticleEffectManager), typeof(AbroniumData.Map) }, null);
		object[] voer = {_Root, _Messages, _ParticleEffectManager, _Map};
		mi.Invoke (null, voer);
    }

    public void InvokeStaticInitializer()
    {
		Type type = Type.GetType (this.TypeName);
		// Finds a public static parameterless UnloadContent on the type and calls it.
		System.Reflection.MethodInfo mi = type.GetMethod ("UnloadContent", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, Type.EmptyTypes, null);
		mi.Invoke (null, null);
	}
}
