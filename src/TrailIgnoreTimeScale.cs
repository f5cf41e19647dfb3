/*
 * Scales a trail's lifetime by the time scale each frame, from its value at Awake: at scale 0.5 a
 * 2 second trail lasts 1 second.
 */
using UnityEngine;

public class TrailIgnoreTimeScale : MonoBehaviour {
	public TrailRenderer trail;
	private float time;

	void Awake ()
	{
		time = trail.time;
	}
	
	void Update () {
		trail.time = time * Time.timeScale;
	}
}
