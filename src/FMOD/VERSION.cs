/*
 * Holds constants for the native FMOD Ex bindings: the library file that the DllImport
 * declarations load, a version number, and reverb bit flags that can be combined with bitwise OR.
 */
namespace FMOD
{
    public class VERSION
    {
        public const int number = 263689;
        public const string dll = "fmodex.dll";
    }
    public class REVERB_FLAGS
    {
        public const uint DECAYTIMESCALE = 0x00000001;
        public const uint REFLECTIONSSCALE = 0x00000002;
        public const uint REFLECTIONSDELAYSCALE = 0x00000004;
        public const uint REVERBSCALE = 0x00000008;
        public const uint REVERBDELAYSCALE = 0x00000010;
        public const uint DECAYHFLIMIT = 0x00000020;
        public const uint ECHOTIMESCALE = 0x00000040;
        public const uint MODULATIONTIMESCALE = 0x00000080;
        /// <summary>
        /// Equals the six lowest flags combined (0x01 through 0x20), leaving ECHOTIMESCALE and
        /// MODULATIONTIMESCALE unset.
        /// </summary>
        public const uint DEFAULT = 0x0000003F;
    }
    public class REVERB_CHANNELFLAGS
    {
        public const uint DIRECTHFAUTO = 0x00000001;
        public const uint ROOMAUTO = 0x00000002;
        public const uint ROOMHFAUTO = 0x00000004;
        public const uint ENVIRONMENT0 = 0x00000008;
        public const uint ENVIRONMENT1 = 0x00000010;
        public const uint ENVIRONMENT2 = 0x00000020;
        /// <summary>
        /// Equals the four lowest flags combined, so ENVIRONMENT1 and ENVIRONMENT2 are unset by
        /// default.
        /// </summary>
        public const uint DEFAULT = 0x0000000F;
    }
    public class ADVANCEDSETTINGS
    {
        public int cbsize;
        public int maxMPEGcodecs;
        public int maxADPCMcodecs;
        public int maxXMAcodecs;
    }
}
