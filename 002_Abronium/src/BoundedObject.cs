/// <summary>
/// Tracks current, shield and maximum values, with maximum 100 by default; SetUp takes maximum from
/// spawner setting 3 if present, fills current to it, and takes shield from setting 20, cut to a
/// whole number.
/// </summary>
public abstract class BoundedObject : PhysicsItem
{
    public float currentValue;
    public float shieldValue;
    public float maxValue = 100f;

    protected BoundedObject()
    {
    }

    public override void SetUp(ProjectileSpawner spawner, PlayerShip owner)
    {
        base.SetUp(spawner, owner);

        if (spawner != null && spawner.settings.ContainsKey(3))
            maxValue = (int)spawner.settings[3];

        currentValue = maxValue;

        if (spawner != null && spawner.settings.ContainsKey(20))
            shieldValue = (int)(float)spawner.settings[20];
    }
}
