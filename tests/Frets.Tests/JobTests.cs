/*
 * Drives the game without opening its window. StartedGame sets the data path setting and runs
 * Initialize, then the tests step the menus and read private FretsGame fields by reflection. Data
 * points at the sample data folder, or builds temporary data folders holding empty sound files,
 * song folders and small format 1 MIDI files. The last test builds a Game and a Song by hand on a
 * new Fmod and picks against the song's timing. Tests run one at a time, since each game writes
 * the shared Settings.Default.FretsDataPath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Frets;
using Frets.Game;
using Frets.Interface;
using Frets.Properties;
using FmodEx;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FretsTests
{
	// The game as Program starts it, on a data folder, before its window opens
	class StartedGame : FretsGame
	{
		public StartedGame(string dataPath)
		{
			Settings.Default.FretsDataPath = dataPath;
			Initialize();
		}

		/// <summary>
		/// Reads a non-public instance field declared on FretsGame itself. A name that isn't there
		/// makes GetField return null, and the call then throws NullReferenceException.
		/// </summary>
		public T Field<T>(string name)
		{
			return (T)typeof(FretsGame).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
		}

		public Menus Menus { get { return Field<Menus>("Menus"); } }

		public void DrawFrame()
		{
			Draw(new Microsoft.Xna.Framework.GameTime());
		}
	}

	static class Data
	{
		/// <summary>
		/// Five folders up from the test's output folder.
		/// </summary>
		public static readonly string Sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/Frets on Fire/data");

		// A new data folder holding the given empty files
		public static string Create(params string[] files)
		{
			// Each call makes a new random folder under the temp path, holding data and its empty
			// songs folder.
			string data = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "data");
			Directory.CreateDirectory(Path.Combine(data, "songs"));
			foreach (string file in files)
				File.WriteAllText(Path.Combine(data, file), "");
			return data;
		}

		public static readonly string[] Effects = { "crunch.ogg", "fiba.ogg", "fiba1.ogg", "in.ogg", "out.ogg" };

		// A song folder with its three files and song.ogg
		public static string AddSong(string data, string folder, string name, byte[] notes)
		{
			string song = Path.Combine(data, "songs", folder);
			Directory.CreateDirectory(song);
			File.WriteAllText(Path.Combine(song, "song.ini"), "[song]\nname = " + name + "\nartist = Tester\n");
			File.WriteAllText(Path.Combine(song, "guitar.ogg"), "");
			File.WriteAllText(Path.Combine(song, "song.ogg"), "");
			File.WriteAllBytes(Path.Combine(song, "notes.mid"), notes);
			return song;
		}

		// A format 1 MIDI file of 480 ticks a quarter note, from each track's events in hex
		public static byte[] Midi(params string[] tracks)
		{
			// The header has length 6, format 1, the track count written as two hex digits, and
			// 0x01E0 = 480 ticks. A count above 255 gives three digits, which Convert.ToByte
			// rejects with OverflowException.
			List<byte> file = new List<byte>(Hex("4D 54 68 64 00 00 00 06 00 01 00 " + tracks.Length.ToString("X2") + " 01 E0"));
			foreach (string track in tracks)
			{
				// Each track ends with an EndOfTrack meta event at delta 0. Its length is written
				// as one byte, so more than 255 bytes of events in a track throws in
				// Convert.ToByte.
				byte[] events = Hex(track + " 00 FF 2F 00");
				file.AddRange(Hex("4D 54 72 6B 00 00 00 " + events.Length.ToString("X2")).Concat(events));
			}
			return file.ToArray();
		}

		// The sound that the effect plays next
		public static int LastPlayed(SoundEffects.SoundEffect effect)
		{
			return (int)typeof(SoundEffects.SoundEffect).GetField("LastPlayedSound", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(effect);
		}

		static byte[] Hex(string bytes)
		{
			return bytes.Split(' ').Select(b => Convert.ToByte(b, 16)).ToArray();
		}
	}

	public class JobTests
	{
		static string[] Texts(Menus.MenuItem menu)
		{
			return menu.ChildMenus.Select(item => item.Text).ToArray();
		}

		[Fact]
		public void StartOpensTheMainMenuOrFailsWithoutSoundEffects()
		{
			Menus menus = new StartedGame(Data.Sample).Menus;
			Assert.Equal(new[] { "Play Game", "Options", "Quit" }, Texts(menus.CurrentMenu));
			Assert.Equal("Play Game", menus.SelectedMenu.Text);

			// This folder lacks fiba1.ogg and out.ogg of the five effect files.
			Assert.Throws<ArgumentException>(() => new StartedGame(Data.Create("crunch.ogg", "fiba.ogg", "in.ogg")));
		}

		[Fact]
		public void MenusWrapEnterSubmenusAndLeavesAndGoBack()
		{
			Menus menus = new StartedGame(Data.Sample).Menus;
			// Up from Play Game wraps to the last item, and two downs from Quit wrap round to
			// Options.
			menus.MoveUp();
			Assert.Equal("Quit", menus.SelectedMenu.Text);
			menus.MoveDown();
			menus.MoveDown();
			Assert.Equal("Options", menus.SelectedMenu.Text);

			menus.Enter();
			Assert.Equal(new[] { "Game Options", "Video Options", "Sound Options" }, Texts(menus.CurrentMenu));
			menus.MoveDown();
			menus.Enter(); // A leaf: the list stays
			Assert.Equal("Options", menus.CurrentMenu.Text);
			Assert.Equal("Video Options", menus.SelectedMenu.Text);

			menus.GoBack();
			Assert.Null(menus.CurrentMenu.Parent);
			Assert.Equal("Options", menus.SelectedMenu.Text);
			menus.GoBack(); // At the top: stays
			Assert.Null(menus.CurrentMenu.Parent);
			Assert.Equal("Options", menus.SelectedMenu.Text);
		}

		[Fact]
		public void QuitEndsTheGame()
		{
			StartedGame game = new StartedGame(Data.Sample);
			bool exiting = false;
			game.Exiting += delegate { exiting = true; };
			// Up from Play Game wraps to Quit.
			game.Menus.MoveUp();
			game.Menus.Enter();
			Assert.True(exiting);
		}

		[Fact]
		public void PlayGameListsSongFoldersThenSongs()
		{
			Menus menus = new StartedGame(Data.Sample).Menus;
			menus.Enter();
			Assert.Equal(new[] { "More Songs", "First Steps" }, Texts(menus.CurrentMenu));
			menus.Enter();
			Assert.Equal(new[] { "Second Wind" }, Texts(menus.CurrentMenu));
		}

		[Fact]
		public void ChoosingASongListsItsDifficulties()
		{
			Menus menus = new StartedGame(Data.Sample).Menus;
			menus.Enter();
			// Selects First Steps, below the More Songs folder.
			menus.MoveDown();
			menus.Enter();
			Assert.Equal(new[] { "Amazing", "Easy" }, Texts(menus.CurrentMenu));
		}

		[Fact]
		public void ChoosingADifficultyStartsTheSongInThePlayView()
		{
			StartedGame game = new StartedGame(Data.Sample);
			game.Menus.Enter();
			game.Menus.MoveDown();
			game.Menus.Enter();
			// The fourth Enter picks Amazing, the first difficulty listed.
			game.Menus.Enter();

			Assert.Equal("PlayingGame", game.Field<object>("CurrentMode").ToString());
			Song song = game.Field<Game>("CurrentGame").CurrentSong;
			Assert.Equal("Sample Band", song.Artist);
			Assert.False(song.GuitarPlaying);
			Assert.Equal(TimeSpan.FromSeconds(4), song.FretEvents[0].StartTime);
			Assert.Equal(TimeSpan.FromSeconds(0.25), song.FretEvents[0].Duration);

			// The position must advance over 50 ms of sleep, so the song is playing.
			TimeSpan start = song.Position;
			Thread.Sleep(50);
			Assert.True(song.Position > start);
			// Drawing one frame in the play view must not throw.
			game.DrawFrame();
		}

		[Fact]
		public void PickingANoteUnmutesTheGuitarAndAPickWithNoNoteIsAMistake()
		{
			// Fret 0 at 0.5 s for 0.25 s, then at 1 s
			string data = Data.Create(Data.Effects);
			Fmod soundSystem = new Fmod();
			Game game = new Game(soundSystem, Path.GetDirectoryName(data));
			// The events are 83 60 (480 ticks, 0.5 s) note-on 60 at velocity 64, then 81 70 (240
			// ticks each) with running status: note 60 at velocity 0 at 0.75 s, note 60 again at 1
			// s, and velocity 0 at 1.25 s.
			Song song = new Song(soundSystem, Data.AddSong(data, "one", "One", Data.Midi("83 60 90 60 64 81 70 60 00 81 70 60 64 81 70 60 00")));
			song.LoadNotes();
			game.LoadSong(song);
			game.StartSong(Song.Notes.DifficultyModes.Amazing);

			// Fret and pick are held near the start, before the first note at 0.5 s, and the
			// Mistake effect's LastPlayed is then expected to be 1.
			game.Fret0Pressed = true;
			game.Pick0Pressed = true;
			game.Update();
			Assert.Equal(1, Data.LastPlayed(game.SoundEffects.Mistake));
			game.Pick0Pressed = false;
			game.Update();

			while (song.Position < TimeSpan.FromSeconds(0.5))
				Thread.Sleep(5);
			game.Pick0Pressed = true;
			game.Update();
			Assert.True(song.GuitarPlaying);
			Assert.True(song.FretEvents[0].NoteHit);

			game.Pick0Pressed = false;
			while (song.Position < TimeSpan.FromSeconds(1))
				Thread.Sleep(5);
			// Past 1 s with the pick released, the guitar is expected to be muted again.
			game.Update();
			Assert.False(song.GuitarPlaying);
		}
	}
}
