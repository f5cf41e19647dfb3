/*
 * Captures the current screen as PNG bytes into the shared static ScreenshotData for a bug report.
 * The coroutine must be run by a MonoBehaviour, and it warns when earlier data is about to be
 * replaced.
 */
using System.Collections;
using UnityEngine;

namespace SRDebugger.Internal
{
    public class BugReportScreenshotUtil
    {
        public static byte[] ScreenshotData = null;

        public static IEnumerator ScreenshotCaptureCo()
        {
            if (ScreenshotData != null)
            {
                Debug.LogWarning("[SRDebugger] Warning, overriding existing screenshot data.");
            }

            // ReadPixels copies from the rendered frame, so the capture waits until the current
            // frame has finished rendering.
            yield return new WaitForEndOfFrame();

            var texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
            texture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            texture.Apply();

            ScreenshotData = texture.EncodeToPNG();

            Object.Destroy(texture);
        }
    }
}
