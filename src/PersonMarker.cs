/*
 * Marks where a person goes in a level, holding its size type and its auto-release and camera-hold
 * flags, and draws a size-matched editor icon at that spot.
 */
using UnityEngine;

public class PersonMarker : MonoBehaviour
{
  public LevelBuilder.PersonType personType;
  public bool autoRelease;
  public bool holdCamera;

  void OnDrawGizmos()
  {
    switch(personType)
    {
      case LevelBuilder.PersonType.Small:
        Gizmos.DrawIcon(transform.position, "PersonSmall.psd");
        break;
      case LevelBuilder.PersonType.Medium:
        Gizmos.DrawIcon(transform.position, "PersonMedium.psd");
        break;
      case LevelBuilder.PersonType.Large:
        Gizmos.DrawIcon(transform.position, "PersonLarge.psd");
        break;
    }
  }

}
