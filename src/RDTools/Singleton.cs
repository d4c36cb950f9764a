using UnityEngine;

// One component of type T that lives across scenes: found in the scene, or made on first use.
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	static T instance;

	public static T Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<T>();
				if (instance == null)
				{
					// Made only when the scene holds none. It is kept across scene loads.
					var go = new GameObject(typeof(T).Name);
					DontDestroyOnLoad(go);
					instance = go.AddComponent<T>();
				}
			}
			return instance;
		}
	}

	public virtual void Awake()
	{
		// The first instance to wake stays across scenes, and any later copy destroys its whole
		// GameObject.
		if (instance == null) instance = this as T;
		if (instance == this) DontDestroyOnLoad(gameObject);
		else Destroy(gameObject);
	}
}
