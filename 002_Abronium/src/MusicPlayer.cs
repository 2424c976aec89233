/*
 * Plays background music for a map and shows a small HUD panel naming each track as it starts. The
 * constructor picks a track list from the lowercased map name, loads the in-game music banks and
 * starts a random track. Update starts a different random track whenever the cue has stopped and
 * shouldResume is set, and it advances an eight-second panel animation that Draw only renders. The
 * static LoadContent must run before Update or Draw, since both read the textures or the pivots
 * derived from them.
 */
using AbroniumData;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using Abronium;

public sealed class MusicPlayer
{
	private static Texture2D panelTexture;

	private static Texture2D starTexture;

	private static Texture2D noteTexture;

	private float artistScale = 0.6f;

	private float titleScale = 0.4f;

	private List<MusicPlayer.Track> tracks;

	private float displayTimer;

	private float panelAlpha;

	private MusicPlayer.Track currentTrack;

	private Cue cue;

	private Vector2 position;

	private Vector2 positionArtist;

	private SpriteFont font;

	private float starRotation;

	private float noteRotation;

	private static Vector2 panelPosition;

	private Vector2 panelScale;

	private Rectangle panelSource;

	private static Vector2 notePosition;

	private static Vector2 notePivot;

	private static Vector2 starPosition;

	private static Vector2 starPivot;

	public bool shouldResume = true;

	private float reveal;

	public MusicPlayer(string mapName, SpriteFont font)
	{
		this.font = font;
		SoundManager.LoadBanks(EventCategory.Music_InGame);

		// Map names matching none of the checks use the second set.
		TrackSet trackSet = TrackSet.Second;

		if (mapName.ToLower() == StringDecoder.GetString(279171084))
			trackSet = TrackSet.First;
		else if (mapName.ToLower() == StringDecoder.GetString(279171103))
			trackSet = TrackSet.Second;
		else if (mapName.ToLower() == StringDecoder.GetString(279171091))
			trackSet = TrackSet.Third;

		tracks = new List<MusicPlayer.Track>();

		switch (trackSet)
		{
			case TrackSet.First:
				tracks.Add(new MusicPlayer.Track(StringDecoder.GetString(279171112), StringDecoder.GetString(279171019), StringDecoder.GetString(279171024)));
				tracks.Add(new MusicPlayer.Track(StringDecoder.GetString(279171042), StringDecoder.GetString(279170949), StringDecoder.GetString(279171024)));
				tracks.Add(new MusicPlayer.Track(StringDecoder.GetString(279170986), StringDecoder.GetString(279170893), StringDecoder.GetString(279171024)));
				tracks.Add(new MusicPlayer.Track(StringDecoder.GetString(279170899), StringDecoder.GetString(279170928), StringDecoder.GetString(279170838)));
				break;
			case TrackSet.Third:
				tracks.Add(new MusicPlayer.Track(StringDecoder.GetString(279170852), StringDecoder.GetString(279170868), StringDecoder.GetString(279170782)));
				tracks.Add(new MusicPlayer.Track(StringDecoder.GetString(279170784), StringDecoder.GetString(279170717), StringDecoder.GetString(279170838)));
				tracks.Add(new MusicPlayer.Track(StringDecoder.GetString(279170722), StringDecoder.GetString(279170653), StringDecoder.GetString(279170838)));
				break;
			case TrackSet.Second:
				tracks.Add(new MusicPlayer.Track(StringDecoder.GetString(279170657), StringDecoder.GetString(279170573), StringDecoder.GetString(279170590)));
				tracks.Add(new MusicPlayer.Track(StringDecoder.GetString(279170601), StringDecoder.GetString(279170498), StringDecoder.GetString(279170838)));
				break;
		}

		shouldResume = true;
		PlayRandomTrack();
	}

	public static void LoadContent(ContentManager content)
	{
		panelTexture = content.Load<Texture2D>(StringDecoder.GetString(279170529));
		starTexture = content.Load<Texture2D>(StringDecoder.GetString(279170434));
		noteTexture = content.Load<Texture2D>(StringDecoder.GetString(279170469));

		panelPosition = new Vector2(499f, 589f);
		notePosition = new Vector2(535f, 600f);
		notePivot = new Vector2(24f, 8f);
		starPosition = new Vector2(493f, 620f);
		starPivot = new Vector2(starTexture.Width * 0.5f, starTexture.Height * 0.5f);
	}

	public static void UnloadContent()
	{
		panelTexture = null;
		starTexture = null;
		noteTexture = null;
	}

	public void Unload()
	{
		if (cue != null)
			cue = null;

		font = null;
	}

	/// <summary>
	/// Leaves shouldResume set, so the next Update starts another track; calling CancelResume
	/// afterwards keeps the music silent.
	/// </summary>
	public void StopMusic()
	{
		cue.Stop(AudioStopOptions.Immediate);
		shouldResume = true;
	}

	public void CancelResume()
	{
		shouldResume = false;
	}

