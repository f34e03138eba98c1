using UnityEngine;

/// <summary>
/// The power-up's data, on the power-up's root; TakeablePowerUp on its child hands it over.
/// </summary>
public class CustomizablePowerUp : MonoBehaviour
{
    public AudioClip pickUpSound;
}
