/*
 * Copies the main camera's position on the chosen axes to this object every frame; axes that are
 * not followed keep the values the object had at Start.
 */
using UnityEngine;

public class FollowCamera : MonoBehaviour
{
    public bool followX = true, followY = true,
                followZ = false;
    Transform target;
    Vector3 targetPos, myPos;
    void Start()
    {
        target = Camera.main.transform;
        myPos = transform.position;
    }
    void Update()
    {
        targetPos = target.position;
        if(followX)
            myPos.x = targetPos.x;
        if(followY)
            myPos.y = targetPos.y;
        if(followZ)
            myPos.z = targetPos.z;
        transform.position = myPos;
    }
}
