/*
 * Moves the left and right arm IK target transforms under new parents, using the root bone when a
 * parent is null, and snaps each target onto its parent's origin.
 */
using System;
using UnityEngine;

namespace Game.Enemy
{
    [Serializable]
    public class ArmIKHelper
    {
        [SerializeField] private Transform _pointLeftArm;
        [SerializeField] private Transform _pointRightArm;
        [SerializeField] private Transform _rootBone;

        public void SetNew(Transform newParentLeft, Transform newParentRight)
        {
            Set(_pointLeftArm, newParentLeft);
            Set(_pointRightArm, newParentRight);
        }
        
        private void Set(Transform point, Transform newParent)
        {
            point.SetParent(newParent);
            
            if (newParent == null)
            {
                point.SetParent(_rootBone);
            }
            
            // Zeroing the local pose makes the target sit exactly on its parent's origin.
            point.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
        }
    }
}
