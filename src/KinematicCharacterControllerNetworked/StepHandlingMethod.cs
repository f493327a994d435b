/*
 * Names three step-handling choices, None, Standard and Extra, with no behaviour attached here.
 */
namespace KinematicCharacterControllerNetworked
{
    public enum StepHandlingMethod
    {
        None,
        Standard,
        Extra
    }
}
