/*
 * Holds a weapon's ChopBoost, which BetterThan compares strictly, and shows or hides its display
 * object.
 */
using UnityEngine;

public class Weapon : MonoBehaviour
{
    public float ChopBoost;
    public GameObject DisplayGO;

    public void SetDisplay(bool display)
    {
        DisplayGO.SetActive(display);
    }

    public bool BetterThan(Weapon weapon)
    {
        return this.ChopBoost > weapon.ChopBoost;
    }
}
