/*
 * Each LateUpdate moves the camera the fraction smoothSpeed of the way toward the player plus
 * offset, then turns it to look at the player.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    public Transform player;
    public Vector3 offset = new Vector3(0, 10, -10);
    public float smoothSpeed = 0.125f;

    void LateUpdate()
    {
        if (player == null)
        {
            Debug.LogWarning("Player transform is not assigned.");
            return;
        }

        Vector3 desiredPosition = player.position + offset;
        Vector3 smoothedPosition = Vector3.Lerp(transform.position, desiredPosition, smoothSpeed);
        transform.position = smoothedPosition;
        transform.LookAt(player);
    }
}
