/*
 * Keeps floating messages in per-type pools plus one list of active messages. ShowMessage and
 * ShowMessageWithCount reuse a pooled message that is neither initialized nor active, or create
 * one and add it to the pool; they then place and initialize it and add it to the active list.
 * UpdateMessages updates the active messages and drops the ones no longer initialized, which frees
 * them for reuse. DrawMessages draws the active list in order, and ClearMessages empties both the
 * pools and the list.
 */
using System.Collections.Generic;
using Abronium;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using FloodedRenderEngine;
using FloodedRenderEngine.SceneItems;
using FloodedRenderEngine.ScreenItems;
using Microsoft.Xna.Framework.Media;
using AbroniumData;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

public sealed class IngameMessageManager
{
	/// <summary>
	/// Active messages, drawn in list order; a message stays here until an UpdateMessages call
	/// finds it uninitialized.
	/// </summary>
	public List<FloatingMessage> Messages = new List<FloatingMessage>();

	public Dictionary<GameTypes.IngameMessageType, List<FloatingMessage>> MessagesByType = new Dictionary<GameTypes.IngameMessageType, List<FloatingMessage>>();

	public void ShowMessageWithCount(GameTypes.IngameMessageType type, Vector2 position, int count)
	{
		FloatingMessage message = null;
		if (MessagesByType.ContainsKey(type))
		{
			List<FloatingMessage> pool = MessagesByType[type];
			for (int i = 0; i < pool.Count; i++)
			{
				// The Contains check matters because a message that has just stopped being
				// initialized stays in Messages until the next UpdateMessages, and reusing it
				// before then would add it to the list twice.
				if (!pool[i].IsInitialized && !Messages.Contains(pool[i]))
				{
					message = pool[i];
					// A reused message must take the new count; a new one gets it through its
					// constructor.
					message.SetTileIndex(count);
					break;
				}
			}
			if (message == null)
			{
				message = new FloatingMessage(type, count);
				pool.Add(message);
			}
		}
		else
		{
			MessagesByType.Add(type, new List<FloatingMessage>());
			message = new FloatingMessage(type, count);
			MessagesByType[type].Add(message);
		}
		if (message != null)
		{
			message.Position = position;
			message.Initialize();
			Messages.Add(message);
		}
	}

	public void ShowMessage(GameTypes.IngameMessageType type, Vector2 position)
	{
		// Text messages are never pooled or shown here.
		if (type == GameTypes.IngameMessageType.Text)
		{
			return;
		}
		FloatingMessage message = null;
		if (MessagesByType.ContainsKey(type))
		{
			List<FloatingMessage> pool = MessagesByType[type];
			for (int i = 0; i < pool.Count; i++)
			{
				if (!pool[i].IsInitialized && !Messages.Contains(pool[i]))
				{
					message = pool[i];
					break;
				}
			}
			if (message == null)
			{
				message = new FloatingMessage(type);
				pool.Add(message);
			}
		}
		else
		{
			MessagesByType.Add(type, new List<FloatingMessage>());
			message = new FloatingMessage(type);
			MessagesByType[type].Add(message);
		}
		if (message != null)
		{
			message.Position = position;
			message.Initialize();
			Messages.Add(message);
		}
	}

	public void UpdateMessages(float elapsed)
	{
		// Walking backwards lets RemoveAt run without skipping the entry that shifts into slot i.
		for (int i = Messages.Count - 1; i > -1; i--)
		{
			if (Messages[i].IsInitialized)
			{
				Messages[i].Update(elapsed);
			}
			else
			{
				Messages.RemoveAt(i);
			}
		}
	}

	public void DrawMessages(float elapsed, SpriteBatch spriteBatch, Camera camera)
	{
		for (int i = 0; i < Messages.Count; i++)
		{
			Messages[i].DrawMessage(elapsed, spriteBatch, camera);
		}
	}

	public void ClearMessages()
	{
		Messages.Clear();
		// Pools go too, so later messages are built fresh rather than reused.
		MessagesByType.Clear();
	}
}
