using UnityEngine;

namespace Single
{
    // The one component of T in the scene, created on a new object when there is none.
    public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
    {
        public static T instance
        {
            get
            {
                T found = FindObjectOfType<T>();
                return found != null ? found : new GameObject(typeof(T).Name).AddComponent<T>();
            }
        }

        public virtual void Initialize()
        {
            Debug.Log(string.Format("[{0}] Initialize", typeof(T).Name));
        }

        public virtual void Release()
        {
            Debug.Log(string.Format("[{0}] Release", typeof(T).Name));
        }

        protected void SingletonRelease()
        {
            Release();
        }
    }
}
