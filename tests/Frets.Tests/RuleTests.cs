/*
 * Checks the game's parsing and loading rules through what their objects expose: the INI reader,
 * song listing, cycling through sound-effect variants, MIDI note extraction and rejection of bad
 * files. Each test writes its own input, either to temp files or through the Data helpers, before
 * asserting.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Frets.Game;
using Frets.Parsers;
using FmodEx;
using Xunit;

namespace FretsTests
{
	public class RuleTests
	{
		[Fact]
		public void IniFileMergesSectionsSkipsCommentsAndRejectsALineWithoutAValue()
		{
			string path = Path.GetTempFileName();
			// The second [song] header joins the first despite its case, so name D replaces A.
			// Keys before any header go in the empty-named section, and a value keeps the text
			// after the first '=' up to the ';'.
			File.WriteAllText(path, "top = 1\n; comment\n[Song]\nName = A\nartist = B = C ; comment\n\n[other]\nx=2\n[song]\nname = D\n");
			IniFile ini = new IniFile(path);
			Assert.Equal("1", ini.Sections[""]["top"]);
			Assert.Equal("D", ini.Sections["song"]["name"]);
			Assert.Equal("B = C", ini.Sections["song"]["artist"]);
			Assert.Equal("2", ini.Sections["other"]["x"]);

			File.WriteAllText(path, "[song]\nname\n");
			Assert.Throws<InvalidDataException>(() => new IniFile(path));
		}

		[Fact]
		public void GetSongsSortsByNameAndLeavesOutAFolderMissingAFile()
		{
			string data = Data.Create(Data.Effects);
			Data.AddSong(data, "a", "Beta", new byte[0]);
			Data.AddSong(data, "b", "Alpha", new byte[0]);
			// AddSong returns the song's folder, and deleting its notes.mid must drop Gamma from
			// the list.
			File.Delete(Path.Combine(Data.AddSong(data, "c", "Gamma", new byte[0]), "notes.mid"));

			Game game = new Game(new Fmod(), Path.GetDirectoryName(data));
			Assert.Equal(new[] { "Alpha", "Beta" }, game.GetSongs("").Select(song => song.Name));
		}

		[Fact]
		public void SoundEffectsGoRoundTheirNumberedVariants()
		{
			SoundEffects effects = new SoundEffects(new Fmod(), Data.Create("crunch.ogg", "crunch1.ogg", "crunch2.ogg", "crunch4.ogg", "fiba1.ogg", "in.ogg", "out.ogg"));
			// Three plays give 1, 2, then 0, so each play moves on to the next variant and wraps
			// around.
			Assert.Equal(new[] { 1, 2, 0 }, Enumerable.Range(0, 3).Select(i => { effects.Crunch.Play(); return Data.LastPlayed(effects.Crunch); }));
			effects.Mistake.Play();
			Assert.Equal(0, Data.LastPlayed(effects.Mistake));
		}

		[Fact]
		public void NotesFollowATempoChangeInAnotherTrackAndFoldChordsAndNoteOffs()
		{
			// Track 0: a sysex, then 240 beats a minute from tick 960. Track 1: a program change, fret 0
			// from tick 480 to a note-off at 720, then frets 0 and 1 from 1440 to 1680 in running status,
			// then an Easy note-off at 1920.
			string path = Path.GetTempFileName();
			File.WriteAllBytes(path, Data.Midi("00 F0 03 43 12 F7 87 40 FF 51 03 03 D0 90",
				"00 C0 05 83 60 90 60 64 81 70 80 60 00 85 50 90 60 64 00 61 64 81 70 60 00 00 61 00 81 70 48 00"));

			Song.Notes.FretEvent[] events = new Song.Notes(path).GetSongFretEvents(Song.Notes.DifficultyModes.Amazing);
			Assert.Equal(new[] { Song.Notes.HeldFrets.Fret0, Song.Notes.HeldFrets.Fret0 | Song.Notes.HeldFrets.Fret1 }, events.Select(e => e.Frets).ToArray());
			// The chord at tick 1440 follows the tempo change in track 0. So its 240 ticks last
			// 0.125 s, while the first note's 240 ticks lasted 0.25 s.
			Assert.Equal(new[] { 0.5, 1.25 }, events.Select(e => e.StartTime.TotalSeconds));
			Assert.Equal(new[] { 0.25, 0.125 }, events.Select(e => e.Duration.TotalSeconds));
		}

		[Fact]
		public void AFileThatIsNotMidiOrIsCutShortIsRejected()
		{
			Assert.Throws<InvalidDataException>(() => new StandardMidiFile(new MemoryStream(Encoding.ASCII.GetBytes("[song]\nname = x\n"))));
			// Only the first 27 bytes are kept, so the data stops before the file is complete.
			Assert.Throws<InvalidDataException>(() => new StandardMidiFile(new MemoryStream(Data.Midi("83 60 90 60 64").Take(27).ToArray())));
		}
	}
}
