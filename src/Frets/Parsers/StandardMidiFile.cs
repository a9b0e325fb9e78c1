/*
 * Parses a Standard MIDI File from a stream. The constructor checks the MThd header, keeps its
 * division value and reads chunks until it has as many MTrk chunks as the header counts, parsing
 * each whole chunk into a Track of events with delta times. Stream reads go through ReadBytes,
 * which ReadChunkType and ReadInt build on, while Track parses its byte array with Take and
 * ReadVariableLength. GetMergedTrack folds all tracks into one by absolute time.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;

namespace Frets.Parsers
{
	// Standard MIDI File parser (formats 0 and 1)
	
	class StandardMidiFile
	{
		public int DeltaTimeTicksPerQuarter { get { return deltaTimeTicksPerQuarter; } }
		
		/// <summary>
		/// The header's 16-bit division value as read: the bytes 01 E0 give 480.
		/// </summary>
		readonly int deltaTimeTicksPerQuarter;
		readonly List<Track> tracks = new List<Track>();
		
		public StandardMidiFile(Stream stream)
		{
			if (ReadChunkType(stream) != "MThd")
				throw new InvalidDataException("Not a Standard MIDI File.");
			
			// The header length counts the bytes after it. The six read here are format, track
			// count and division, so a length of 6 skips nothing.
			int headerLength = ReadInt(stream, 4);
			int format = ReadInt(stream, 2);
			int trackCount = ReadInt(stream, 2);
			deltaTimeTicksPerQuarter = ReadInt(stream, 2);
			ReadBytes(stream, headerLength - 6); // Skip the rest of a longer header
			
			if (format > 1)
				throw new InvalidDataException("Unsupported MIDI file format " + format + ".");
			
			// Only MTrk chunks count toward trackCount, so other chunks are read and dropped. If
			// the stream ends before enough tracks are read, ReadBytes throws
			// InvalidDataException.
			while (tracks.Count < trackCount)
			{
				string chunkType = ReadChunkType(stream);
				byte[] chunk = ReadBytes(stream, ReadInt(stream, 4));
				if (chunkType == "MTrk")
					tracks.Add(new Track(chunk)); // Other chunks are skipped
			}
		}
		
		// Events of all tracks in time order, each delta time counted from the event before it
		public Track GetMergedTrack()
		{
			List<KeyValuePair<long, Track.TrackEvent>> timedEvents = new List<KeyValuePair<long, Track.TrackEvent>>();
			foreach (Track track in tracks)
			{
				long time = 0;
				foreach (Track.TrackEvent trackEvent in track.Events)
				{
					time += trackEvent.DeltaTime;
					timedEvents.Add(new KeyValuePair<long, Track.TrackEvent>(time, trackEvent));
				}
			}
			
			Track merged = new Track(new byte[0]);
			long lastTime = 0;
			foreach (var timedEvent in timedEvents.OrderBy(e => e.Key)) // Stable: ties keep their track order
			{
				// Delta times are rebuilt from the sorted absolute times. Events at 0 and 100 in
				// one track and at 50 in another come out with deltas 0, 50 and 50. Every event
				// goes in, so each track's EndOfTrack event appears in the merged track.
				merged.Events.Add(new Track.TrackEvent((int)(timedEvent.Key - lastTime), timedEvent.Value.Command));
				lastTime = timedEvent.Key;
			}
			return merged;
		}
		
		static byte[] ReadBytes(Stream stream, int count)
		{
			byte[] bytes = new byte[count];
			// Stream.Read may return fewer bytes than asked, so reading repeats until count bytes
			// are in. A read of 0 means the stream has ended.
			for (int read = 0, length; read < count; read += length)
			{
				length = stream.Read(bytes, read, count - read);
				if (length == 0)
					throw new InvalidDataException("Unexpected end of MIDI file.");
			}
			return bytes;
		}
		
		static string ReadChunkType(Stream stream)
		{
			return Encoding.ASCII.GetString(ReadBytes(stream, 4));
		}
		
		// Big-endian integer
		static int ReadInt(Stream stream, int size)
		{
			// Big-endian: each byte shifts the earlier ones up eight bits, so 00 00 00 06 gives 6.
			int value = 0;
			foreach (byte b in ReadBytes(stream, size))
				value = (value << 8) | b;
			return value;
		}
		
		public class Track
		{
			public List<TrackEvent> Events { get { return events; } }
			
			readonly List<TrackEvent> events = new List<TrackEvent>();
			
			// Parse the events of an MTrk chunk
			public Track(byte[] data)
			{
				int position = 0;
				byte runningStatus = 0;
				
				while (position < data.Length)
				{
					int deltaTime = ReadVariableLength(data, ref position);
					
					// A data byte in place of the status byte repeats the last channel message's status
					byte status = Take(data, ref position, 1)[0];
					if (status < 0x80)
					{
						status = runningStatus;
						// Steps back so that the byte just taken is read again as the first data
						// byte. After 90 3C 40, the bytes 00 3C 00 are a note-on with data 3C 00.
						position--;
					}
					// The status is still below 0x80 when no channel message came before, or when
					// the last status was a meta or system exclusive one, since those set
					// runningStatus to 0.
					if (status < 0x80)
						throw new InvalidDataException("MIDI event without a status byte.");
					runningStatus = status < 0xF0 ? status : (byte)0;
					
					TrackEvent.MidiCommand command = new TrackEvent.MidiCommand();
					if (status == 0xFF)
					{
						command.Type = TrackEvent.MidiCommand.CommandType.MetaEvent;
						command.MetaType = (TrackEvent.MidiCommand.MetaCommandType)Take(data, ref position, 1)[0];
						command.Data = Take(data, ref position, ReadVariableLength(data, ref position));
					} else if (status >= 0xF0) {
						command.Type = TrackEvent.MidiCommand.CommandType.SystemExclusive;
						command.Data = Take(data, ref position, ReadVariableLength(data, ref position));
					} else {
						// The high four bits give the type, which the CommandType values match.
						// The channel in the low four bits isn't kept.
						command.Type = (TrackEvent.MidiCommand.CommandType)(status & 0xF0);
						bool oneDataByte = command.Type == TrackEvent.MidiCommand.CommandType.ProgramChange
							|| command.Type == TrackEvent.MidiCommand.CommandType.ChannelPressure;
						command.Data = Take(data, ref position, oneDataByte ? 1 : 2);
					}
					events.Add(new TrackEvent(deltaTime, command));
				}
			}
			
			// Seven bits a byte, the high bit set on all but the last
			static int ReadVariableLength(byte[] data, ref int position)
			{
				int value = 0;
				byte b;
				do
				{
					b = Take(data, ref position, 1)[0];
					// Seven bits at a time, most significant first: 83 60 gives 3 * 128 + 0x60 =
					// 480.
					value = (value << 7) | (b & 0x7F);
				} while ((b & 0x80) != 0);
				return value;
			}
			
			static byte[] Take(byte[] data, ref int position, int count)
			{
				if (position + count > data.Length)
					throw new InvalidDataException("MIDI event runs past the end of its track.");
				
				byte[] bytes = new byte[count];
				Array.Copy(data, position, bytes, 0, count);
				position += count;
				return bytes;
			}
			
			public class TrackEvent
			{
				public int DeltaTime { get { return deltaTime; } }
				public MidiCommand Command { get { return command; } }
				
				readonly int deltaTime;
				readonly MidiCommand command;
				
				public TrackEvent(int deltaTime, MidiCommand command)
				{
					this.deltaTime = deltaTime;
					this.command = command;
				}
				
				// Time taken by deltaTime ticks at the given tempo; 500,000 microseconds a quarter note while none is set
				public TimeSpan ConvertToTimeSpan(int deltaTime, int ticksPerQuarter, int? microsecondsPerQuarter)
				{
					// The result is in 100-nanosecond ticks. For example, 480 ticks at 480 a
					// quarter note and the default tempo give 480 * 10 * 500000 / 480 = 5,000,000
					// ticks, which is 0.5 s. Only the arguments are used, not this event's
					// DeltaTime.
					return TimeSpan.FromTicks(deltaTime * 10L * (microsecondsPerQuarter ?? 500000) / ticksPerQuarter);
				}
				
				public class MidiCommand
				{
					public CommandType Type;
					public MetaCommandType MetaType;
					public byte[] Data;
					
					public enum CommandType
					{
						NoteOff = 0x80, NoteOn = 0x90, KeyPressure = 0xA0, ControlChange = 0xB0,
						ProgramChange = 0xC0, ChannelPressure = 0xD0, PitchBend = 0xE0,
						SystemExclusive = 0xF0, MetaEvent = 0xFF
					}
					
					public enum MetaCommandType
					{
						SequenceNumber = 0x00, Text = 0x01, Copyright = 0x02, TrackName = 0x03,
						InstrumentName = 0x04, Lyric = 0x05, Marker = 0x06, CuePoint = 0x07,
						EndOfTrack = 0x2F, SetTempo = 0x51, TimeSignature = 0x58, KeySignature = 0x59
					}
				}
			}
		}
	}
}
