/*
 * Spins the object about its local down axis at rotationSpeed degrees per second.
 */
using UnityEngine;

namespace LorvoTo
{
    public class Rotater : MonoBehaviour
    {
        public float rotationSpeed = 0f;
        void Update()
        {
            transform.Rotate(Vector3.down * rotationSpeed * Time.deltaTime);
        }
    }
}
