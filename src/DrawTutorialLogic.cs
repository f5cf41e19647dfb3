/*
 * Exposes one call that erases all points of the assigned trail renderer.
 */
using UnityEngine;

public class DrawTutorialLogic : MonoBehaviour
{
    public TrailRenderer tr;

    public void ClearTrail()
    {
        tr.Clear();
    }
}