	/// <summary>
	/// Restarts the panel animation. With more than one track it redraws until the index differs
	/// from the current track's. On the first call currentTrack is null, IndexOf gives -1, and any
	/// index is kept.
	/// </summary>
	private void PlayRandomTrack()
	{
		displayTimer = 8f;
		panelAlpha = 0f;
		reveal = 0f;

		int index = RandomMath.Random.Next(tracks.Count);

		if (tracks.Count > 1)
		{
			int previous = tracks.IndexOf(currentTrack);

			while (index == previous)
				index = RandomMath.Random.Next(tracks.Count);
		}

		currentTrack = tracks[index];
		cue = SoundManager.GetCue2(EventCategory.Music_InGame, currentTrack.CueName);
		cue.Play();
	}

	/// <summary>
	/// Timeline, with displayTimer counting down from 8. From 6 to 3 seconds left, the panel fades
	/// in at 1.5 per second (about 0.67 s), then reveal opens at 3.5 per second (about 0.29 s)
	/// while the note turns from -1 radian to 0. Below 1.5 seconds, reveal closes first and alpha
	/// fades after it.
	/// </summary>
	public void Update(float elapsed)
	{
		if (cue == null)
			return;

		if (cue.IsStopped && shouldResume)
			PlayRandomTrack();

		if (displayTimer <= 0f)
			return;

		if (displayTimer > 3f && displayTimer < 6f && reveal < 1f)
		{
			panelAlpha = Math.Min(1f, panelAlpha + elapsed * 1.5f);

			if (panelAlpha == 1f)
				reveal = Math.Min(1f, reveal + elapsed * 3.5f);

			noteRotation = -(1f - reveal);
		}
		else if (displayTimer < 1.5f && panelAlpha > 0f)
		{
			reveal = Math.Max(0f, reveal - elapsed * 3.5f);

			if (reveal == 0f)
				panelAlpha = Math.Max(0f, panelAlpha - elapsed * 1.5f);
		}

		// Text slides right with reveal, from x 499 to 565. The source rectangle keeps the
		// right-hand reveal fraction of the panel, so at reveal 0.5 it starts at half the texture
		// width.
		position = new Vector2(499f + 66f * reveal, 635f);
		positionArtist = new Vector2(499f + 66f * reveal, 610f);
		panelScale = new Vector2(reveal, 1f);
		panelSource = new Rectangle((int)(panelTexture.Width * (1f - reveal)), 0, (int)(panelTexture.Width * reveal), panelTexture.Height);

		if (displayTimer > 0f)
			displayTimer -= elapsed;
		else
			displayTimer = 0f;
	}

	/// <summary>
	/// Draws nothing while the panel is fully transparent. Text is pivoted at its left edge and
	/// vertical middle and stretched horizontally by reveal, so it unrolls with the panel.
	/// </summary>
	public void Draw(SpriteBatch spriteBatch, float elapsed)
	{
		if (panelAlpha <= 0f)
			return;

		DrawingManager.DrawOnHudLayer(new DrawRequest(panelTexture, panelPosition, true, new Rectangle?(panelSource), 0f, panelScale, Vector2.Zero, false, Color.White * panelAlpha, false, false, null), 1, DrawingBlendingType.NonPremultiplied);

		Vector2 artistPivot = new Vector2(0f, font.MeasureString(currentTrack.Artist).Y * 0.5f);
		DrawingManager.DrawOnHudLayer(new DrawRequest(font, currentTrack.Artist, positionArtist, artistPivot, false, true, 0f, new Vector2(artistScale * reveal, artistScale), Color.White * reveal), 1, DrawingBlendingType.NonPremultiplied);

		Vector2 titlePivot = new Vector2(0f, font.MeasureString(currentTrack.Title).Y * 0.5f);
		DrawingManager.DrawOnHudLayer(new DrawRequest(font, currentTrack.Title, position, titlePivot, false, true, 0f, new Vector2(titleScale * reveal, titleScale), new Color(0.46f, 0.74f, 0.89f) * reveal), 1, DrawingBlendingType.NonPremultiplied);

		// The star spins one radian per second of drawing and grows with panelAlpha.
		starRotation += elapsed;

		DrawingManager.DrawOnHudLayer(new DrawRequest(starTexture, starPosition, true, null, starRotation, new Vector2(panelAlpha), starPivot, false, Color.White * panelAlpha, false, false, null), 1, DrawingBlendingType.NonPremultiplied);
		DrawingManager.DrawOnHudLayer(new DrawRequest(noteTexture, notePosition, true, null, noteRotation, Vector2.One, notePivot, false, Color.White * panelAlpha, false, false, null), 1, DrawingBlendingType.NonPremultiplied);
	}

	/// <summary>
	/// One playable entry: the cue name passed to SoundManager, plus the title and artist shown on
	/// the panel.
	/// </summary>
	private sealed class Track
	{
		public string CueName;

		public string Title;

		public string Artist;

		public Track(string cueName, string music_title, string musicArtist)
		{
			CueName = cueName;
			Title = music_title;
			Artist = musicArtist;
		}
	}
}
