/*
 * Kinds of RTF token, including EOF and separate group start and end markers.
 */
namespace cyviRix.Framework.RTF
{
    public enum TOKEN_TYPE
    {
        NONE        = 0,
        KEYWORD     = 1,
        CONTROL     = 2,
        TEXT        = 3,
        EOF         = 4,
        GROUP_START = 5,
        GROUP_END   = 6,
    }
}
