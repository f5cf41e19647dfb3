/*
 * Collects waypoints laid while a path is drawn and renders them as one textured Vectrosity line
 * that wobbles, scrolls and fades with each waypoint's life. AddWaypoint links each new waypoint
 * to the previous one and renumbers reverse counts. Waypoints report their own removal through
 * WaypointRemoved, and the chain despawns itself once the list is empty. While drawing, Update
 * samples the pointer into touchPos, so the line stretches to the finger and drawing speed and
 * direction can be read. Pausing through GameManager's events freezes the clock behind the wobble
 * and scroll.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Vectrosity;
using EZ_Pooling;

public class WaypointChain : MonoBehaviour {

	/// <summary>
	/// Shared by all chains and set once, from the count of idle pooled waypoints at the first
	/// Awake; it sizes the initial point and colour buffers.
	/// </summary>
	private static int maxWaypoints = -1;
	private bool isBeingDrawn = false;

	[Header("Waypoints Spacing")]
	public float waypointSpacing = .085f;

	public float waypointLastSpacing = 2f;

	[HideInInspector]
	public List<Waypoint> waypoints = new List<Waypoint>();

	[Header("Waypoints Aging")]
	public int minUsefulWaypoints = 5;

	[Header("line renderer stuff")]
	public bool render = true;
	private VectorLine line;

	private List<Vector3> points;
	private List<Color32> colors;
	public Material mat;
	public Gradient grad;
	public float gradSpeed;
	private float gradValue;

	public bool overrideSorting;
	private bool sortingOveridden;

	[Tooltip("in world units.")]
	public float width;

	[Tooltip("Relative to width. 1 is square.")]
	public float scale;

	public float scrollSpeed;

	private Vector2 touchPos;
	private Vector2 touchPosLast;

	private float time;
	private bool paused;
	private bool despawning;

	[HideInInspector]
	public int chainCount = -1;

	[HideInInspector]
	public int waypointCount = -1;

	void Awake() {
		if(maxWaypoints < 0)
        {
			maxWaypoints = EZ_PoolManager.GetPool("Waypoint").despawnedList.Count;
		}

		InitLineRenderer();
		GameManager.PlayerPaused += OnPaused;
		GameManager.PlayerUnpaused += OnUnpaused;
    }

	void OnDestroy() {
		// Unsubscribes from the static events so a destroyed chain is no longer called.
		GameManager.PlayerPaused -= OnPaused;
		GameManager.PlayerUnpaused -= OnUnpaused;
	}

	private void OnSpawned() {
		despawning = false;
		render = true;
		isBeingDrawn = false;
	}

	private void OnDespawned() {
		despawning = true;

		//so we can steal some pooled objects from waypoints without it bothering too much.. (glass sort of half despawned)?
		Waypoint[] safeWaypoints = waypoints.ToArray();
		// Each Destroy despawns a waypoint whose despawn calls WaypointRemoved and shrinks the
		// list, so the loop walks a copy. When the list empties, WaypointRemoved calls Destroy,
		// which the despawning flag set above turns into a no-op.
		foreach (Waypoint w in safeWaypoints)
		{
			w.Destroy();
		}
		waypoints.Clear();

		Singleton<GameManager>.Instance.WaypointChainRemoved(this);

		//mark as busted..
		chainCount = -1;
		waypointCount = -1;

		ClearLineRenderer();
	}

	private void OnPaused() {
		paused = true;
	}

	private void OnUnpaused() {
		paused = false;
	}

	void InitLineRenderer() {
		// Example: screen height 1080 and orthographic size 5 give 108 pixels per world unit, so a
		// width of 0.2 is drawn 21.6 pixels wide.
		float pixelsPerUnit = Screen.height / Singleton<GameManager>.Instance.cam.orthographicSize / 2f;

		// Filled with placeholders so the line is created with room for every pooled waypoint plus
		// one, then cleared below.
		points = new List<Vector3>(maxWaypoints + 1);
		for (int i = 0; i < points.Capacity; i++)
			points.Add(Vector3.zero);

		colors = new List<Color32>(maxWaypoints);
		for (int i = 0; i < colors.Capacity; i++)
			colors.Add(Color.white);

		VectorLine.SetCamera3D(Singleton<GameManager>.Instance.cam);

		line = new VectorLine(gameObject.name + "_vectorline", points, mat.mainTexture, width * pixelsPerUnit, LineType.Continuous, Joins.Weld);
		line.material = mat;
		line.smoothColor = true;
		line.textureScale = scale;
        line.textureOffset = 1.5f; //this mean we have 1.5 of width displayed ahead of us (so the waypoints..)

		line.maxWeldDistance = line.maxWeldDistance * 0.5f;

		line.SetColors(colors);
		line.Draw3D();

		ClearLineRenderer();
	}

	void ClearLineRenderer() {
		line.points3.Clear();
		line.Draw3D();
	}

	void ReleaseLineRenderer() {
		VectorLine.Destroy(ref line);
		line = null;
	}

	void Update() {
		// The clock uses unscaled delta and stops only on player pause, so wobble and scroll keep
		// moving at time scale zero.
		if (!paused)
			time += Time.unscaledDeltaTime;

		if (render) {
			if (isBeingDrawn) {
				touchPosLast = touchPos;
				touchPos = Singleton<GameManager>.Instance.cam.ScreenToWorldPoint(Input.mousePosition);
			}

			RenderWaypoints();
		}
	}

	public void AddWaypoint(Waypoint waypoint) {
		// InitFromParentChain copies waypointCount before the increment. After SetChainCount the
		// first waypoint gets count 0, the second 1, and so on.
		waypoint.InitFromParentChain(this);

		if (waypoints.Count > 0) {
			Waypoint last = waypoints[waypoints.Count - 1];
			last.SetFacingToNext(waypoint);
			waypoint.SetFacingFromPrevious(last);
		}

		waypoints.Add(waypoint);
		waypointCount++;

		// Reverse counts are rewritten for the whole list; three waypoints become 2, 1, 0, with
		// the newest at 0.
		for (int i = 0; i < waypoints.Count; i++) {
			waypoints[i].SetReverseCount(waypoints.Count - 1 - i);
		}
	}

	public void Destroy() {
		// The flag turns repeat calls into nothing, including the one from WaypointRemoved during
		// despawn.
		if(!despawning)
        {
			despawning = true;
			EZ_Pooling.EZ_PoolManager.Despawn(transform);
        }
    }

	void RenderWaypoints() {
		if (waypoints.Count < 2) {
			ClearLineRenderer();

			return;
		}

		// Points are a lead point, one per waypoint, an optional finger point and a tail point.
		// Colours are one per segment, so there is one fewer colour than points.
		points.Clear();
		colors.Clear();

		gradValue += Time.deltaTime * gradSpeed;
		if (gradValue > 1f)
			gradValue -= 1f;

		Color gradV = grad.Evaluate(gradValue);

		// Extends the line half a gap back from the first waypoint: waypoints at (0,0) and (1,0)
		// give a transparent lead point at (-0.5,0).
		Vector2 startOffset = (waypoints[0].cachedPos - waypoints[1].cachedPos) * .5f;

		points.Add(waypoints[0].cachedPos + startOffset);
		colors.Add(gradV.OverrideAlpha(0));

		for (int i = 0; i < waypoints.Count; i++) {
			// Ramps from 0 at the first waypoint to 2 at the last. With five waypoints the second
			// gets 0.5, and every waypoint from the middle on is fully lit.
			float alpha = i / ((float)waypoints.Count - 1) * 2f;

			Vector3 pos = waypoints[i].cachedPos;
			// The angle given to Rotate grows with time and with the waypoint's count, so
			// neighbouring waypoints wobble out of phase by a 0.05 scaled offset.
			Vector3 offset = Vector2.up.Rotate((time * 20f + waypoints[i].count) * 30f) * .05f;
			pos += offset;
			points.Add(pos);
			
			if (i > 0)
            {
				Color fadeIn;
				// Phantom waypoints still bend the line, but their segment is transparent.
				if(waypoints[i].IsPhantom())
                {
					fadeIn = gradV.OverrideAlpha(0);
				}
                else
                {
					// Life must fall below a third before a waypoint dims. The segment takes the
					// lower of this and the ramp, and multiplying the colour scales its alpha too.
					float fade = Mathf.Clamp01(waypoints[i].lifeNormalised * 3);
					fadeIn = gradV * Mathf.Min(fade, alpha);
				}
				colors.Add(fadeIn);
			}
			
		}

		if (isBeingDrawn) {
			Vector3 lastPos = points[points.Count - 1];

			Vector3 offset = touchPos - (Vector2)lastPos;
			float dist = offset.magnitude;

			// A finger nearer than half the spacing is pushed out to that distance: with spacing
			// 0.085, a 0.02 gap is scaled by 2.125 to 0.0425.
			if (dist < waypointSpacing * .5f) {
				offset *= waypointSpacing * .5f / dist;
			}

			//Stretch line to last touch?
			points.Add(lastPos + offset);
			colors.Add(gradV.OverrideAlpha(0));
		}

		// The tail extends the last segment by half its length, as the lead point does at the
		// start.
		Vector3 endOffset = ((Vector2)points[points.Count - 1] - (Vector2)points[points.Count - 2]) * .5f;
		points.Add(points[points.Count - 1] + endOffset);
		colors.Add(gradV.OverrideAlpha(0));

		line.SetColors(colors);

        // Counts from the oldest surviving waypoint: count 10, spacing 0.085, scale 1 and width
        // 0.2 give 4.25.
        float offsetStatic = waypoints[0].count * (waypointSpacing / scale / width); //what number waypoint from spawning are we

        line.textureScale = scale;
        // The % applies only to the scroll term, so its magnitude stays below 1 before the static
        // offset is added.
        line.textureOffset = offsetStatic + -time * scrollSpeed % 1f;

		line.Draw3D();

		// Sorting is copied from this object's MeshRenderer to the line's once, on the first frame
		// drawn; the flag is set even if either renderer is missing.
		if(overrideSorting && !sortingOveridden)
		{
			OverrideSorting();
		}
	}

	void OverrideSorting()
    {
		var waypointMesh = GetComponent<MeshRenderer>();
		var lineMesh = line.rectTransform.GetComponent<MeshRenderer>();

		if (lineMesh && waypointMesh)
        {
			lineMesh.sortingLayerID = waypointMesh.sortingLayerID;
			lineMesh.sortingOrder = waypointMesh.sortingOrder;
        }

		sortingOveridden = true;
    }

	public void SetChainCount(int newChainCount) {
		chainCount = newChainCount;
		waypointCount = 0;
	}

	public void SetDrawing(bool drawing) {
		isBeingDrawn = drawing;

		if (isBeingDrawn) {
			// Seeding both positions at stroke start keeps the first velocity at zero.
			touchPosLast = touchPos = Singleton<GameManager>.Instance.cam.ScreenToWorldPoint(Input.mousePosition);
		}
        else
        {
			// The first waypoint stays orphaned only while it has no neighbour, so a stroke that
			// left a single waypoint discards the chain.
			if(waypoints.Count > 0 && waypoints[0].IsOrphaned())
            {
				Destroy();
            }
            else
            {
				// Strokes shorter than minUsefulWaypoints are kept but age four times faster.
				if (waypoints.Count < minUsefulWaypoints)
				{
					foreach (Waypoint w in waypoints)
					{
						w.SetFastAging(true);
					}
				}
			}
		}
	}

	public bool GetBeingDrawn() {
		return isBeingDrawn;
	}

	public Vector2 GetDrawingPos() {
		return touchPos;
	}

	public float GetDrawingVelocity() {
		return (touchPos - touchPosLast).magnitude;
	}

	public float GetDrawingDirection() {
		Vector2 direction = (touchPos - touchPosLast).normalized;
		// Moving straight up gives 90 and straight left gives 180; with no movement the direction
		// is zero and the result is 0.
		return Mathf.Rad2Deg * Mathf.Atan2(direction.y, direction.x);
	}

	public void WaypointRemoved(Waypoint w) {
		// Called by each waypoint on despawn; removing the last one despawns the chain.
		waypoints.Remove(w);

		if (waypoints.Count == 0) {
			Destroy();
		}
	}
}
