// Stand-in for MasterServerToolkit's SingletonBehaviour (MasterServerToolkit.Utils), for the game's code only.
using UnityEngine;

namespace MasterServerToolkit.Utils
{
    /// <summary>The first live instance of T becomes Instance in its Awake.</summary>
    public class SingletonBehaviour<T> : MonoBehaviour where T : SingletonBehaviour<T>
    {
        public static T Instance { get; private set; }

        static SingletonBehaviour() => Stubs.Engine.OnReset += () => Instance = null;

        protected virtual void Awake()
        {
            if (Instance == null) Instance = (T)this;
        }

        protected virtual void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }
    }
}
