/*
 * Four message-box icon choices; Info, declared first, is the default value.
 */
namespace ZenreVio
{
    public enum AdvMessageBoxIcon
    {
        Info,
        Error,
        Warning,
        Question
    }
}
