using UnityEngine;

namespace General
{
    public class DontDestroyOnLoad : MonoBehaviour
    {
        public static DontDestroyOnLoad Instance;

        /// <summary>
        /// Keeps only the first instance alive across scene loads; copies arriving with a reloaded
        /// scene destroy their GameObject.
        /// </summary>
        private void Awake()
        {
            // Проверка на уже существующий экземпляр
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject); // Удаляем дубликат, если он уже существует
            }
            else
            {
                Instance = this;
                DontDestroyOnLoad(gameObject); // Запретить уничтожение при смене сцен
            }
        }
    }
    }
