/*
 * Gives a MonoBehaviour subclass one shared instance: Instance returns the one already set, or
 * else finds one in the scene, or else creates a hidden GameObject carrying the component. Awake
 * keeps the first instance across scene loads and destroys the GameObject of any later copy.
 */
using UnityEngine;

public class SingeltonBase<T> : MonoBehaviour where T : Component
{
    static T _instance;
    public static T Instance
    {
        get {
            if (_instance == null){ //First, we check to see if we're the only instance in question.

                _instance = (T)FindObjectOfType(typeof(T));

                if (_instance == null){
                    GameObject singletonObject = new GameObject();
                    singletonObject.hideFlags = HideFlags.HideAndDontSave;
                    _instance = singletonObject.AddComponent(typeof(T)) as T;
                }
            }
            return _instance;
        }
    }

    public virtual void Awake()
    {
        DontDestroyOnLoad(this.gameObject);

        if (_instance == null)
        {
            _instance = this as T;
        }
        else if (_instance != this)
        {
            Destroy(this.gameObject);
        }
    }
}
