/*
 * Opens the configured URL through the platform when Open is called, unless the URL is null.
 */
using UnityEngine;

public class OpenURL : MonoBehaviour
{
    public string URL;
    public void Open()
    {
        if (URL != null)
            Application.OpenURL(URL);
    }
}
