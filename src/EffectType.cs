/// <summary>
/// Kinds of timed effects a weapon can put on an enemy; None means the weapon applies none.
/// </summary>
public enum EffectType
{
    None,
    Burning,
    Poisoning
}
