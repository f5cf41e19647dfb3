/*
 * Scrolls a material texture by moving its offset each frame at a set speed per axis.
 */
using UnityEngine;
 
public class TextureScroller : MonoBehaviour
{
    public float scrollSpeedX;
    public float scrollSpeedY;
    public string texName = "_MainTex";
 
    private Material mat;
    private Vector2 offset;
 
    private void Start()
    {
        // The renderer's own material instance is used, so other objects sharing the material do
        // not scroll.
        mat = GetComponent<Renderer>().material;
        offset = mat.GetTextureOffset(texName);
    }
 
    private void Update()
    {
        // The remainder by 1 keeps the offset below 1 in size, so the value does not grow without
        // end.
        offset = new Vector2((offset.x + (Time.deltaTime * scrollSpeedX)) % 1, (offset.y + (Time.deltaTime * scrollSpeedY)) % 1);
        mat.SetTextureOffset(texName, offset);
    }
}
