/// <summary>
/// Reports a ball count; ShakeSoundPerformer rattles only while it is above zero.
/// </summary>
public interface IShakeable
{
    int CurrentAmount { get; }
}
