/*
 * Fakes parallax for a 2D object by placing it, after the camera has moved each frame, at its
 * start offset from the main camera scaled by a factor derived from depth.
 */
using UnityEngine;

public class FauxParallax : MonoBehaviour
{
    // This is BETA. It uses values of -5 to 30ish.
    // It may or not function differently in UI contexts.
    [Tooltip("Depth 0 is no effect. Negative is closer to the screen")]
    public float depth;
    private Vector3 startPos;
    private Vector3 startScale;
    private Transform camTrans;
    private float defaultTan;
    public bool overridePosWithParentTransform;
    public bool applyX = true, applyY = true, applyScale = true;
    float minDepth = -50f;
    void Start()
    {
        defaultTan = Mathf.Atan(1 / -minDepth);
        camTrans = Camera.main.transform;
        startPos = transform.position;
        startScale = transform.localScale;
    }
    void LateUpdate()
    {
        // The factor is atan(1/(depth+50)) / atan(1/50): depth 0 gives 1, depth 50 gives about 0.5
        // so the object lags and shrinks, and a depth between -50 and 0 gives more than 1.
        float inverseTan = Mathf.Atan(1 / (depth - minDepth));
        float parallaxMultiplier = inverseTan / defaultTan;
        if(overridePosWithParentTransform) startPos = transform.parent.position;
        Vector2 diffFromCamera = startPos - camTrans.position;
        Vector2 parallaxPosDiff = diffFromCamera * parallaxMultiplier;
        if(!applyX) parallaxPosDiff.x = diffFromCamera.x;
        if(!applyY) parallaxPosDiff.y = diffFromCamera.y;
        // The sum is a Vector2, so the object's z position becomes 0.
        transform.position = (Vector2)camTrans.position + parallaxPosDiff;
        if(applyScale) transform.localScale = startScale * parallaxMultiplier;
    }
}
