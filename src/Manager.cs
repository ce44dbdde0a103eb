/*
 * Generic singleton base: the first instance to wake survives scene loads and later ones are
 * destroyed. Reading instance with none present creates a new GameObject carrying T.
 */
using UnityEngine;

public class Manager<T> : MonoBehaviour where T : Component {

	private static T _instance;

	public static T instance {
		get {
			if (_instance == null) {
				_instance = new GameObject().AddComponent<T>();
			}

			return _instance;
		}
	}

	void Awake() {
		DontDestroyOnLoad(gameObject);

		if (_instance != null && _instance != this) {
			Destroy(gameObject);
		}
		else if (_instance == null) {
			_instance = this as T;
		}
	}
}
