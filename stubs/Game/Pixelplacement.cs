// Stand-in for Pixelplacement's Singleton, as the game uses it: X.Instance and Singleton<X>.Instance answer
// the live instance, made on its own GameObject when there is none.
using UnityEngine;

namespace Pixelplacement
{
    public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null || _instance.destroyed)
                    _instance = FindObjectOfType<T>() ?? new GameObject(typeof(T).Name).AddComponent<T>();
                return _instance;
            }
        }
    }
}
