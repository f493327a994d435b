using System;

namespace General.Interface
{
    /// <summary>
    /// A button that tells when the pointer enters and leaves it.
    /// </summary>
    public interface IHoverScaleEffect
    {
        event Action OnPointerEnterEvent;
        event Action OnPointerExitEvent;
    }
}
