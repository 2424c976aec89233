// Stands in for the maker's engine (FloodedRenderEngine): particle effects, systems and emitters.
// Written from the game's calls only. Effects keep the settings the game gives them, but no
// particle is simulated or drawn.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace FloodedRenderEngine
{
    /// <summary>Holds the registered particle systems and effects by id and spawns effects.</summary>
    public class ParticleEffectManager
    {
        private readonly Dictionary<int, ParticleSystem> systems = new Dictionary<int, ParticleSystem>();
        private readonly Dictionary<int, ParticleEffect> effects = new Dictionary<int, ParticleEffect>();
        private readonly List<ParticleEffect> liveEffects = new List<ParticleEffect>();

        public ParticleEffectManager(ContentManager content, GraphicsDevice device)
        {
        }

        /// <summary>Registers an empty system under the id; definitions cannot be loaded.</summary>
        public void RegisterParticleSystem(int id, string name)
        {
            systems[id] = new ParticleSystem();
        }

        /// <summary>Registers an empty effect template under the id; the pool size is not used.</summary>
        public void RegisterParticleEffect(int id, string name, int count)
        {
            effects[id] = new ParticleEffect();
        }

        public void UnregisterParticleSystem(int id)
        {
            systems.Remove(id);
        }

        public void UnregisterParticleEffect(int id)
        {
            effects.Remove(id);
        }

        public ParticleSystem GetParticleSystem(int id)
        {
            return systems[id];
        }

        /// <summary>Drops the spawned effects.</summary>
        public void CleanUp(bool all)
        {
            liveEffects.Clear();
        }

        public ParticleEffect SpawnEffect(int id, Vector2 position)
        {
            return Spawn(id, position, Vector2.Zero, null, Vector4.One);
        }

        public ParticleEffect SpawnEffect(int id, Vector2 position, Color color)
        {
            return Spawn(id, position, Vector2.Zero, null, color.ToVector4());
        }

        public ParticleEffect SpawnEffect(int id, SceneItem target)
        {
            return Spawn(id, target.Position, Vector2.Zero, target, Vector4.One);
        }

        public ParticleEffect SpawnEffect(int id, SceneItem target, Color color)
        {
            return Spawn(id, target.Position, Vector2.Zero, target, color.ToVector4());
        }

        public ParticleEffect SpawnEffect(int id, SceneItem target, Color color, float offset)
        {
            return Spawn(id, target.Position, Vector2.Zero, target, color.ToVector4());
        }

        public ParticleEffect SpawnEffect(int id, SceneItem target, float offset)
        {
            return Spawn(id, target.Position, Vector2.Zero, target, Vector4.One);
        }

        public ParticleEffect SpawnEffect(int id, Vector2 position, Vector2 velocity, SceneItem target, Vector4 color, float offset)
        {
            return Spawn(id, position, velocity, target, color);
        }

        private ParticleEffect Spawn(int id, Vector2 position, Vector2 velocity, SceneItem target, Vector4 color)
        {
            ParticleEffect effect = new ParticleEffect();
            effects[id].CopyValuesTo(effect);
            effect.Position = position;
            effect.Velocity = velocity;
            effect.Color = color;
            effect.Target = target;
            effect.Play();
            liveEffects.Add(effect);
            return effect;
        }
    }

    /// <summary>An emitter placed in the scene. It follows its target item, if it has one.</summary>
    public class ParticleEffect : SceneItem
    {
        public ParticleEffect()
        {
            Scale = 1f;
            Color = Vector4.One;
            Emitter = new ParticleEmitter();
        }

        internal SceneItem Target { get; set; }

        internal bool IsPlaying { get; private set; }

        public bool IgnoreCameraPosition { get; set; }

        public ParticleEmitter Emitter { get; private set; }

        public float Scale { get; set; }

        public Vector4 Color { get; set; }

        public bool UseUglyFixToMyShipAlpha { get; set; }

        public void CopyValuesTo(ParticleEffect other)
        {
            other.Layer = Layer;
            other.IgnoreCameraPosition = IgnoreCameraPosition;
            other.Scale = Scale;
            other.Color = Color;
            other.UseUglyFixToMyShipAlpha = UseUglyFixToMyShipAlpha;
            Emitter.CopyValuesTo(other.Emitter);
        }

        public void Play()
        {
            IsPlaying = true;
        }

        public void Stop()
        {
            IsPlaying = false;
        }

        public void Stop(bool immediately)
        {
            IsPlaying = false;
        }

        public void Update(float elapsed)
        {
            if (Target != null)
                Position = Target.Position;
        }

        public void Draw(float elapsed)
        {
        }

        public void LoadMaterials(ContentManager content)
        {
        }

        public void UnloadMaterials()
        {
        }
    }

    /// <summary>The emitter settings of a ParticleEffect.</summary>
    public class ParticleEmitter
    {
        public ParticleEmitter()
        {
            ParticleTypes = new List<ParticleType>();
        }

        public bool AttractorEnabled { get; set; }

        public float AttractorForce { get; set; }

        public Vector2 AttractorPositionOffset { get; set; }

        public List<ParticleType> ParticleTypes { get; private set; }

        internal void CopyValuesTo(ParticleEmitter other)
        {
            other.AttractorEnabled = AttractorEnabled;
            other.AttractorForce = AttractorForce;
            other.AttractorPositionOffset = AttractorPositionOffset;
            other.ParticleTypes.Clear();
            foreach (ParticleType type in ParticleTypes)
                other.ParticleTypes.Add(new ParticleType(type.TotalParticleCount));
        }
    }

    /// <summary>One kind of particle an emitter gives off. No particle is ever in use.</summary>
    public class ParticleType
    {
        public ParticleType(int totalParticleCount)
        {
            TotalParticleCount = totalParticleCount;
        }

        public int TotalParticleCount { get; private set; }

        public int FreeParticleCount
        {
            get { return TotalParticleCount; }
        }
    }

    /// <summary>A pool of particles that the game adds to directly. Nothing is simulated.</summary>
    public class ParticleSystem
    {
        public void AddParticle(Vector3 position, Vector3 velocity)
        {
        }
    }

    /// <summary>A trail emitter bound to one particle system.</summary>
    public class PersonalParticleEmittor
    {
        private readonly float rate;
        private readonly ParticleSystem system;
        private bool stopped;
        private float pending;

        /// <summary>What the last flag means is not visible from the game; it is not used.</summary>
        public PersonalParticleEmittor(float rate, ParticleSystem system, Vector2 position, Vector2 velocity, bool flag)
        {
            this.rate = rate;
            this.system = system;
            Position = position;
            Velocity = velocity;
        }

        public Vector2 Position { get; set; }

        public Vector2 Velocity { get; set; }

        /// <summary>Adds rate particles per second to the system at the emitter.</summary>
        public void Update(float elapsed)
        {
            if (stopped)
                return;
            pending += rate * elapsed;
            while (pending >= 1f)
            {
                system.AddParticle(new Vector3(Position, 0f), new Vector3(Velocity, 0f));
                pending -= 1f;
            }
        }

        public void Stop()
        {
            stopped = true;
        }

        public void Resume()
        {
            stopped = false;
        }
    }
}
