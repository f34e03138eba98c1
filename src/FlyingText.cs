/*
 * Keeps the object's forward axis pointing back toward the camera every frame.
 */
using UnityEngine;

public class FlyingText : MonoBehaviour
{
    void LateUpdate()
    {
        // look at camera
        transform.rotation = Quaternion.LookRotation(-Camera.main.transform.forward);
    }
}
