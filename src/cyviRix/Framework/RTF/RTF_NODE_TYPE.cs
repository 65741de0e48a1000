/*
 * Kinds of RTF node, numbered explicitly from ROOT at zero to NONE at five.
 */
namespace cyviRix.Framework.RTF
{
    public enum RTF_NODE_TYPE
    {
        ROOT    = 0,
        KEYWORD = 1,
        CONTROL = 2,
        TEXT    = 3,
        GROUP   = 4,
        NONE    = 5,
    }
}
