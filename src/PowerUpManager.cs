using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps every power-up the player has picked up.
/// </summary>
public class PowerUpManager : MonoBehaviour
{
    public List<CustomizablePowerUp> PowerUps = new List<CustomizablePowerUp>();

    public void Add(CustomizablePowerUp powerUp)
    {
        PowerUps.Add(powerUp);
    }
}
