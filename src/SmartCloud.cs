/*
 * Gives each cloud a random scale, rotation, parallax depth, colour and sprite at start. When
 * linkValues is on, one random number drives all four values, so a larger cloud is also deeper and
 * more faded.
 */
using System.Collections.Generic;
using UnityEngine;

public class SmartCloud : MonoBehaviour
{
	[Header("Scale")]
	public float scaleMin = 1f;
	public float scaleMax = 3f;
	private float scale;

	[Header("Rotation")]
	public float rotMax = 90f;
	private float rot;

	[Header("Depth")]
	public float depthMin = 1f;
	public float depthMax = 3f;
	private float depth;

	[Header("Color")]
	public Color colFull;
	public Color colFaded;
	private Color col;

	public List<Sprite> cloudSprites = new List<Sprite>();

    [Header("Link all values logically?")]
    public bool linkValues = true;

	private void Start()
	{
		Randomize();
		Apply();
	}

	private void Randomize()
	{
		// With the defaults and values linked, f = 0.5 gives scale 2, rotation 0 and depth 2, with
		// a colour halfway between full and faded.
		float f = Random.value;
		scale = Mathf.Lerp(scaleMin, scaleMax, f);

        if (!linkValues)
            f = Random.value;

		rot = Mathf.Lerp(-rotMax, rotMax, f);

        if (!linkValues)
            f = Random.value;

		depth = Mathf.Lerp(depthMin, depthMax, f);

        if (!linkValues)
            f = Random.value;

		col = Color.Lerp(colFull, colFaded, f);
	}

	private void Apply()
	{

        transform.rotation = Quaternion.Euler(0f, 0f, rot);
		transform.localScale = new Vector3(scale, scale, 1f);



		// Depth is applied only when a FauxParallax component is present, and the sprite and
		// colour only when a SpriteRenderer is.
		FauxParallax fp = GetComponent<FauxParallax>();
		if (fp != null)
			fp.depth = depth;


		SpriteRenderer rend = GetComponent<SpriteRenderer>();
		if (rend != null)
		{
			rend.sprite = cloudSprites[Random.Range(0, cloudSprites.Count)];
			rend.color = col;
		}
	}
}
