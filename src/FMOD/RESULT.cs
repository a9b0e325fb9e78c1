/*
 * Holds the result codes and flags of the native FMOD Ex calls that the System, Sound and Channel
 * classes make.
 */
using System;
namespace FMOD
{
    public enum RESULT
    {
        OK = 0,
        ERR_FILE_NOTFOUND = 23,
    }
    public enum INITFLAGS : uint
    {
        NORMAL = 0x00000000,
    }
    [Flags]
    public enum MODE : uint
    {
        DEFAULT = 0x00000000,
        CREATESTREAM = 0x00000080,
    }
    public enum CHANNELINDEX
    {
        FREE = -1,
    }
    public enum TIMEUNIT : uint
    {
        MS = 0x00000001,
    }
}
