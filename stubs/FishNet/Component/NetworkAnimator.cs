// Stand-in for FishNet's NetworkAnimator (FishNet.Component.Animating), for the game's code only.
using FishNet.Object;
using UnityEngine;

namespace FishNet.Component.Animating
{
    /// <summary>Wraps the Animator it drives; one shared world, so nothing needs sending.</summary>
    public class NetworkAnimator : NetworkBehaviour
    {
        [SerializeField] private Animator _animator;

        public Animator Animator => _animator != null ? _animator : _animator = GetComponent<Animator>();

        public void SetTrigger(string name) => Animator.SetTrigger(name);
    }
}
