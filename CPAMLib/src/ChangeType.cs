/*
 * Labels a change as none, up, down, changed or new.
 */
namespace CPAMLib
{
    public enum ChangeType
    {
        None,
        Up,
        Down,
        Changed,
        New
    }
}
