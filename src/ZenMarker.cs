/*
 * Draws the Zen.psd gizmo icon at this object's position.
 */
using UnityEngine;

public class ZenMarker : MonoBehaviour
{
    void OnDrawGizmos() 
    {
        Gizmos.DrawIcon(transform.position, "Zen.psd", true);
    }
}
