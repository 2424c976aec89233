/*
 * Wraps the XNA audio engine in one static instance registered as a game component, with one
 * SoundBank and one WaveBank per EventCategory loaded and unloaded on demand. Fire-and-forget cues
 * play straight from the bank. Cues that must follow a moving PhysicsItem go into an active list,
 * are repositioned in Update each frame, and once stopped are disposed while their wrappers are
 * recycled through a free stack. Initialize must run before the other static methods, since all of
 * them except GetCue2 and PlayCue2 read the instance without a null check.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Abronium;

public sealed class SoundManager : GameComponent
{
    private AudioEngine _audioEngine;
    private Dictionary<int, SoundBank> _key = new Dictionary<int, SoundBank>();
    private Dictionary<int, WaveBank> _programWaveSet = new Dictionary<int, WaveBank>();

    private SoundManager(Game game, string settingsFile)
        : base(game)
    {
        try
        {
            // Without audio hardware the engine stays null. Both tables are still empty at this
            // point, so the dispose loops in the catch have nothing to dispose.
            _audioEngine = new AudioEngine(settingsFile);
        }
        catch (NoAudioHardwareException)
        {
            _audioEngine = null;
            foreach (SoundBank bank in _key.Values)
            {
                bank.Dispose();
            }
            foreach (WaveBank bank in _programWaveSet.Values)
            {
                bank.Dispose();
            }
        }
    }

    #region Инициализация
    private static SoundManager _instance = null;
    /// <summary>
    /// The listener and emitter are shared. Each 3D play overwrites the emitter's fields before
    /// using it.
    /// </summary>
    private static AudioListener _listener = new AudioListener();
    private static AudioEmitter _emitter = new AudioEmitter();

    /// <summary>
    /// Cues currently following their source. An entry leaves the list once its cue stops.
    /// </summary>
    private static List<ActiveCue> _sun = new List<ActiveCue>();
    private static Stack<ActiveCue> _free = new Stack<ActiveCue>();   // Пул свободных объектов

    public static AudioListener GetListener()
    {
        return _listener;
    }

    public static void SetListener(AudioListener listener)
    {
        _listener = listener;
    }

    public static void Initialize(Game game, string settingsFile)
    {
        _instance = new SoundManager(game, settingsFile);
        // With a null game the instance still exists but receives no Update calls. Pooled cues are
        // then neither repositioned nor recycled, and the engine is not updated.
        if (game != null)
        {
            game.Components.Add(_instance);
        }
    }

    public static void ApplyGlobalVariables()
    {
        // Nothing is applied when the engine is null because no audio hardware was found.
        if (_instance._audioEngine == null) { return; }
        // Both values come from the game config, and both variable names come from StringDecoder.
        _instance._audioEngine.SetGlobalVariable(StringDecoder.GetString(279172280), GameHost.Config.textScale);
        _instance._audioEngine.SetGlobalVariable(StringDecoder.GetString(279172166), GameHost.Config.uiScale);
    }

    /// <summary>
    /// Выгружаем SoundBank и WaveBank
    /// </summary>
    /// <param name="type"></param>
    public static void UnloadBanks(EventCategory type)
    {
        // Banks are disposed before they are dropped from the tables.
        if (_instance._key.ContainsKey((int)type))
        {
            _instance._key[(int)type].Dispose();
            _instance._key.Remove((int)type);
        }
        if (_instance._programWaveSet.ContainsKey((int)type))
        {
            _instance._programWaveSet[(int)type].Dispose();
            _instance._programWaveSet.Remove((int)type);
        }
    }

    /// <summary>
    /// Загружаем SoundBank и WaveBank
    /// </summary>
    /// <param name="type"></param>
    public static void LoadBanks(EventCategory type)
    {
        // Each table is filled only when its key is missing, so loading a category twice has no
        // effect. Both asset names are the same prefix plus the category name, and they differ
        // only in their suffix.
        if (!_instance._key.ContainsKey((int)type))
        {
            _instance._key.Add((int)type, new SoundBank(_instance._audioEngine, StringDecoder.GetString(279172182) + type.ToString() + StringDecoder.GetString(279172193)));
        }
        if (!_instance._programWaveSet.ContainsKey((int)type))
        {
            _instance._programWaveSet.Add((int)type, new WaveBank(_instance._audioEngine, StringDecoder.GetString(279172182) + type.ToString() + StringDecoder.GetString(279172214)));
        }
    }

    public static Cue GetCue2(EventCategory type, string sound)
    {
        // A category whose banks are not loaded yields null.
        if (_instance == null || _instance._audioEngine == null || !_instance._key.ContainsKey((int)type) || !_instance._programWaveSet.ContainsKey((int)type) || _instance._key[(int)type] == null || _instance._programWaveSet[(int)type] == null)
        {
            // Null is also returned when there is no instance or the engine is null, so callers
            // must check the result.
            return null;
        }
        return _instance._key[(int)type].GetCue(sound);
    }

    public static void PlayCue2(EventCategory type, string sound)
    {
        // Uses the same readiness checks as GetCue2. If any check fails, the call does nothing.
        if (_instance != null && _instance._audioEngine != null && _instance._key.ContainsKey((int)type) && _instance._programWaveSet.ContainsKey((int)type) && _instance._key[(int)type] != null && _instance._programWaveSet[(int)type] != null)
        {
            _instance._key[(int)type].PlayCue(sound);
        }
    }

    /// <summary>
    /// Воспроизведение 3D-звука
    /// </summary>
    /// <param name="type"></param>
    /// <param name="sound"></param>
    /// <param name="source"></param>
    public static void PlayCueAt(EventCategory type, string sound, PhysicsItem source)
    {
        // Sounds more than 1000 units from the listener, measured on X and Y only, are skipped.
        if (Vector2.Distance(new Vector2(_listener.Position.X, _listener.Position.Y), source.Position) > 1000) { return; }
        // Only the sound bank's presence is checked here, not the wave bank's.
        if (!_instance._key.ContainsKey((int)type)) { return; }

        _emitter.Position = new Vector3(source.Position, 0);
        // Forward and Up are zero, so only the source's position and velocity shape the 3D result.
        _emitter.Forward = Vector3.Zero;
        _emitter.Up = Vector3.Zero;
        _emitter.Velocity = new Vector3(source.Velocity, 0);
        _instance._key[(int)type].PlayCue(sound, _listener, _emitter);
    }

    /// <summary>
    /// Воспроизведение 3D-звука с возможностью остановки
    /// </summary>
    /// <param name="type"></param>
    /// <param name="sound"></param>
    /// <param name="source"></param>
    /// <returns></returns>
    public static Cue PlayPooledCueAt(EventCategory type, string sound, PhysicsItem source)
    {
        if (Vector2.Distance(new Vector2(_listener.Position.X, _listener.Position.Y), source.Position) > (1000)) { return null; }

        ActiveCue _cue;
        // Reuses a wrapper from the free stack when one is available.
        if (_free.Count > 0) { _cue = _free.Pop(); } else { _cue = new ActiveCue(); }

        _cue.Sound = _instance._key[(int)type].GetCue(sound);
        _cue.Source = source;

        // 3D settings are applied before Play, so the cue starts at the source's position.
        PlayCue(_cue);

        _cue.Sound.Play();
        _sun.Add(_cue);

        // The returned Cue stays in _sun until it stops, and Update then disposes it.
        return _cue.Sound;
    }
    #endregion

    #region Обновление
    /// <summary>
    /// Апдейт 3D-SOUND
    /// </summary>
    /// <param name="gameTime"></param>
    public override void Update(GameTime gameTime)
    {
        // завершили проигрывание -- вернули в список неактивных, иначе обновили позицию
        int index = 0;

        // The index advances only when the current entry stays. RemoveAt shifts the next entry
        // into the same slot, so no entry is skipped.
        while (index < _sun.Count)
        {
            ActiveCue activeCue = _sun[index];
            if (activeCue.Sound.IsStopped)
            {
                // The wrapper still holds the disposed cue and its source until it is popped and
                // refilled.
                activeCue.Sound.Dispose();
                _free.Push(activeCue);
                _sun.RemoveAt(index);
            }
            else
            {
                PlayCue(activeCue);
                ++index;
            }
        }

        if (_audioEngine != null)
        {
            // The engine update runs after the 3D positions have been refreshed.
            _audioEngine.Update();
        }

        base.Update(gameTime);
    }

    /// <summary>
    /// Обновление 3D-позиции звука
    /// </summary>
    /// <param name="source"></param>
    private static void PlayCue(ActiveCue source)
    {
        // Copies the source's current 2D position and velocity into the shared emitter with z set
        // to 0, then applies the emitter to this cue.
        _emitter.Position = new Vector3(source.Source.Position, 0);
        _emitter.Forward = Vector3.Zero;
        _emitter.Up = Vector3.Zero;
        _emitter.Velocity = new Vector3(source.Source.Velocity, 0);
        source.Sound.Apply3D(_listener, _emitter);
    }
    #endregion

    #region Методы
    protected override void Dispose(bool disposing)
    {
        try
        {
            // Banks are disposed before the engine, and the tables are cleared so no disposed bank
            // stays reachable. The base Dispose runs in finally even if one of these disposals
            // throws.
            if (disposing)
            {
                foreach (SoundBank bank in _key.Values)
                {
                    bank.Dispose();
                }
                foreach (WaveBank bank in _programWaveSet.Values)
                {
                    bank.Dispose();
                }
                _programWaveSet.Clear();
                _key.Clear();

                if (_audioEngine != null)
                {
                    _audioEngine.Dispose();
                    _audioEngine = null;
                }
            }
        }
        finally
        {
            base.Dispose(disposing);
        }
    }
    #endregion

    sealed class ActiveCue
    {
        public Cue Sound;
        public PhysicsItem Source;
    }
}
