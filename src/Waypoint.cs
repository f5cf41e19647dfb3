/*
 * A pooled marker on a drawn path that ages away on its own. Each frame it loses life and despawns
 * through the pool at zero, four times faster under fast aging. A WaypointChain links it in with
 * InitFromParentChain and the two facing setters. On despawn it tells that chain and GameManager
 * so both drop it, then marks its counts as -1.
 */
using UnityEngine;
using EZ_Pooling;

[SelectionBase]
public class Waypoint : MonoBehaviour {

	private Vector2 _cachedPos;
	private Vector2 facing;

	[HideInInspector]
	public bool age = true;
	private bool ageFaster;
	[Header("Age stuff")]
	public float lifeMax = 3f;
	private float _life;
	private float _lifeNormalised = 1f;
	/// <summary>
	/// Index within its chain, taken from InitFromParentChain; it is -1 before that and after
	/// despawn.
	/// </summary>
	private int _count = -1;
	private int _reverseCount = -1; //inverted index (count down)
	private int _chainCount = -1;
	private WaypointChain parentChain;
	private bool phantom;
	/// <summary>
	/// True until a neighbour links it through either facing setter.
	/// </summary>
	private bool orphaned;
	private Waypoint next;

	public Vector2 cachedPos { get { return _cachedPos; } }
	public int count { get { return _count; } }
	public int reverseCount { get { return _reverseCount; } }
	public int chainCount { get { return _chainCount; } }
	public float life { get { return _life; } }
	public float lifeNormalised { get { return _lifeNormalised; } }

	private void Awake() {
		// Runs the spawn reset for a freshly created instance too.
		OnSpawned();
    }

	private void OnSpawned() {
		//reset everything
		age = true;
		ageFaster = false;
		// Position is read once here, so moving the object later leaves cachedPos unchanged.
		_cachedPos = transform.position;
		_life = lifeMax;
		_lifeNormalised = _life / lifeMax;
		parentChain = null;
		phantom = false;
		orphaned = true;
		next = null;
	}

	private void OnDespawned() {
		if (parentChain)
		{
			parentChain.WaypointRemoved(this);
		}

		Singleton<GameManager>.Instance.WaypointRemoved(this);

		//mark as busted..
		_chainCount = -1;
		_count = -1;
	}

	public void InitFromParentChain(WaypointChain chain) {
		parentChain = chain;
		_chainCount = chain.chainCount;
		_count = chain.waypointCount;
		phantom = false;
		orphaned = true;
	}

	void Update()
	{
		if (age)
		{
			// With lifeMax 3, normal aging lasts 3 seconds and fast aging 0.75 seconds of scaled
			// time.
			_life -= Time.deltaTime * (ageFaster ? 4f : 1f);
			_lifeNormalised = _life / lifeMax;

			if (_life <= 0f)
			{
				Destroy();
			}
		}
	}

	public void Destroy() {
		EZ_Pooling.EZ_PoolManager.Despawn(transform);
    }

	public void SetFacingToNext(Waypoint next) {
		// Only this setter records next, so the newest waypoint in a chain has none.
		facing = (next.transform.position - transform.position).normalized;
		orphaned = false;
		this.next = next;
	}

	public void SetFacingFromPrevious(Waypoint prev) {
		facing = (transform.position - prev.transform.position).normalized;
		orphaned = false;
	}

	public Vector2 GetFacing() {
		return facing;
	}

	public bool IsOrphaned() {
		return orphaned;
	}

	public bool IsPhantom()
    {
		return phantom;
	}

	public void SetPhantom(bool isPhantom) {
		phantom = isPhantom;
	}

	public void SetReverseCount(int v) {
		_reverseCount = v;
	}

	public void SetFastAging(bool b) {
		ageFaster = b;
	}

	public WaypointChain GetParentChain() {
		return parentChain;
	}

	public Waypoint GetNextInChain()
    {
		return next;
    }
}
