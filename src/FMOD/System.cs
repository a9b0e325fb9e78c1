/*
 * Wraps the raw pointers of the native FMOD system, sound and channel objects. Each call returns
 * the native result code; on failure the caller's references are left unchanged.
 */
using System;
using System.Runtime.InteropServices;
namespace FMOD
{
    /// <summary>
    /// Holds the native system handle in systemraw, which stays IntPtr.Zero until setRaw stores
    /// one. Each method hands it to the matching native function and returns that function's result
    /// code as it is.
    /// </summary>
    public class System
    {
        private IntPtr systemraw;

        [DllImport (VERSION.dll)] private static extern RESULT FMOD_System_Init(IntPtr system, int maxchannels, INITFLAGS flags, IntPtr extradriverdata);
        public RESULT init(int maxchannels, INITFLAGS flags, IntPtr extradriverdata)
        {
            return FMOD_System_Init(systemraw, maxchannels, flags, extradriverdata);
        }

        [DllImport (VERSION.dll)] private static extern RESULT FMOD_System_CreateSound(IntPtr system, string name_or_data, MODE mode, IntPtr exinfo, ref IntPtr sound);
        /// <summary>
        /// The native call writes the new handle into the local soundraw. Only when it returns OK
        /// is a new Sound made around that handle and put into the caller's reference, so every
        /// success gives a fresh Sound object. No extra create info is passed.
        /// </summary>
        public RESULT createSound(string name, MODE mode, ref Sound sound)
        {
            IntPtr      soundraw = new IntPtr();
            RESULT      result   = FMOD_System_CreateSound(systemraw, name, mode, IntPtr.Zero, ref soundraw);
            if (result != RESULT.OK)
            {
                return result;
            }

            sound = new Sound();
            sound.setRaw(soundraw);
            return result;
        }

        /// <summary>
        /// The sound's handle is read first, so a null sound throws NullReferenceException before
        /// any native call. As in createSound, a new Channel wraps the handle the native call
        /// writes, and the caller's channel is replaced only on OK. With paused set, the sound
        /// starts paused on that channel.
        /// </summary>
        [DllImport (VERSION.dll)] private static extern RESULT FMOD_System_PlaySound(IntPtr system, CHANNELINDEX channelid, IntPtr sound, bool paused, ref IntPtr channel);
        public RESULT playSound(CHANNELINDEX channelid, Sound sound, bool paused, ref Channel channel)
        {
            IntPtr      channelraw = new IntPtr();
            RESULT      result     = FMOD_System_PlaySound(systemraw, channelid, sound.getRaw(), paused, ref channelraw);
            if (result != RESULT.OK)
            {
                return result;
            }

            channel = new Channel();
            channel.setRaw(channelraw);
            return result;
        }

        public void setRaw(IntPtr system)
        {
            systemraw = system;
        }
    }

    /// <summary>
    /// Carries a native sound handle from createSound, which sets it, to playSound, which reads it.
    /// </summary>
    public class Sound
    {
        private IntPtr soundraw;

        public void setRaw(IntPtr sound)
        {
            soundraw = sound;
        }
        public IntPtr getRaw()
        {
            return soundraw;
        }
    }

    /// <summary>
    /// Each method passes channelraw, set by playSound through setRaw, to its native function and
    /// returns the result code. getMute and getPosition write their output through the ref
    /// argument.
    /// </summary>
    public class Channel
    {
        private IntPtr channelraw;

        [DllImport (VERSION.dll)] private static extern RESULT FMOD_Channel_SetPaused(IntPtr channel, bool paused);
        public RESULT setPaused(bool paused)
        {
            return FMOD_Channel_SetPaused(channelraw, paused);
        }

        [DllImport (VERSION.dll)] private static extern RESULT FMOD_Channel_SetMute(IntPtr channel, bool mute);
        public RESULT setMute(bool mute)
        {
            return FMOD_Channel_SetMute(channelraw, mute);
        }

        [DllImport (VERSION.dll)] private static extern RESULT FMOD_Channel_GetMute(IntPtr channel, ref bool mute);
        public RESULT getMute(ref bool mute)
        {
            return FMOD_Channel_GetMute(channelraw, ref mute);
        }

        /// <summary>
        /// TIMEUNIT.MS, the only unit defined here, asks for the position in milliseconds.
        /// </summary>
        [DllImport (VERSION.dll)] private static extern RESULT FMOD_Channel_GetPosition(IntPtr channel, ref uint position, TIMEUNIT postype);
        public RESULT getPosition(ref uint position, TIMEUNIT postype)
        {
            return FMOD_Channel_GetPosition(channelraw, ref position, postype);
        }

        public void setRaw(IntPtr channel)
        {
            channelraw = channel;
        }
    }
}
