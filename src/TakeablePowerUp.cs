/*
 * On contact with a collider tagged Player, registers the parent's CustomizablePowerUp with the
 * PowerUpManager singleton, plays its pick-up sound if one is set, and destroys the parent object.
 */
using UnityEngine;

public class TakeablePowerUp : MonoBehaviour {
    CustomizablePowerUp customPowerUp;

    void Start() {
        customPowerUp = transform.parent.gameObject.GetComponent<CustomizablePowerUp>();
    }

    private void OnTriggerEnter(Collider collider) {
        if(collider.tag == "Player") {
            Singleton<PowerUpManager>.Instance.Add(customPowerUp);

            if(customPowerUp.pickUpSound != null) {
                AudioSource.PlayClipAtPoint(customPowerUp.pickUpSound, transform.position);
            }

            Destroy(transform.parent.gameObject);
        }
    }
}
