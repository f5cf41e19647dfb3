/*
 * Multiplies the object's scale once at start by the main camera controller's scale factor.
 */
using UnityEngine;

public class WaterTint : MonoBehaviour {
	void Start () {
		transform.localScale *= Camera.main.GetComponent<CameraController>().GetScaleFactor();
	}
}
