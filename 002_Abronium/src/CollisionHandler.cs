/*
 * Decides whether physics contacts between game items count, and adds their side effects:
 * controller rumble for ships and removal of tracked solid projectiles. It also applies radial
 * explosion damage and impulse, and picks spawn points. HandlePostSolve filters contacts down to
 * touching, non-sensor pairs and passes them to ResolveContact. ResolveContact lets each item's
 * Touch veto the contact before any effect runs. ApplyExplosion scans every body in
 * GameHost.Physics. FindSpawnPosition retries random spawn points up to 25 times.
 */
using System;
using Abronium;
using AbroniumData;
using FarseerPhysics.Collision;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FloodedRenderEngine;
using Microsoft.Xna.Framework;

public sealed class CollisionHandler : BatchRemovalCollection<PhysicsItem>
{
	public CollisionHandler()
	{
	}

	/// <summary>
	/// The manifold argument is never read, and ResolveContact's return value is discarded here.
	/// </summary>
	public static void HandlePostSolve(Contact contact, ref Manifold manifold)
	{
		if (contact.IsTouching())
		{
			Fixture fixtureA = contact.FixtureA;
			Fixture fixtureB = contact.FixtureB;
			if (fixtureA != null && fixtureB != null && !fixtureA.IsSensor && !fixtureB.IsSensor)
			{
				ResolveContact(contact);
			}
		}
	}

	public static bool ResolveContact(Contact contact)
	{
		// Both flags start true, so a contact where either fixture has no PhysicsItem user data
		// skips the Touch calls and still counts as accepted.
		bool flag = true;
		bool flag2 = true;
		Fixture fixtureA = contact.FixtureA;
		Fixture fixtureB = contact.FixtureB;
		PhysicsItem first = null;
		if (fixtureA.UserData is PhysicsItem)
		{
			first = (fixtureA.UserData as PhysicsItem);
		}
		PhysicsItem second = null;
		if (fixtureB.UserData is PhysicsItem)
		{
			second = (fixtureB.UserData as PhysicsItem);
		}
		if (first != null && second != null)
		{
			// A contact with an item that is not yet initialized is rejected before either Touch
			// call.
			if (!first.IsInitialized || !second.IsInitialized)
			{
				return false;
			}
			// A dying ship ignores everything except an EnergyBase or a ForceField. Both flags
			// become false, so neither Touch runs and the method returns false.
			if ((first is PlayerShip && ((PlayerShip)first).IsDying && !(second is EnergyBase) && !(second is ForceField)) || (second is PlayerShip && ((PlayerShip)second).IsDying && !(first is EnergyBase) && !(first is ForceField)))
			{
				flag = (flag2 = false);
			}
			else
			{
				// Both Touch calls always run, even if the first returns false, so each side can
				// react. The contact is accepted only when both return true.
				flag = first.Touch(second);
				flag2 = second.Touch(first);
			}
		}
		if (flag)
		{
			if (flag2)
			{
				if (first is PlayerShip)
				{
					// A ship touching a non-solid item returns false at once. That also skips the
					// handling for the second fixture below.
					if (second != null && !second.IsSolid())
					{
						return false;
					}
					if (!(second is Projectile) && ((PlayerShip)first).VibrationEnabled && !((PlayerShip)first).IsDisabled)
					{
						Vector2 localNormal = contact.Manifold.LocalNormal;
						// The rumble strength comes from the contact normal's angle θ. X velocity
						// is scaled by cos θ and Y velocity by ±sin θ. Example: normal (1,0) gives
						// θ=0 and vector (vx, ≈0). With vx=10, rumble is called with 5 and min(25,
						// 12) = 12.
						float num = (float)System.Math.Atan2(localNormal.Y, localNormal.X);
						Vector2 zero = Vector2.Zero;
						zero = ((!(num < 0f)) ? new Vector2((float)(System.Math.Cos(num) * fixtureA.Body.LinearVelocity.X), (float)System.Math.Sin(6.2831855f - num) * fixtureA.Body.LinearVelocity.Y) : new Vector2((float)(System.Math.Cos(num) * fixtureA.Body.LinearVelocity.X), (float)System.Math.Sin(6.2831855f + num) * fixtureA.Body.LinearVelocity.Y));
						float num2 = System.Math.Abs(zero.Length());
						((PlayerShip)first).SetRumble(num2 * 0.5f, System.Math.Min(25f, num2 * 1.2f));
					}
				}
				else if (first is Projectile)
				{
					Projectile projectile = (Projectile)first;
					// A projectile that is both IsSolid2 and IsTracked dies on any accepted
					// contact.
					if (projectile.IsSolid2 && projectile.IsTracked)
					{
						first.Die(null, false);
					}
				}
				// The second fixture gets the same ship and projectile handling, using fixtureB's
				// body velocity.
				if (second is PlayerShip)
				{
					if (first != null && !first.IsSolid())
					{
						return false;
					}
					if (!(first is Projectile) && ((PlayerShip)second).VibrationEnabled && !((PlayerShip)second).IsDisabled)
					{
						Vector2 localNormal2 = contact.Manifold.LocalNormal;
						float num3 = (float)System.Math.Atan2(localNormal2.Y, localNormal2.X);
						Vector2 zero2 = Vector2.Zero;
						zero2 = ((!(num3 < 0f)) ? new Vector2((float)(System.Math.Cos(num3) * fixtureB.Body.LinearVelocity.X), (float)System.Math.Sin(6.2831855f - num3) * fixtureB.Body.LinearVelocity.Y) : new Vector2((float)(System.Math.Cos(num3) * fixtureB.Body.LinearVelocity.X), (float)System.Math.Sin(6.2831855f + num3) * fixtureB.Body.LinearVelocity.Y));
						float num4 = System.Math.Abs(zero2.Length());
						((PlayerShip)second).SetRumble(num4 * 0.5f, System.Math.Min(25f, num4 * 1.2f));
					}
				}
				else if (second is Projectile)
				{
					Projectile projectile2 = (Projectile)second;
					if (projectile2.IsSolid2 && projectile2.IsTracked)
					{
						second.Die(null, false);
					}
				}
				return true;
			}
		}
		return false;
	}

