/*
 * Wraps a Farseer physics body and fixture for a scene item and converts between scene units and
 * physics units by a factor of 0.1. Until Initialize builds the physics, each property lives in a
 * cached field. The accessors read and write those fields while body or fixture is null, and the
 * live Farseer objects afterwards. ConstructPhysics copies the cached values into the new body and
 * fixture in one pass. Die disables the body and clears IsInitialized so that a later Initialize
 * re-enables it, and Detach copies position and rotation back into the cache before dropping both
 * objects. Draw queues a reused DrawRequest scaled to the item's size.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.SceneItems;
using GameTypes;

public abstract class PhysicsItem : SceneItem
{
    /// <summary>
    /// Set by Initialize and cleared by Die; it stops Initialize from building the physics twice
    /// while the item is live.
    /// </summary>
    public bool IsInitialized;

    protected bool isSolid;
    protected bool isMovable;
    protected bool isLocked;
    protected bool isVisible;
    protected bool isHighlighted;
    protected bool isActive;
    protected bool isSelected;

    /// <summary>
    /// Created once in Initialize and reused by every Draw call, so Initialize must have run before
    /// the item is drawn.
    /// </summary>
    private DrawRequest drRq;

    /// <summary>
    /// Kept in physics units (scene value times 0.1), the same units the body uses, so Detach can
    /// copy body.Position straight in.
    /// </summary>
    protected Vector2 spawnPosition;
    protected Vector2 spawnVelocity;

    /// <summary>
    /// Pending values used while no body or fixture exists; ConstructPhysics copies them in once
    /// and they are not refreshed from the body afterwards.
    /// </summary>
    private float m_Rotation;
    private float m_Mass;
    private float m_LinDamping;
    private float m_AngVelocity;
    private bool m_IsFixedRotation;
    private bool m_IsSensor;
    private bool m_IsBullet;
    private float m_Restitution;
    private BodyType m_BodyType;

    private Category m_CollisionCategories;
    private Category m_CollidesWith;
    /// <summary>
    /// Holds the collision group that GetCollisionGroup reports and ConstructPhysics writes to the
    /// fixture filter.
    /// </summary>
    private short m_stopsWith;

    /// <summary>
    /// Vertex count for the ellipse fixture built for ObjectShape.Circle; PreInitialize sets it to
    /// 6.
    /// </summary>
    protected int ellipseSegments;

    protected Body body;
    protected Fixture fixture;

    protected Vector2 size;
    protected ObjectShape shape;

    public abstract PhysicsItem NewInstance();

    protected PhysicsItem()
    {
        PreInitialize();
    }

    //Methods

    public static float DefaultMargin = 0.15f;

    public bool IsSolid()
    {
        return isSolid;
    }

    public bool IsMovable()
    {
        return isMovable;
    }

    public bool IsLocked()
    {
        return isLocked;
    }

    public bool IsVisible()
    {
        return isVisible;
    }

    public bool IsHighlighted()
    {
        return isHighlighted;
    }

    public bool IsActive()
    {
        return isActive;
    }

    public bool IsSelected()
    {
        return isSelected;
    }

    /// <summary>
    /// Scene units are physics units divided by 0.1. Setting (50, 20) stores (5, 2), and reading it
    /// back returns (50, 20), whether or not a body exists yet.
    /// </summary>
    public override Vector2 Position
    {
        get
        {
            if (body == null)
                return spawnPosition / 0.1f;
            return body.Position / 0.1f;
        }
        set
        {
            if (body == null)
                spawnPosition = value * 0.1f;
            else
                body.Position = value * 0.1f;
        }
    }

    public override Vector2 Velocity
    {
        get
        {
            // A static body reports and receives spawnVelocity instead of its own velocity, so a
            // velocity set while static reaches only a body built later.
            if (body != null && body.BodyType != BodyType.Static)
                return body.LinearVelocity / 0.1f;
            else
                return spawnVelocity / 0.1f;
        }
        set
        {
            if (body != null && body.BodyType != BodyType.Static)
                body.LinearVelocity = value * 0.1f;
            else
                spawnVelocity = value * 0.1f;
        }
    }

    protected float GetRotationInternal()
    {
        if (body == null)
            return m_Rotation;
        return body.Rotation;
    }

    protected void SetRotationInternal(float value)
    {
        if (body == null)
            m_Rotation = value;
        else
            body.Rotation = value;
    }

    public float GetRotation()
    {
        return GetRotationInternal();
    }

    public void SetRotation(float rot)
    {
        SetRotationInternal(rot);
    }

    public Body GetBody()
    {
        return body;
    }

    public Fixture GetFixture()
    {
        return fixture;
    }

    /// <summary>
    /// Tests fixture but reads body, which is consistent because ConstructPhysics assigns both and
    /// Detach clears both together.
    /// </summary>
    protected float GetMass()
    {
        if (fixture == null)
            return m_Mass;
        return body.Mass;
    }

    protected void SetMass(float value)
    {
        if (fixture == null)
            m_Mass = value;
        else
        {
            // The mass goes into the shape's mass data first, then ResetMassData makes the body
            // recompute its mass from its fixtures; ConstructPhysics uses the same order.
            fixture.Shape.MassData.Mass = value;
            body.ResetMassData();
        }
    }

    protected float GetLinearDamping()
    {
        if (body == null)
            return m_LinDamping;
        return body.LinearDamping;
    }

    protected void SetLinearDamping(float value)
    {
        if (body != null)
            body.LinearDamping = value;
        else
            m_LinDamping = value;
    }

    protected float GetAngularVelocity()
    {
        if (body == null)
            return m_AngVelocity;
        return body.AngularVelocity;
    }

    protected void SetAngularVelocity(float value)
    {
        if (body != null)
            body.AngularVelocity = value;
        else
            m_AngVelocity = value;
    }

    protected bool GetFixedRotation()
    {
        if (body == null)
            return m_IsFixedRotation;
        return body.FixedRotation;
    }

    protected void SetFixedRotation(bool value)
    {
        if (body != null)
            body.FixedRotation = value;
        else
            m_IsFixedRotation = value;
    }

    protected bool GetIsSensor()
    {
        if (fixture == null)
            return m_IsSensor;
        return fixture.IsSensor;
    }

    protected void SetIsSensor(bool value)
    {
        if (fixture == null)
            m_IsSensor = value;
        else
            fixture.IsSensor = value;
    }

    public bool IsSensor()
    {
        return GetIsSensor();
    }

    public void SetSensor(bool value)
    {
        SetIsSensor(value);
    }

    protected bool GetIsBullet()
    {
        if (body == null)
            return m_IsBullet;
        return body.IsBullet;
    }

    protected void SetIsBullet(bool value)
    {
        if (body != null)
            body.IsBullet = value;
        else
            m_IsBullet = value;
    }

    protected float GetRestitution()
    {
        if (fixture == null)
            return m_Restitution;
        return fixture.Restitution;
    }

    protected void SetRestitution(float value)
    {
        if (fixture != null)
            fixture.Restitution = value;
        else
            m_Restitution = value;
    }

    protected BodyType GetBodyType()
    {
        if (body == null)
            return m_BodyType;
        return body.BodyType;
    }

    protected void SetBodyType(BodyType value)
    {
        if (body != null)
            body.BodyType = value;
        else
            m_BodyType = value;
    }

    protected Category GetCollisionCategories()
    {
        if (fixture == null)
            return m_CollisionCategories;
        return fixture.CollisionFilter.CollisionCategories;
    }

    protected void SetCollisionCategories(Category value)
    {
        if (fixture != null)
            fixture.CollisionFilter.CollisionCategories = value;
        else
            m_CollisionCategories = value;
    }

    protected Category GetCollidesWith()
    {
        if (fixture == null)
            return m_CollidesWith;
        return fixture.CollisionFilter.CollidesWith;
    }

    protected void SetCollidesWith(Category value)
    {
        if (fixture != null)
            fixture.CollisionFilter.CollidesWith = value;
        else
            m_CollidesWith = value;
    }

    protected short GetCollisionGroup()
    {
        if (fixture == null)
            return m_stopsWith;
        return fixture.CollisionFilter.CollisionGroup;
    }

    protected void SetCollisionGroup(short value)
    {
        if (fixture != null)
            fixture.CollisionFilter.CollisionGroup = value;
        else
            m_stopsWith = value;
    }

    /// <summary>
    /// Position is saved in physics units to match what the Position getter divides by 0.1.
    /// Velocity and the other live values are not copied back, so the cached fields keep their
    /// pre-construction values.
    /// </summary>
    public void Detach()
    {
        if (body != null)
        {
            spawnPosition = body.Position;
            m_Rotation = body.Rotation;
        }

        body = null;
        fixture = null;
    }

    public Vector2 GetSize()
    {
        return size / 0.1f;
    }

    public void SetSize(Vector2 value)
    {
        size = value * 0.1f;
    }

    /// <summary>
    /// The larger side, converted to scene units and halved; a size of (2, 1) in physics units
    /// gives 20 scene units and a half extent of 10.
    /// </summary>
    public float GetHalfExtent()
    {
        float coverage = (float)Math.Max(size.X, size.Y);
        coverage = coverage / 0.1f;
        coverage *= 0.5f;
        return coverage;
    }

    /// <summary>
    /// Keeps the aspect ratio and sets the larger side to twice value in scene units. Size (4, 2)
    /// with value 10 becomes (2, 1) in physics units, and GetHalfExtent then returns 10 again.
    /// Equal sides take the second branch.
    /// </summary>
    public void SetLargestDimension(float value)
    {
        //Resize
        if (size.X > size.Y)
        {
            size.Y = (size.Y / size.X) * ((value * 0.1f) * 2);
            size.X = value * 0.1f * 2;
        }
        else
        {
            size.X = (size.X / size.Y) * ((value * 0.1f) * 2);
            size.Y = value * 0.1f * 2;
        }
    }

    public ObjectShape GetShape()
    {
        return shape;
    }
    public void SetShape(ObjectShape value)
    {
        shape = value;
    }

    //Methods
    private void PreInitialize()
    {
        // Defaults for the cached fields; it runs from the base constructor, before any subclass
        // constructor body.
        IsInitialized = false;
        isSolid = true;
        isMovable = true;
        isLocked = false;
        isVisible = true;
        isHighlighted = false;
        isActive = true;
        isSelected = false;

        spawnPosition = Vector2.Zero;
        spawnVelocity = Vector2.Zero;
        m_Rotation = 0.0f;
        m_Mass = 1.0f;
        // Damping and restitution come from the GameProgress values present when the item is
        // constructed.
        m_LinDamping = GameProgress.damping;
        m_AngVelocity = 0.0f;
        m_IsFixedRotation = false;
        m_IsSensor = false;
        m_IsBullet = false;
        m_Restitution = GameProgress.friction;
        m_BodyType = BodyType.Dynamic;
        // New items get the player collision category and collide with every category unless a
        // subclass changes them before Initialize.
        m_CollisionCategories = GameProgress.playerCategory;
        m_CollidesWith = Category.All;
        m_stopsWith = 0;
        size = Vector2.One;
        shape = ObjectShape.Circle;
        ellipseSegments = 6;
    }

    public virtual void SetUp(ProjectileSpawner spawner, PlayerShip ship)
    {

    }

    /// <summary>
    /// Only the first call after construction or after Die does any work; the draw request is
    /// replaced each time.
    /// </summary>
    public virtual void Initialize()
    {
        if (!IsInitialized)
        {
            IsInitialized = true;
            drRq = new DrawRequest();
            ConstructPhysics();
        }
    }

    private void ConstructPhysics()
    {
        if (fixture == null)
        {
            // Rectangle uses the full size, Circle builds an ellipse with half the width and
            // height as radii and ellipseSegments vertices, and any other shape builds a true
            // circle from the width alone. Each fixture uses density 1.0.
            if (shape == ObjectShape.Rectangle)
                fixture = FixtureFactory.CreateRectangle(GameHost.Physics, size.X, size.Y, 1.0f);
            else if (shape == ObjectShape.Circle)
                fixture = FixtureFactory.CreateEllipse(GameHost.Physics, size.X * 0.5f, size.Y * 0.5f, ellipseSegments, 1.0f);
            else
                fixture = FixtureFactory.CreateCircle(GameHost.Physics, size.X * 0.5f, 1.0f);
        }

        if (body == null)
        {
            // The factory-created fixture already owns a body, which is taken here and given the
            // cached state.
            body = fixture.Body;
            body.Position = spawnPosition;
            body.BodyType = m_BodyType;
            // Both body and fixture carry this item as UserData, so collision code can get back to
            // the PhysicsItem from either.
            body.UserData = this;

            fixture.Shape.MassData.Mass = m_Mass;
            body.ResetMassData();

            body.Rotation = m_Rotation;
            body.LinearVelocity = spawnVelocity;
            // Angular damping is taken from GameProgress.gravityScale rather than a cached field,
            // so no setter here changes it before construction.
            body.AngularDamping = GameProgress.gravityScale;
            body.LinearDamping = m_LinDamping;
            body.FixedRotation = m_IsFixedRotation;
            body.AngularVelocity = m_AngVelocity;
            body.IsBullet = m_IsBullet;

            fixture.CollisionFilter.CollisionCategories = m_CollisionCategories;
            fixture.CollisionFilter.CollidesWith = m_CollidesWith;
            fixture.CollisionFilter.CollisionGroup = m_stopsWith;

            fixture.Restitution = m_Restitution;

            fixture.UserData = this;

            // An immovable item is forced static even if m_BodyType said otherwise, because this
            // runs after the body type was assigned.
            if (!isMovable)
                body.BodyType = BodyType.Static;

            // The fixture becomes a sensor when the sensor flag is set, or when the item is
            // neither solid nor movable; a solid but immovable item stays a normal static fixture.
            if ((!isSolid && !isMovable) || m_IsSensor)
            {
                fixture.IsSensor = true;
                return;
            }
        }
        else
        {
            // Reached when Initialize runs again after Die: the existing body and fixture are kept
            // and only re-enabled.
            body.Enabled = true;
        }
    }

    /// <summary>
    /// Called once every tick of the engine
    /// </summary>
    /// <param name="delta">Seconds since last call. Frame ticking speed.</param>
    public virtual void Update(float delta)
    {

    }

    /// <summary>
    /// Called by the engine per frame.
    /// </summary>
    public virtual void Draw(float delta, SpriteBatch spriteBatch, Texture2D texture, Rectangle? sourceRectangle, Color tint, Camera cam)
    {
        // Uses the live rotation, Position and GetSize, all in scene units, so the sprite follows
        // the physics body.
        Draw(delta, spriteBatch, texture, sourceRectangle, GetRotationInternal(), Position, GetSize(), tint, cam);
    }
    /// <summary>
    /// Called by the engine per frame.
    /// </summary>
    public virtual void Draw(float delta, SpriteBatch spriteBatch, Texture2D texture, Rectangle? sourceRectangle,
        float rotation, Vector2 position, Vector2 shade, Color tint, Camera cam)
    {
        // Uses alpha blending when no blend type is given.
        Draw(delta, spriteBatch, texture, sourceRectangle, rotation, position, shade, tint, DrawingBlendingType.AlphaBlend, cam);
    }
    public virtual void Draw(float delta, SpriteBatch spriteBatch, Texture2D texture, Rectangle? sourceRectangle,
        float rotation, Vector2 position, Vector2 shade, Color tint, DrawingBlendingType type, Camera cam)
    {
        // Nothing is queued when there is no texture or when the camera reports the rectangle at
        // position with size shade as off screen.
        if (texture != null && cam.OnScreen(position, shade))
        {
            int w, h;
            if (sourceRectangle.HasValue)
            {
                w = sourceRectangle.Value.Width;
                h = sourceRectangle.Value.Height;
            }
            else
            {
                w = texture.Width;
                h = texture.Height;
            }
            // The pivot is the center of the source rectangle or of the whole texture, so rotation
            // turns the sprite about the body's position.
            Vector2 d = new Vector2(w * 0.5f, h * 0.5f);
            // Scale stretches the texture to fill shade: a 64x32 texture drawn at shade (128, 64)
            // gets scale (2, 2).
            Vector2 sc = new Vector2(shade.X / w, shade.Y / h);

            drRq.texture = texture;
            drRq.position = position;
            drRq.pivot = d;
            drRq.rotation = rotation;
            drRq.sourceRectangle = sourceRectangle;
            drRq.tint = tint;
            drRq.scaleRatio = sc;
            DrawingManager.DrawOnLayer(drRq, Layer, type);
        }
    }

    /// <summary>
    /// When this entity hit another
    /// </summary>
    public virtual bool Touch(PhysicsItem e)
    {
        // The base version returns true; subclasses override it to react to contacts.
        return true;
    }

    /// <summary>
    /// When this entity is damaged
    /// </summary>
    public virtual bool Damage(PhysicsItem e, float m)
    {
        // The base version returns false and takes no damage.
        return false;
    }

    /// <summary>
    /// If this entity dies.
    /// </summary>
    public virtual void Die(PhysicsItem cause, bool dis)
    {
        // Only the first Die after Initialize runs; disabling rather than dropping the body lets
        // Initialize re-enable the same body later.
        if (IsInitialized)
        {
            IsInitialized = false;

            if (body != null)
                body.Enabled = false;
        }
    }
}
