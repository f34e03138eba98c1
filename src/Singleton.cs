using UnityEngine;

/// <summary>
/// The scene's one T; when the scene has none, one is made on a new GameObject.
/// </summary>
public static class Singleton<T> where T : MonoBehaviour
{
    private static T m_instance;

    public static T Instance
    {
        get
        {
            // A destroyed instance compares equal to null, so a new scene gets a fresh one.
            if (m_instance == null)
            {
                var found = Object.FindObjectsOfType<T>();
                m_instance = found.Length > 0 ? found[0] : new GameObject(typeof(T).Name).AddComponent<T>();
            }
            return m_instance;
        }
    }
}
