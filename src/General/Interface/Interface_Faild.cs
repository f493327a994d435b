/*
 * Panel with no behaviour of its own beyond hiding itself on Awake.
 */
using MasterServerToolkit.MasterServer;
using Samples.Boss.ChangeScene;
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    public class Interface_Faild : Interface_Base
    {
        private void Awake()
        {
            Disable();
        }
    }
}
