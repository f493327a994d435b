/*
 * Singleton pool that reuses inactive clones of prefabs, matching them by the name Unity gives a
 * clone. Get scans for a free clone, otherwise instantiates a new one while under the optional
 * size cap; the Return methods only deactivate objects, which makes them available to Get again.
 * Disabling the pool destroys every object it created.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace General
{
public class ObjectPool : MonoBehaviour
{
    public static ObjectPool Instance { get; private set; }
    [SerializeField] int _poolSizeMax;
    [SerializeField] bool _isPoolHaveMaxSize = true;
    int _poolSizeMaxValue;
    bool _poolHasMaxSize;
    List<GameObject> _poolObjects = new List<GameObject>();

    private void Awake()
    {
        // A second pool destroys its own GameObject, so Instance keeps pointing at the first.
        if (Instance == null)
        {
            Instance = this;
            Initialize();
        }
        else
        {
            Destroy(gameObject);
        }
    }
    private void Initialize()
    {
        _poolSizeMaxValue = _poolSizeMax;
        _poolHasMaxSize = _isPoolHaveMaxSize;
    }
    private void OnDisable()
    {
        foreach (GameObject obj in _poolObjects)
        {
            Destroy(obj);
        }

        _poolObjects.Clear();
    }

    public GameObject Get(GameObject obj, Vector3 globalPosition = default, Quaternion globalRotation = default)
    {
        if (obj == null)
        {
            Debug.LogError("Pool get null"); return null;
        }

        for (int i = 0; i < _poolObjects.Count; i++)
        {
            // Destroyed entries compare equal to null and are removed; i-- keeps the next entry
            // from being skipped.
            if (_poolObjects[i] == null)
            {
                _poolObjects.RemoveAt(i); i--;
            }
            else if (obj.name + "(Clone)" == _poolObjects[i].name)
            {
                // Instantiate names a clone as the prefab name plus "(Clone)", so a clone renamed
                // elsewhere never matches; the first inactive match is reused and moved to the
                // given pose.
                if (!_poolObjects[i].activeSelf)
                {
                    _poolObjects[i].SetActive(true);

                    _poolObjects[i].transform.position = globalPosition;
                    _poolObjects[i].transform.rotation = globalRotation;

                    return _poolObjects[i];
                }
            }
        }

        // The cap counts every pooled object of all prefabs, active or not, e.g. with a cap of 20
        // and 20 entries Get logs a warning and returns null.
        if (_poolHasMaxSize && _poolObjects.Count < _poolSizeMaxValue)
        {
            GameObject objClond = GameObject.Instantiate(obj, globalPosition, globalRotation);

            _poolObjects.Add(objClond);

            return objClond;
        }
        else if (_poolHasMaxSize && _poolObjects.Count >= _poolSizeMaxValue)
        {
            Debug.LogWarning("Pool size is max!");

            return null;
        }
        else if (!_poolHasMaxSize)
        {
            GameObject objClond = GameObject.Instantiate(obj, globalPosition, globalRotation);

            _poolObjects.Add(objClond);

            return objClond;
        }

        return null;
    }

    public void Return(GameObject obj)
    {
        if (obj != null)
        {
            obj.SetActive(false);
        }
    }

    public void Return(GameObject obj, Rigidbody rb)
    {
        if (obj != null && rb != null)
        {
            // Zeroing velocities stops a reused object from resuming its old motion.
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;

            obj.SetActive(false);
        }
    }

    public void Return(GameObject obj, float time, Action onBeforeReturn = null, Action onReturn = null)
    {
        if (obj != null)
        {
            // After time seconds, runs onBeforeReturn, deactivates the object, then runs onReturn,
            // in that order.
            MasterServerToolkit.Networking.MstTimer.WaitForSeconds(time, () =>
            {
                onBeforeReturn?.Invoke();
                Return(obj);
                onReturn?.Invoke();
            });
        }
    }

    public void ReturnWithParent(GameObject obj, Transform parent)
    {
        if (obj != null)
        {
            obj.transform.SetParent(parent);
            obj.SetActive(false);
        }
    }

    public void ReturnAll()
    {
        // Objects stay in the list, so later Get calls can reuse them.
        for (int i = 0; i < _poolObjects.Count; i++)
        {
            if (_poolObjects[i] != null)
            {
                _poolObjects[i].SetActive(false);
            }
        }
    }
}
}
