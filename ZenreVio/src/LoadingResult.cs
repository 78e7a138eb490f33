/*
 * Two loading outcomes: ActivationError is zero and so the default; DBConnectionError is one.
 */
using System.Windows.Forms;
using Timer = System.Timers.Timer;

namespace ZenreVio
{
    public enum LoadingResult
    {
        ActivationError,
        DBConnectionError
    }
}
