/*
 * Mobile input panel whose Enable passes through to the base only when Mobile is true. Start hides
 * the panel and clears Mobile, and IsMobileDevice sets Mobile to false and returns false.
 */
using UnityEngine;

namespace General.Interface
{
    public class Interface_MobileInput : Interface_Base
    {
        [SerializeField] private bool _testInIspector = false;
        public bool Mobile { get; private set; }
        private void Start()
        {
            Disable();
            Mobile = false;
        }
        
        public override void Enable()
        {
            if (Mobile)
            {
                base.Enable();
            }
        }

        public override void Disable()
        {
            base.Disable();
        }
        
        public bool IsMobileDevice()
        {
            Mobile = false;
            return false;
        }
    }
}
