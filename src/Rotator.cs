using UnityEngine;

public class Rotator : MonoBehaviour
{
  [Tooltip("degrees per second")]
  public float speed = 1;
  [Tooltip("Randomised speed to add on top. speed + this * (random.value)")]
  public float speedRand;
  public bool randomiseDirection;
  public bool useRealTime = true;
  public bool randomiseRotation;
  public bool resetOnEnable;

  Quaternion origRot;
  float rotSpeed;
  bool reverse;

  // OnEnable can reset before Start runs, so the start rotation is also taken here.
  void Awake()
  {
    origRot = transform.rotation;
  }

  // Use this for initialization
  void Start()
  {
    // Fixed for the object's life. For example, speed 1, speedRand 2 and a random value of 0.5
    // give 2 degrees per second.
    rotSpeed = speed + speedRand * Random.value;
    if(randomiseDirection)
    {
      reverse = Random.value > 0.5f;
    }

    origRot = transform.rotation;
    if(randomiseRotation)
    {
      RandomiseRotation();
    }
  }

  void OnEnable()
  {
    if(resetOnEnable)
      Reset();
  }

  public void Reset()
  {
    // With randomiseRotation, a reset picks a new angle instead of restoring the starting one.
    if(randomiseRotation)
      RandomiseRotation();
    else
      transform.rotation = origRot;
  }

  // Update is called once per frame
  void Update()
  {
    // Unscaled time keeps the object turning while Time.timeScale is 0.
    transform.Rotate(0, 0, 
      (!useRealTime ? Time.deltaTime : Time.unscaledDeltaTime) * 
      (!reverse ? rotSpeed : -rotSpeed) );
  }

  void RandomiseRotation()
  { 
    transform.rotation = Quaternion.Euler(0,0,360f * Random.value);
  }
}
