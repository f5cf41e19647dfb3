using UnityEngine;

/// <summary>
/// Base for the one-per-scene managers: Instance finds the live T on first use, and again once the
/// one it had was destroyed.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
            }
            return instance;
        }
    }
}
