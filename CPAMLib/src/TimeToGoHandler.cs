/*
 * Delegate type for handlers of a time-to-go event with TimeToGoArgs.
 */
namespace CPAMLib
{
    public delegate void TimeToGoEventHandler(object sender, TimeToGoArgs e);

}
