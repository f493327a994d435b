using System;

namespace General.Interface
{
    /// <summary>
    /// A button that grows while the pointer is over it and tells when the pointer enters and
    /// leaves.
    /// </summary>
    public interface IHoverScaleEffect
    {
        event Action OnPointerEnterEvent;
        event Action OnPointerExitEvent;
    }
}
