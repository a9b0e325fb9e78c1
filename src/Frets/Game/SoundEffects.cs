using System;
using System.Collections.Generic;
using System.IO;
using FmodEx;

namespace Frets.Game
{
	// Manage random sound effects
	
	class SoundEffects
	{
		readonly Fmod SoundSystem;
		
		readonly SoundEffect crunch;
		readonly SoundEffect mistake;
		readonly SoundEffect menuIn;
		readonly SoundEffect menuOut;

		public SoundEffect Crunch { get { return crunch; } }
		public SoundEffect Mistake { get { return mistake; } }
		public SoundEffect MenuIn { get { return menuIn; } }
		public SoundEffect MenuOut { get { return menuOut; } }
		
		public SoundEffects(Fmod soundSystem, string baseDirectory)
		{
			SoundSystem = soundSystem;
			
			crunch = new SoundEffect(SoundSystem, baseDirectory, "crunch");
			mistake = new SoundEffect(SoundSystem, baseDirectory, "fiba");
			menuIn = new SoundEffect(SoundSystem, baseDirectory, "in");
			menuOut = new SoundEffect(SoundSystem, baseDirectory, "out");
		}

		// Indivual sound effect with multiple possible sounds
		public class SoundEffect
		{
			readonly Fmod.Sound[] AllSounds;
			int LastPlayedSound = 0;
			
			readonly Fmod SoundSystem;

			public SoundEffect(Fmod soundSystem, string baseDirectory, string effectName)
			{
				SoundSystem = soundSystem;
				
				List<Fmod.Sound> allSounds = new List<Fmod.Sound>();

				for (int i = 0; i < Int32.MaxValue; i++) // As many as we can find :O)
				{
					// If we're on the first file, don't use a number at the end of the filename
					string filenameToCheck = Path.Combine(baseDirectory,
						String.Format("{0}{1}.ogg", effectName, i == 0 ? "" : i.ToString()));
					
					if (File.Exists(filenameToCheck))
					{
						allSounds.Add(new Fmod.Sound(SoundSystem, filenameToCheck, true));
					} else {
						if (i == 0)
							continue; // Skip to "effectName1"

						break; // No more possible files
					}
				}

				AllSounds = allSounds.ToArray();

				if (AllSounds.Length == 0)
					throw new ArgumentException("Could not find any effects named " + effectName + ".");
			}

			// Play this effect once
			public void Play()
			{
				AllSounds[LastPlayedSound++].Play();
				LastPlayedSound %= AllSounds.Length;
			}
		}
	}
}
