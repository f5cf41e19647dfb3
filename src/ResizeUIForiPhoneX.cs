/*
 * Insets this object's RectTransform by percentage padding on Start. It uses the iPhone X or tall
 * Android values when the matching flag is forced, and otherwise picks by platform and screen
 * aspect. iPhone builds without a forced flag keep their anchors untouched. Other platforms get
 * zero padding, except Android when its width/height ratio falls below idealAspect.
 */
using UnityEngine;

public class ResizeUIForiPhoneX : MonoBehaviour
{
    public bool forceiPhoneXDispaly;
    public bool forceTallAndroidDispaly;
    [Header("iPhone X Screen Padding Percentages")]
    public float Xsides = 6f;
    public float Xtop = 2f;
    public float Xbottom = 8f;
    [Header("Extremely tall android device padding percentages")]
    public float Asides = 6f;
    public float Atop = 2f;
    public float Abottom = 8f;
    private float idealAspect = 0.5597015f;

    void Start()
    {
        Refresh();
    }

    private void Refresh()
    {
        // When both flags are forced, the iPhone X values are used.
        if (forceiPhoneXDispaly)
            SetPaddingiPhoneX();
        else if (forceTallAndroidDispaly)
            SetPaddingTallAndroid();
        else
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
                return;

            // add Padding for an extremely tall Android 
            if (Application.platform == RuntimePlatform.Android)
            {
                // The float cast avoids integer division of the two screen dimensions.
                float aspect = (float)Screen.width / Screen.height;
                if (aspect < idealAspect)
                {
                    SetPaddingTallAndroid();
                }
                else
                {
                    SetPaddingNone();
                }
            }
            else SetPaddingNone();
        }
    }

    private void SetPaddingNone()
    {
        SetPadding(0f, 0f, 0f);
    }

    private void SetPaddingiPhoneX()
    {
        SetPadding(Xsides, Xtop, Xbottom);
    }

    private void SetPaddingTallAndroid()
    {
        SetPadding(Asides, Atop, Abottom);
    }

    private void SetPadding(float sides, float top, float bottom)
    {
        RectTransform tf = GetComponent<RectTransform>();
        // Percentages become anchor fractions; for example, sides 6, top 2 and bottom 8 give
        // anchorMin (0.06, 0.08) and anchorMax (0.94, 0.98).
        tf.anchorMin = new Vector2(sides / 100f, bottom / 100f);
        tf.anchorMax = new Vector2(1f - (sides / 100f), 1f - (top / 100f));
    }

}
