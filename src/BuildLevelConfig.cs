using System;
using UnityEngine;

/// <summary>
/// The model an UpgradableBuilding shows at one level.
/// </summary>
[Serializable]
public class BuildLevelConfig
{
    public GameObject Prefab;
}
