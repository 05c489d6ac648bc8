using UnityEngine;

/// <summary>
/// The one instance of a component that the whole game shares. On first access it is looked up in
/// the scene, else created on a new gameObject named after the type, kept across scene loads.
/// </summary>
public static class Singleton<T> where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get
        {
            // Unity's == also treats a destroyed instance as null, so a new one is found or made.
            if (instance == null)
            {
                instance = Object.FindObjectOfType<T>();
                if (instance == null)
                {
                    GameObject holder = new GameObject(typeof(T).Name);
                    Object.DontDestroyOnLoad(holder);
                    instance = holder.AddComponent<T>();
                }
            }
            return instance;
        }
    }
}
