/// <summary>
/// Default shows hits as a screen glitch, Tint as a coloured overlay.
/// </summary>
public enum DamageIndicatorMode
{
    Default,
    Tint
}
