/*
 * Creates the native FMOD system object and wraps its raw pointer in a managed System instance.
 */
using System;
using System.Runtime.InteropServices;
namespace FMOD
{
    public class Factory
    {
        [DllImport (VERSION.dll)] private static extern RESULT FMOD_System_Create(ref IntPtr system);
        public static RESULT System_Create(ref System system)
        {
            RESULT       result = RESULT.OK;
            IntPtr      rawptr = new IntPtr();
            System      obj    = null;

            result = FMOD_System_Create(ref rawptr);
            // On failure the error code is returned and the caller's system reference is left
            // unchanged.
            if (result != RESULT.OK)
            {
                return result;
            }

            obj = new System();
            obj.setRaw(rawptr);
            system = obj;

            return result;
        }
    }
}
