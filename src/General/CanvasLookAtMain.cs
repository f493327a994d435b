/*
 * Keeps a canvas facing the main camera with two endless coroutines from Start: Init re-reads
 * Camera.main every 0.05 seconds while none is cached, and LookAt waits for a camera, then re-aims
 * the canvas at that interval.
 */
using System.Collections;
using UnityEngine;

namespace General
{
    public class CanvasLookAtMain : MonoBehaviour
    {
        [SerializeField] Canvas _canvas;

        WaitForSeconds _timeWait = new WaitForSeconds(0.05f);

        Camera Camera;

        IEnumerator LookAt()
        {
            while (true)
            {
                // Without a camera the loop pauses here instead of throwing.
                yield return new WaitUntil(() => Camera != null);

                _canvas.transform.LookAt(Camera.transform.position);

                yield return _timeWait;
            }
        }

        IEnumerator Init()
        {
            while (true)
            {
                if(Camera == null)
                {
                    Camera = Camera.main;
                }

                yield return _timeWait;
            }
        }

        private void Start()
        {
            Camera = Camera.main;

            StartCoroutine(Init());

            StartCoroutine(LookAt());
        }
    }
}
