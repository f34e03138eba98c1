/// <summary>
/// Units of different teams are enemies: the town's workers fight the bears.
/// </summary>
public enum TeamTypes
{
    Player,
    Enemy,
}
