/*
 * Each frame, also in the editor, sets the particle start size to the length of the world scale
 * vector.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ScaleParticles : MonoBehaviour {
    void Update() {
        GetComponent<ParticleSystem>().startSize = transform.lossyScale.magnitude;
    }
}
