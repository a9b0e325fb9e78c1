/*
 * Reads a song folder's song.ini metadata, its notes.mid chart and its guitar and backing streams,
 * and turns the chart into timed fret events for one difficulty. The constructor only reads the
 * ini file. LoadNotes must run before AvailableDifficulties or Start, and LoadSound before Start,
 * Position or GuitarPlaying, because SongNotes and SongPlayer stay null until then. Start builds
 * the fret event array that GetExpectedFrets scans, then begins playback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using FmodEx;
using Frets.Parsers;
using Microsoft.Xna.Framework.Graphics;

namespace Frets.Game
{
	// Song class - indirectly manages Song.Player and Song.Notes
	
	class Song
	{
		readonly Fmod SoundSystem;
		readonly string BaseDirectory;
		Player SongPlayer;
		Notes SongNotes;
	
		/// <summary>
		/// Stays yellow unless song.ini gives a cassettecolor value that starts with #.
		/// </summary>
		private Color casetteColour = Color.Yellow;
		public Notes.DifficultyModes AvailableDifficulties { get { return SongNotes.AvailableModes; } }
		public Color CasetteColour { get { return casetteColour; } }
		
		/// <summary>
		/// These defaults remain when song.ini has no song section or lacks the key.
		/// </summary>
		private string name = "Untitled";
		private string artist = "Unknown Artist";
		public string Name { get { return name; } }
		public string Artist { get { return artist; } }
		
		// Current song time
		public TimeSpan Position { get { return SongPlayer.Position; } }
		
		// Load INI file
		public Song(Fmod soundSystem, string baseDirectory)
		{
			SoundSystem = soundSystem;
			BaseDirectory = baseDirectory;
			
			IniFile songIni = new IniFile(Path.Combine(BaseDirectory, "song.ini"));

			// Without a [song] section every field keeps its default; IniFile lowercases section
			// and key names, so these lookups use lowercase.
			if (!songIni.Sections.ContainsKey("song"))
				return;

			Dictionary<string, string> basicInformation = songIni.Sections["song"];
			if (basicInformation.ContainsKey("name"))
				name = basicInformation["name"];
			if (basicInformation.ContainsKey("artist"))
				artist = basicInformation["artist"];
			if (basicInformation.ContainsKey("cassettecolor"))
			{
				String casetteColour = basicInformation["cassettecolor"];
				if (casetteColour.StartsWith("#"))
				{
					// The hex digits after # are read as a 24-bit RGB value and each byte is taken
					// by shifting; for example #FF8000 gives 0xFF8000, so red 0xFF, green 0x80 and
					// blue 0x00, with full alpha. Digits that are not hex make Convert throw.
					int rgbColour = Convert.ToInt32(casetteColour.Substring(1), 16);
					this.casetteColour = new Color(
						(byte)(rgbColour >> (2 * 8)),
						(byte)(rgbColour >> (1 * 8)),
						(byte)(rgbColour),
						(byte)255);
				}
			}
		}

		// Get fret events for selected difficulty
		private Notes.FretEvent[] fretEvents;
		public Notes.FretEvent[] FretEvents { get { return fretEvents; } }
    
		// Get held frets for given song time
		public Notes.HeldFrets GetExpectedFrets(TimeSpan time)
		{
			// Linear scan that returns the frets of the first event whose inclusive window
			// StartTime..EndTime contains the time. It relies on Start having filled FretEvents.
			foreach (Notes.FretEvent fretEvent in FretEvents)
			{
				if (time >= fretEvent.StartTime && time <= fretEvent.EndTime)
					return fretEvent.Frets;
			}

			return Notes.HeldFrets.None;
		}

		// Load notes file
		public void LoadNotes()
		{
			SongNotes = new Notes(Path.Combine(BaseDirectory, "notes.mid"));
		}

		// Load sound
		public void LoadSound()
		{
			// Opens guitar.ogg and song.ogg from the song folder.
			SongPlayer = new Player(SoundSystem, BaseDirectory);
		}
    
		// Start the song
		public void Start(Notes.DifficultyModes difficulty)
		{
			// Fret events are fixed here for the chosen difficulty, which must be a single mode or
			// NoteIsValidForDifficulty throws.
			fretEvents = SongNotes.GetSongFretEvents(difficulty);
			SongPlayer.Play();
		}

		// Activate guitar track during a solo
		public bool GuitarPlaying
		{
			get { return SongPlayer.GuitarPlaying; }
			set { SongPlayer.GuitarPlaying = value; }
		}

		// Manages playing for a song
		class Player
		{
			readonly Fmod SoundSystem;
			readonly Fmod.Sound SoundGuitar;
			readonly Fmod.Sound SoundSong;
	
			// Load streams
			public Player(Fmod soundSystem, string songPath)
			{
				SoundSystem = soundSystem;

				SoundGuitar = new Fmod.Sound(SoundSystem, Path.Combine(songPath, "guitar.ogg"), true);
				SoundSong = new Fmod.Sound(SoundSystem, Path.Combine(songPath, "song.ogg"), true);
			}

			// Start playing
			public void Play()
			{
				// The Paused flags are cleared only after both sounds are started and the guitar
				// muted, so both streams are released together.
				SoundGuitar.Play(true);
				SoundSong.Play(true);
				
				// The guitar stream starts muted; setting GuitarPlaying to true unmutes it.
				GuitarPlaying = false;
				
				SoundGuitar.Paused = false;
				SoundSong.Paused = false;
			}

			// Activate guitar track during a solo
			public bool GuitarPlaying
			{
				get { return !SoundGuitar.IsMuted; }
				set { SoundGuitar.Mute(!value); }
			}
      
			// Current song time
			public TimeSpan Position
			{
				// Song time is read from the guitar stream.
				get { return SoundGuitar.Position; }
			}
		}

		// Manage tracking the notes of a song
		public class Notes
		{
			readonly StandardMidiFile MidiFile;
			readonly StandardMidiFile.Track MergedTrack;

			// Get combination of frets from a note
			public HeldFrets NoteToFret(MidiFretNote note)
			{
				switch (note)
				{
					case MidiFretNote.SupaeasyFret0:
					case MidiFretNote.EasyFret0:
					case MidiFretNote.MediumFret0:
					case MidiFretNote.AmazingFret0: return HeldFrets.Fret0;
					case MidiFretNote.SupaeasyFret1:
					case MidiFretNote.EasyFret1:
					case MidiFretNote.MediumFret1:
					case MidiFretNote.AmazingFret1: return HeldFrets.Fret1;
					case MidiFretNote.SupaeasyFret2:
					case MidiFretNote.EasyFret2:
					case MidiFretNote.MediumFret2:
					case MidiFretNote.AmazingFret2: return HeldFrets.Fret2;
					case MidiFretNote.SupaeasyFret3:
					case MidiFretNote.EasyFret3:
					case MidiFretNote.MediumFret3:
					case MidiFretNote.AmazingFret3: return HeldFrets.Fret3;
					case MidiFretNote.SupaeasyFret4:
					case MidiFretNote.EasyFret4:
					case MidiFretNote.MediumFret4:
					case MidiFretNote.AmazingFret4: return HeldFrets.Fret4;
				}

				return HeldFrets.None;
			}

			public bool NoteIsValidForDifficulty(MidiFretNote note, DifficultyModes difficulty)
			{
				switch (difficulty)
				{
					case DifficultyModes.Supaeasy:
						return (note >= MidiFretNote.SupaeasyFret0 && note <= MidiFretNote.SupaeasyFret4);

					case DifficultyModes.Easy:
						return (note >= MidiFretNote.EasyFret0 && note <= MidiFretNote.EasyFret4);

					case DifficultyModes.Medium:
						return (note >= MidiFretNote.MediumFret0 && note <= MidiFretNote.MediumFret4);

					case DifficultyModes.Amazing:
						return (note >= MidiFretNote.AmazingFret0 && note <= MidiFretNote.AmazingFret4);
				}

				// Combined or empty flags such as All or None match no case and end here.
				throw new ArgumentException("Difficulty must be a single difficulty level.");
			}

			// Get the available difficulties for the current notes
			public DifficultyModes AvailableModes
			{
				get
				{
					DifficultyModes availableModes = DifficultyModes.None;
					// Only NoteOn events are counted, and Data[0] holds the MIDI note number; for
					// example note 0x49 adds Easy. The four note ranges do not overlap, so each
					// note sets at most one flag.
					foreach (StandardMidiFile.Track.TrackEvent trackEvent in MergedTrack.Events)
					{
						if (trackEvent.Command.Type != StandardMidiFile.Track.TrackEvent.MidiCommand.CommandType.NoteOn)
							continue;

						int note = trackEvent.Command.Data[0];
						if (note >= (int)MidiFretNote.SupaeasyFret0 && note <= (int)MidiFretNote.SupaeasyFret4)
						{
							availableModes |= DifficultyModes.Supaeasy;
						} else if (note >= (int)MidiFretNote.EasyFret0 && note <= (int)MidiFretNote.EasyFret4) {
							availableModes |= DifficultyModes.Easy;
						} else if (note >= (int)MidiFretNote.MediumFret0 && note <= (int)MidiFretNote.MediumFret4) {
							availableModes |= DifficultyModes.Medium;
						}
						
						if (note >= (int)MidiFretNote.AmazingFret0 && note <= (int)MidiFretNote.AmazingFret4)
						{
							availableModes |= DifficultyModes.Amazing;
						}

						// The scan stops early once all four modes have been found.
						if (availableModes == DifficultyModes.All)
							break; // Everything is available
					}

					return availableModes;
				}
			}

			// Load and parse MIDI notes file
			public Notes(string midiFilename)
			{
				using (Stream fileStream = File.OpenRead(midiFilename))
				{
					MidiFile = new StandardMidiFile(fileStream);
				}

				MergedTrack = MidiFile.GetMergedTrack();
			}

			// Chart timings as a series of FretEvents
			public FretEvent[] GetSongFretEvents(DifficultyModes difficulty)
			{
				List<FretEvent> fretEvents = new List<FretEvent>();

				// Stays null until the first SetTempo meta event.
				int? microsecondsPerQuarter = null;
				// Despite its name, this holds the absolute time of the current event, summed from
				// every delta.
				TimeSpan tempoAdjust = TimeSpan.Zero;
				
				// Default note speed, adjusted by the song's tempo
				float noteSpeed = 20f;
				
				foreach (StandardMidiFile.Track.TrackEvent trackEvent in MergedTrack.Events)
				{
					TimeSpan time = trackEvent.ConvertToTimeSpan(trackEvent.DeltaTime, MidiFile.DeltaTimeTicksPerQuarter, microsecondsPerQuarter);

					tempoAdjust += time;
					
					switch (trackEvent.Command.Type)
					{
						case StandardMidiFile.Track.TrackEvent.MidiCommand.CommandType.MetaEvent:
							switch (trackEvent.Command.MetaType)
							{
								case StandardMidiFile.Track.TrackEvent.MidiCommand.MetaCommandType.SetTempo:
									// The tempo is three big-endian bytes of microseconds per
									// quarter note.
									microsecondsPerQuarter = trackEvent.Command.Data[2]
										+ (trackEvent.Command.Data[1] << 8)
										+ (trackEvent.Command.Data[0] << 16);
									// For example 500000 microseconds per quarter gives 18000000 /
									// 500000 = 36; before any tempo event the speed stays at 20.
									noteSpeed = 18000000f / microsecondsPerQuarter.Value;
									break;
							}
							break;
						
						case StandardMidiFile.Track.TrackEvent.MidiCommand.CommandType.NoteOff:
						case StandardMidiFile.Track.TrackEvent.MidiCommand.CommandType.NoteOn:
							MidiFretNote note = (MidiFretNote)trackEvent.Command.Data[0];

							// A NoteOn with velocity 0 counts as a note off.
							if (trackEvent.Command.Type == StandardMidiFile.Track.TrackEvent.MidiCommand.CommandType.NoteOff
							    || trackEvent.Command.Data[1] == 0)
							{
								// A note of this difficulty has been turned off, ending the last note
								if (fretEvents.Count != 0 && NoteIsValidForDifficulty(note, difficulty))
								{
									// The end is always set on the most recent event, whatever
									// fret the note belongs to.
									FretEvent fretEvent = fretEvents[fretEvents.Count - 1];
									fretEvent.Duration = tempoAdjust - fretEvent.StartTime;
									// FretEvent is a struct, so the changed copy has to be written
									// back to the list.
									fretEvents[fretEvents.Count - 1] = fretEvent;
								}
							} else {
								if (NoteIsValidForDifficulty(note, difficulty))
								{
									// Notes that start at the same time are merged into one chord
									// event by ORing their fret bits.
									if (fretEvents.Count != 0 && fretEvents[fretEvents.Count - 1].StartTime == tempoAdjust)
									{
										// A note has been turned on upon the same beat as the previous note,
										// for now we'll add this "part" of the chord to the previous chord
										FretEvent fretEvent = fretEvents[fretEvents.Count - 1];
										fretEvent.Frets |= NoteToFret(note);
										fretEvents[fretEvents.Count - 1] = fretEvent;
									} else {
										// A new note has been added at a new time
										FretEvent fretEvent = new FretEvent();
										fretEvent.StartTime = tempoAdjust;
										fretEvent.Frets |= NoteToFret(note);

										// The speed is the one in effect when the event starts.
										fretEvent.NoteSpeed = noteSpeed;

										fretEvents.Add(fretEvent);
									}
								}
							}
							break;
					}
				}

				return fretEvents.ToArray();
			}

			/// <summary>
			/// One bit per fret, so a chord is several bits ORed together.
			/// </summary>
			[Flags]
			public enum HeldFrets
			{
				None = 0,
				Fret0 = 1 << 0,
				Fret1 = 1 << 1,
				Fret2 = 1 << 2,
				Fret3 = 1 << 3,
				Fret4 = 1 << 4,
			}
			
			[Flags]
			public enum DifficultyModes
			{
				None = 0,
				Supaeasy = 1 << 0,
				Easy = 1 << 1,
				Medium = 1 << 2,
				Amazing = 1 << 3,
				All = Supaeasy | Easy | Medium | Amazing
			}
    
			/// <summary>
			/// Duration stays zero until a matching note off is read.
			/// </summary>
			public struct FretEvent
			{
				public HeldFrets Frets;
				public TimeSpan StartTime;
				public TimeSpan Duration;
				public TimeSpan EndTime { get { return StartTime + Duration; }}
				public float NoteSpeed;
				public bool NoteHit;
			}

			/// <summary>
			/// Each difficulty uses five consecutive notes, one per fret, and the blocks are 12
			/// notes apart.
			/// </summary>
			public enum MidiFretNote
			{
				SupaeasyFret0 = 0x3C, SupaeasyFret1 = 0x3D, SupaeasyFret2 = 0x3E, SupaeasyFret3 = 0x3F, SupaeasyFret4 = 0x40,
				EasyFret0 = 0x48, EasyFret1 = 0x49, EasyFret2 = 0x4A, EasyFret3 = 0x4B, EasyFret4 = 0x4C,
				MediumFret0 = 0x54, MediumFret1 = 0x55, MediumFret2 = 0x56, MediumFret3 = 0x57, MediumFret4 = 0x58,
				AmazingFret0 = 0x60, AmazingFret1 = 0x61, AmazingFret2 = 0x62, AmazingFret3 = 0x63, AmazingFret4 = 0x64
			}
		}
	}
}
