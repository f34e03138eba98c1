using System;

/// <summary>
/// One town level: its size, caps, the workers it gives and the price of upgrading past it.
/// </summary>
[Serializable]
public class LevelConfig
{
    public float Radius;
    public float CameraSize;
    public int MaxNPCCount;
    public int MaxHealth;
    public int GiveNPCCount;
    public int MaxEnemyCount;
    public bool IsWinLevel;
    public Price UpgradePrice;
}
