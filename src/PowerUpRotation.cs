/*
 * Spins the object about its local z axis at rotationSpeed degrees per second, negated when
 * reverse is set; both values can be changed at runtime through the setters.
 */
using UnityEngine;

public class PowerUpRotation : MonoBehaviour {
    public float rotationSpeed = 99f;
    public bool reverse;

    void Update() {
        if(reverse) {
            this.transform.Rotate(new Vector3(0f, 0f, -1f) * Time.deltaTime * rotationSpeed);
        }
        else {
            this.transform.Rotate(new Vector3(0f, 0f, 1f) * Time.deltaTime * rotationSpeed);
        }
    }

    public void SetRotationSpeed(float speed) {
        rotationSpeed = speed;
    }

    public void SetReverse(bool reverse) {
        this.reverse = reverse;
    }
}
