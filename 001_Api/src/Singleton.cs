using UnityEngine;

/// <summary>
/// Base of the game's one-of-a-kind components. The instance is looked up on first use rather
/// than registered in Awake, because subclasses declare Awake methods of their own.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    /// <summary>
    /// The active instance, or null when there is none.
    /// </summary>
    public static T I
    {
        get
        {
            if (instance == null)
                instance = FindObjectOfType<T>();
            return instance;
        }
    }

    /// <summary>
    /// The instance, created on a new game object when there is none.
    /// </summary>
    public static T AutoInstance
    {
        get
        {
            if (I == null)
                instance = new GameObject(typeof(T).Name).AddComponent<T>();
            return instance;
        }
    }

    public static bool CheckInstance()
    {
        return I != null;
    }

    /// <summary>
    /// Registers an instance that the lookup cannot find, e.g. one on an inactive object.
    /// </summary>
    public static void SetInstance(T value)
    {
        instance = value;
    }
}
