/*
 * Creates one native FMOD system and sets it up for 32 channels. Each nested Sound then loads a
 * file through that system, plays it and keeps the channel it got. Every native result goes
 * through Check, which turns anything but OK into an InvalidOperationException naming the call
 * and, for sound calls, the file.
 */
using System;
using FMOD;

namespace FmodEx
{
	// The game's sound system over the FMOD Ex bindings; a failed call throws
	
	public class Fmod
	{
		readonly FMOD.System system;
		
		public Fmod()
		{
			Check(Factory.System_Create(ref system), "System_Create", null);
			Check(system.init(32, INITFLAGS.NORMAL, IntPtr.Zero), "System.init", null);
		}

		/// <summary>
		/// For example, createSound of song.ogg returning ERR_FILE_NOTFOUND gives "FMOD
		/// System.createSound of song.ogg failed: ERR_FILE_NOTFOUND". A null filename drops the "
		/// of" part.
		/// </summary>
		static void Check(RESULT result, string call, string filename)
		{
			if (result != RESULT.OK)
				throw new InvalidOperationException(String.Format("FMOD {0}{1} failed: {2}", call,
					filename == null ? "" : " of " + filename, result));
		}

		// A sound file, and the channel it last started playing on
		public class Sound
		{
			readonly Fmod SoundSystem;
			readonly string Filename;
			readonly FMOD.Sound sound;
			/// <summary>
			/// Null until Play succeeds, so Paused, IsMuted, Mute and Position throw
			/// NullReferenceException before then. Each Play replaces it with the newest channel.
			/// </summary>
			FMOD.Channel channel;

			public Sound(Fmod soundSystem, string filename, bool stream)
			{
				SoundSystem = soundSystem;
				Filename = filename;
				Check(SoundSystem.system.createSound(filename, stream ? MODE.CREATESTREAM : MODE.DEFAULT, ref sound), "System.createSound", Filename);
			}

			public void Play()
			{
				Play(false);
			}

			public void Play(bool paused)
			{
				Check(SoundSystem.system.playSound(CHANNELINDEX.FREE, sound, paused, ref channel), "System.playSound", Filename);
			}

			public bool Paused
			{
				set { Check(channel.setPaused(value), "Channel.setPaused", Filename); }
			}

			public bool IsMuted
			{
				get
				{
					bool mute = false;
					Check(channel.getMute(ref mute), "Channel.getMute", Filename);
					return mute;
				}
			}

			public void Mute(bool mute)
			{
				Check(channel.setMute(mute), "Channel.setMute", Filename);
			}

			// Time played on the channel
			public TimeSpan Position
			{
				get
				{
					uint milliseconds = 0;
					Check(channel.getPosition(ref milliseconds, TIMEUNIT.MS), "Channel.getPosition", Filename);
					return TimeSpan.FromMilliseconds(milliseconds);
				}
			}
		}
	}
}
