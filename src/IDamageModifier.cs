/// <summary>
/// Rewrites damage coming into an Entity; Entity.TakeDamage chains every one in its children.
/// </summary>
public interface IDamageModifier
{
    int ModifyDamage(int damage, Bullet bullet);
}
