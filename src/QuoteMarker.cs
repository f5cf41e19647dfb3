/*
 * Draws a quote icon in the editor at this marker's position.
 */
using UnityEngine;

public class QuoteMarker : MonoBehaviour
{
  void OnDrawGizmos()
  {
    Gizmos.DrawIcon(transform.position, "Quote.psd");
  }
}
