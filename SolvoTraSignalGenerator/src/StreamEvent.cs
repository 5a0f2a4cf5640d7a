/*
 * Delegate type for notifications that pass along the SignalGenerator that raised them.
 */
namespace SolvoTra.SignalGenerator
{
    public delegate void StreamEvent(SignalGenerator Sender);
}