	public static void ApplyExplosion(PhysicsItem source, PhysicsItem ignored, float damage, float ghostAmount, Vector2 center, float radius, bool option)
	{
		// A zero radius, or zero damage together with zero ghost amount, does nothing. This guard
		// also keeps the falloff below from dividing by zero.
		if (radius == 0f || (damage == 0f && ghostAmount == 0f))
		{
			return;
		}
		// The culling box is built from center and radius scaled by 0.1 and is tested against
		// body.Position. The exact circular test below uses item.Position and the unscaled radius.
		Vector2 lowerBound = Vector2.Subtract(center * 0.1f, new Vector2(radius * 0.1f, radius * 0.1f));
		Vector2 upperBound = Vector2.Add(center * 0.1f, new Vector2(radius * 0.1f, radius * 0.1f));
		AABB aabb = new AABB(ref lowerBound, ref upperBound);
		float num = radius * radius;
		Vector2 vector = default(Vector2);
		foreach (Body body in GameHost.Physics.BodyList)
		{
			PhysicsItem item = body.UserData as PhysicsItem;
			if (item != null && item.IsInitialized && item.IsVisible() && item != ignored && item != source)
			{
				vector = body.Position;
				if (!body.IsStatic && aabb.Contains(ref vector))
				{
					Vector2 vector2 = item.Position - center;
					float num2 = vector2.LengthSquared();
					// An item exactly at the center (distance 0) is skipped, which also avoids
					// normalizing a zero vector.
					if (num2 > 0f && num2 <= num)
					{
						float num3 = (float)System.Math.Sqrt(num2);
						if (ghostAmount > 0f && item is PlayerShip)
						{
							// Falloff is linear. With radius 100 and distance 25, ghostAmount 4
							// gives 4*75/100 = 3. The value overwrites ghostTimer rather than
							// adding to it.
							float num4 = ghostAmount * (radius - num3) / radius;
							if (num4 > 0f)
							{
								((PlayerShip)item).ghostTimer = num4;
							}
						}
						if (damage != 0f)
						{
							// Example: damage 40, radius 100, distance 50 gives 20. A negative
							// damage skips the Damage call, but the impulse below still applies
							// and then points toward the center.
							float num5 = damage * (radius - num3) / radius;
							if (num5 > 0f)
							{
								item.Damage(source, num5);
							}
							if (item != source)
							{
								vector2.Normalize();
								float num6 = 30f;
								// The impulse is the unit direction times 15× the scaled damage,
								// so scaled damage 20 pushes with magnitude 300.
								Vector2 impulse = new Vector2(vector2.X * num5 * 0.5f * num6, vector2.Y * num5 * 0.5f * num6);
								item.GetBody().ApplyLinearImpulse(ref impulse);
							}
						}
					}
				}
			}
		}
	}

	public static Vector2 FindSpawnPosition(PlayerShip ship, PlayerProfile[] profiles, float unused, Map map)
	{
		// SpawnMapPositions must not be empty, or this indexer throws.
		SpawnMapPosition spawnMapPosition = map.SpawnMapPositions[RandomMath.Random.Next(0, map.SpawnMapPositions.Count)];
		Vector2 result = Vector2.Zero;
		// A pick is rejected if team spawning is on (Config[2] > 0) and the point belongs to
		// another team, or if another player's character is within 30 units. If all 25 picks fail,
		// the result is the last pick that passed the team check, or Vector2.Zero if none did.
		for (int i = 0; i < 25; i++)
		{
			bool flag = true;
			if (spawnMapPosition.Team != ship.GameContext.TeamIndex && GameHost.Config[2].SettingValue > 0)
			{
				flag = false;
			}
			else
			{
				result = new Vector2(spawnMapPosition.MapPosition.X, spawnMapPosition.MapPosition.Y);
				PlayerProfile[] array = profiles;
				foreach (PlayerProfile profile in array)
				{
					if (profile != null && profile.Character() != ship && Vector2.Distance(profile.Character().Position, result) < 30f)
					{
						flag = false;
						break;
					}
				}
			}
			if (flag)
			{
				break;
			}
			spawnMapPosition = map.SpawnMapPositions[RandomMath.Random.Next(0, map.SpawnMapPositions.Count)];
		}
		return result;
	}
}
