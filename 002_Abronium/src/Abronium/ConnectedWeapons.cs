/*
 * Holds up to two weapons for a ship, built from a spawner's settings, and forwards firing,
 * updating and drawing to whichever weapons exist. The primary weapon's faction index comes from
 * settings key 16 and the optional secondary's from key 46, and each weapon is created at the
 * owner's position. Without spawner info no weapons exist, every call does nothing, and
 * GetWeaponId returns -1.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using FarseerPhysics;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Dynamics.Contacts;

using FloodedRenderEngine;
using FloodedRenderEngine.SceneItems;

using AbroniumData;

namespace Abronium
{
    public sealed class ConnectedWeapons
    {
        public Weapon PrimaryWeapon;
        public Weapon SecondaryWeapon;

        private ProjectileSpawner info;
        public ConnectedWeapons(ProjectileSpawner _info, PlayerShip owner)
        {
            info = _info;
            if (info != null)
            {
                int id = (int)info.settings[16];
                // The setting is an index into the match's factions, and the result of
                // CreateEntity is cast to Weapon.
                PrimaryWeapon = (Weapon)GameSession.Match.factions[id].CreateEntity(owner.Position, owner);

                // Key 46 is optional; without it SecondaryWeapon stays null and its calls are
                // skipped.
                if (info.settings.ContainsKey(46))
                {
                    int id2 = (int)info.settings[46];
                    SecondaryWeapon = (Weapon)GameSession.Match.factions[id2].CreateEntity(owner.Position, owner);
                }
            }
        }

        public int GetWeaponId()
        {
            if (info == null)
                return -1;

            return info.Id;
        }

        public void FirePrimary()
        {
            if (PrimaryWeapon != null)
                PrimaryWeapon.Fire();
        }
        public void FireSecondary()
        {
            if (SecondaryWeapon != null)
                SecondaryWeapon.Fire();
        }

        public void Update(float timeDelta)
        {
            if (PrimaryWeapon != null)
                PrimaryWeapon.Update(timeDelta);
            if (SecondaryWeapon != null)
                SecondaryWeapon.Update(timeDelta);
        }

        public void DrawWeapons(float timeDelta, SpriteBatch _spriteBatch, Camera camera)
        {
            if (PrimaryWeapon != null)
                PrimaryWeapon.DrawWeapon(timeDelta, _spriteBatch, camera);
            if (SecondaryWeapon != null)
                SecondaryWeapon.DrawWeapon(timeDelta, _spriteBatch, camera);
        }

        public static void LoadContent(GameRoot _root, IngameMessageManager _messages, ParticleEffectManager _particles, AbroniumData.Map _map)
        {
        }
    }
}
