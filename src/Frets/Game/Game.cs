/*
 * Runs one play session of a five-fret rhythm game: it loads a song, checks pick and fret input
 * against the song's fret events, and renders a fretboard, scrolling note buttons and a song
 * caption. The caller sets the Fret and Pick properties. Update reads them together with
 * CurrentSong.Position to mark hits, play the mistake sound and switch the guitar track on or off.
 * Draw then reads NoteProgress, ExpectedFrets and HitLastNoteSuccessfully to place and colour the
 * buttons. LoadContent must run before Draw, and Draw reads CurrentSong from its first lines, so a
 * song must be loaded first. GetSongs and GetDirectories browse the folder tree under
 * BaseDirectory/data/songs.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using FmodEx;

namespace Frets.Game
{
	class Game
	{
		public void LoadContent(ContentManager content, GraphicsDeviceManager graphics)
		{
			// Draw puts this declaration on the device before it draws the fretboard quad.
			vertexDeclaration = new VertexDeclaration
			(
				graphics.GraphicsDevice, VertexPositionTexture.VertexElements
			);

			basicEffect = new BasicEffect(graphics.GraphicsDevice, null);
			basicEffect.DiffuseColor = new Vector3(1.0f, 1.0f, 1.0f);
			// These matrices are still unassigned at this point because they are computed further
			// down, so Draw copies them onto the effect again every frame.
			basicEffect.View = viewMatrix;
			basicEffect.Projection = projectionMatrix;

			// A quad 10 units wide (x from -5 to 5) lying in the y=0 plane, running from z=10 near
			// the camera to z=-200 far down the board.
			FretboardPoints = new VertexPositionTexture[] {
				new VertexPositionTexture(new Vector3(-5.0f,  0.0f, -200.0f), Vector2.Zero),
				new VertexPositionTexture(new Vector3( 5.0f,  0.0f, -200.0f), Vector2.Zero),
				new VertexPositionTexture(new Vector3( 5.0f,  0.0f,   10.0f), Vector2.Zero),
				new VertexPositionTexture(new Vector3(-5.0f,  0.0f,   10.0f), Vector2.Zero),
			};

			// Two triangles, 0-1-2 and 2-3-0, which together cover the quad.
			FretboardListIndices = new short[] { 0, 1, 2, 2, 3, 0 };

			// The camera sits above and behind the board at (0,10,15) and looks down it toward
			// (0,0,-15).
			viewMatrix = Matrix.CreateLookAt(new Vector3(0.0f, 10.0f, 15.0f), new Vector3(0.0f, 0.0f, -15.0f), Vector3.Up);
			// The far plane of 500 reaches past the board's far end at z=-200.
			projectionMatrix = Matrix.CreatePerspectiveFieldOfView
			(
				MathHelper.ToRadians(45.0f),
				(float)graphics.GraphicsDevice.Viewport.Width / (float)graphics.GraphicsDevice.Viewport.Height,
				0.1f,
				500.0f
			);

			MainFont = content.Load<SpriteFont>("Content/Fonts/MainFont");
			FretButton = content.Load<Model>("Content/Models/FretButton");
			Sustain = content.Load<Model>("Content/Models/Sustain");

			ForegroundBatch = new SpriteBatch(graphics.GraphicsDevice);
		}

		public void Draw(GraphicsDeviceManager graphics)
		{
			// Set every frame, because the SpriteBatch pass at the end of Draw changes device
			// render state.
			graphics.GraphicsDevice.RenderState.DepthBufferEnable = true;

			graphics.GraphicsDevice.VertexDeclaration = vertexDeclaration;
			graphics.GraphicsDevice.Clear(Color.Black);

			// Skips events that ended more than 5 s ago. At Position 12 s the cutoff is 7 s, so an
			// event starting at 5 s and lasting 1.5 s (it ends at 6.5 s) is skipped. NoteProgress
			// only ever moves forward.
			TimeSpan visibleTimeOffset = CurrentSong.Position - TimeSpan.FromSeconds(5.0);
			while
			(
				(NoteProgress < CurrentSong.FretEvents.Length) &&
				(CurrentSong.FretEvents[NoteProgress].StartTime + CurrentSong.FretEvents[NoteProgress].Duration < visibleTimeOffset)
			)
			{
				++NoteProgress;
			}

			basicEffect.View = viewMatrix;
			basicEffect.Projection = projectionMatrix;
			basicEffect.World = Matrix.CreateTranslation(Vector3.Zero);

			basicEffect.Begin();
			foreach (EffectPass pass in basicEffect.CurrentTechnique.Passes)
			{
				pass.Begin();

				graphics.GraphicsDevice.DrawUserIndexedPrimitives
				(
					PrimitiveType.TriangleList,
					FretboardPoints,
					0,
					4,
					FretboardListIndices,
					0,
					2
				);

				// Each chord is split into one event per set fret bit, and its StartTime is made
				// relative to the song position (negative means the note is already past). For
				// example, Fret0|Fret2 at 10 s with the position at 9 s gives two events, each
				// with StartTime 1 s.
				Stack<Song.Notes.FretEvent> visibleEvents = new Stack<Song.Notes.FretEvent>();
				TimeSpan songPosition = currentSong.Position;
				for (int i = NoteProgress; i < CurrentSong.FretEvents.Length; ++i)
				{
					Song.Notes.FretEvent fret = CurrentSong.FretEvents[i];
					for (int j = 0; j < 5; ++j)
					{
						Song.Notes.HeldFrets fretBit = (Song.Notes.HeldFrets)(1 << j);
						if ((fret.Frets & fretBit) == 0) continue;

						Song.Notes.FretEvent singleNote = fret;
						singleNote.Frets = fretBit;
						singleNote.StartTime = fret.StartTime - songPosition;
						visibleEvents.Push(singleNote);
					}

					// The check runs after the inner loop, so the first event starting more than 5
					// s ahead is still pushed before the loop stops.
					if (fret.StartTime - songPosition > TimeSpan.FromSeconds(5.0))
					{
						break;
					}
				}

				// Popping from the stack draws the notes in reverse order, so later and more
				// distant notes are drawn before nearer ones.
				while (visibleEvents.Count > 0)
				{
					DrawFretButton(visibleEvents.Pop(), Vector3.Zero);
				}

				// A feedback row with one button per fret. A fret that is not held is raised 1
				// unit. A fret lights only if it is held, the last note was hit, and the fret is
				// part of ExpectedFrets.
				Vector3 offset = new Vector3(0.0f, 1.0f, 0.0f);
				Song.Notes.FretEvent feedback = new Song.Notes.FretEvent();
				bool[] currentFrets = { Fret0Pressed, Fret1Pressed, Fret2Pressed, Fret3Pressed, Fret4Pressed };
				for (int i = 0; i < currentFrets.Length; ++i)
				{
					feedback.Frets = (Song.Notes.HeldFrets)(1 << i);
					feedback.NoteHit = (currentFrets[i] && HitLastNoteSuccessfully && ((feedback.Frets & ExpectedFrets) != 0));
					DrawFretButton(feedback, (!currentFrets[i])? offset : Vector3.Zero);
				}

				pass.End();
			}
			basicEffect.End();

			string songString;
			if (CurrentSong == null)
				songString = "";
			else
				songString = 
					CurrentSong.Name + Environment.NewLine +
					CurrentSong.Artist;
			
			ForegroundBatch.Begin();
			// Drawn at (10,0) with scale 0.5 and layer depth 0.5.
			ForegroundBatch.DrawString
			(
				MainFont,
				songString,
				new Vector2(10.0f, 0.0f),
				Color.White,
				0.0f,
				Vector2.Zero,
				0.5f,
				SpriteEffects.None,
				0.5f
			);
			ForegroundBatch.End();
		}

		private void DrawFretButton(Song.Notes.FretEvent fret, Vector3 offset)
		{
			// NoteSpeed sets how many board units along z one second of song time covers.
			float z_scale = fret.NoteSpeed;

			Vector3 fretButtonCenter = Vector3.Zero;
			Vector3 color_blend = Vector3.Zero;
			// Lanes sit at x from -2 to 2 and are doubled below to -4 to 4, inside the board's ±5.
			// Any value other than a single fret keeps x at 0 and the colour black.
			switch (fret.Frets)
			{
			case Song.Notes.HeldFrets.Fret0:
				fretButtonCenter.X = -2.0f;
				color_blend = Color.LightGreen.ToVector3();
				break;
			case Song.Notes.HeldFrets.Fret1:
				fretButtonCenter.X = -1.0f;
				color_blend = Color.Red.ToVector3();
				break;
			case Song.Notes.HeldFrets.Fret2:
				fretButtonCenter.X = 0.0f;
				color_blend = Color.Gold.ToVector3();
				break;
			case Song.Notes.HeldFrets.Fret3:
				fretButtonCenter.X = 1.0f;
				color_blend = Color.SkyBlue.ToVector3();
				break;
			case Song.Notes.HeldFrets.Fret4:
				fretButtonCenter.X = 2.0f;
				color_blend = Color.DarkOrange.ToVector3();
				break;
			default:
				break;
			};

			// A note that was not hit turns gray once its start has passed, and is drawn at half
			// brightness while it is still ahead.
			if (!fret.NoteHit)
				if (fret.StartTime < TimeSpan.Zero)
					// Missed the note; gray it out
					color_blend = Color.Gray.ToVector3();
				else
				{
					// Not yet pressed; darken it
					color_blend *= 0.5f;
				}

			fretButtonCenter.X *= 2.0f;
			// With StartTime 2 s and NoteSpeed 10, z = -20, far down the board. Notes in the past
			// get a positive z and move toward the camera.
			fretButtonCenter.Z = (float)(fret.StartTime.TotalSeconds) * (-z_scale);
			// The offset is added after the x doubling, so the raise of unheld feedback buttons is
			// not scaled.
			fretButtonCenter += offset;

			// The sustain mesh is stretched along z by Duration times speed; 0.5 s at speed 10
			// gives 5 units.
			if (fret.Duration > TimeSpan.Zero)
			{
				foreach (ModelMesh mesh in Sustain.Meshes)
				{
					// The model's effects are reused for every button, so colour, matrices and
					// alpha are set again before each mesh.Draw.
					foreach (BasicEffect effect in mesh.Effects)
					{
						effect.EnableDefaultLighting();
						effect.DiffuseColor = color_blend;
						effect.View = viewMatrix;
						effect.Projection = projectionMatrix;
						effect.World =
							Matrix.CreateScale(new Vector3(1.0f, 1.0f, (float)fret.Duration.TotalSeconds * z_scale)) *
							Matrix.CreateTranslation(fretButtonCenter);
						effect.Alpha = 1.0f;
					}
					mesh.Draw();

					if (fret.NoteHit)
					{
						// Three extra copies at half alpha, each moved by 0.2*(0.5-r) per axis
						// with r in [0,1), which is at most 0.1 either way. Fresh random values
						// every frame make a hit note shimmer.
						for (int i = 0; i < 3; ++i)
						{
							foreach (BasicEffect effect in mesh.Effects)
							{
								effect.EnableDefaultLighting();
								effect.DiffuseColor = color_blend;
								effect.View = viewMatrix;
								effect.Projection = projectionMatrix;
								effect.World =
									Matrix.CreateScale(new Vector3(1.0f, 1.0f, (float)fret.Duration.TotalSeconds * z_scale)) *
									Matrix.CreateTranslation(fretButtonCenter + new Vector3(0.2f * (0.5f - (float)RandomSource.NextDouble()), 0.2f * (0.5f - (float)RandomSource.NextDouble()), 0.2f * (0.5f - (float)RandomSource.NextDouble())));
								effect.Alpha = 0.5f;
							}
							mesh.Draw();
						}
					}
				}
			}

			foreach (ModelMesh mesh in FretButton.Meshes)
			{
				foreach (BasicEffect effect in mesh.Effects)
				{
					effect.EnableDefaultLighting();
					effect.DiffuseColor = color_blend;
					effect.View = viewMatrix;
					effect.Projection = projectionMatrix;
					effect.World = Matrix.CreateTranslation(fretButtonCenter);
					effect.Alpha = 1.0f;
				}
				mesh.Draw();

				if (fret.NoteHit)
				{
					for (int i = 0; i < 3; ++i)
					{
						foreach (BasicEffect effect in mesh.Effects)
						{
							effect.EnableDefaultLighting();
							effect.DiffuseColor = color_blend;
							effect.View = viewMatrix;
							effect.Projection = projectionMatrix;
							// The hit copies of the button are also scaled randomly between 1.0
							// and 1.4.
							effect.World =
								Matrix.CreateScale(1.0f + 0.4f * (float)RandomSource.NextDouble()) *
								Matrix.CreateTranslation(fretButtonCenter + new Vector3(0.2f * (0.5f - (float)RandomSource.NextDouble()), 0.2f * (0.5f - (float)RandomSource.NextDouble()), 0.2f * (0.5f - (float)RandomSource.NextDouble())));
							effect.Alpha = 0.5f;
						}
						mesh.Draw();
					}
				}
			}
		}

		public string DataDirectory
		{
			get { return Path.Combine(BaseDirectory, "data"); }
		}

		public string SongDirectory
		{
			get { return Path.Combine(DataDirectory, "songs"); }
		}

		public SoundEffects SoundEffects
		{
			get { return effects; }
		}

		public Song CurrentSong
		{
			get { return currentSong; }
		}

		/// <summary>
		/// Index of the first event Draw looks at.
		/// </summary>
		private int NoteProgress = 0;
		private Random RandomSource = new Random();

		/// <summary>
		/// Pick states from the previous Update, kept so that only a new press acts.
		/// </summary>
		private bool Pick0WasHeld = false, Pick1WasHeld = false;
		/// <summary>
		/// Index of the first event whose EndTime Update has not yet passed.
		/// </summary>
		private int CurrentFretEvent = 0;
		/// <summary>
		/// Set when Update moves past an event, so that the start of the next event counts as a new
		/// note.
		/// </summary>
		private bool AdvanceNotePending = false;
		/// <summary>
		/// The fret combination of the last event hit with the pick; Draw lights only these frets.
		/// </summary>
		private Song.Notes.HeldFrets ExpectedFrets = Song.Notes.HeldFrets.None;
		/// <summary>
		/// Mirrors GuitarPlaying after each Update, and is cleared when a new note starts.
		/// </summary>
		private bool HitLastNoteSuccessfully = false;

		public Game(FmodEx.Fmod soundSystem, string baseDirectory)
		{
			SoundSystem = soundSystem;

			BaseDirectory = baseDirectory;
			// Needs BaseDirectory, which is set on the line above, because DataDirectory is built
			// from it.
			effects = new SoundEffects(SoundSystem, DataDirectory);
		}

		public void LoadSong(Song song)
		{
			currentSong = song;
			currentSong.LoadSound();
		}

		public void LoadSong(string name)
		{
			currentSong = new Song(SoundSystem, Path.Combine(SongDirectory, name));
			currentSong.LoadSound();
		}

		public void StartSong(Song.Notes.DifficultyModes difficulty)
		{
			CurrentSong.Start(difficulty);
		}

		public void Update()
		{
			// Update does nothing until a song is loaded, or once every event has ended.
			if (CurrentSong == null) return;
			if (CurrentFretEvent >= CurrentSong.FretEvents.Length) return;

			// The guitar state carries over from the last frame unless a note starts or a pick
			// lands near a note.
			bool guitarPlayHack = CurrentSong.GuitarPlaying;

			TimeSpan time = CurrentSong.Position;

			bool startNewNote = false;
			bool hasNote = false;
			// At time 4.0 s an event ending at 3.9 s is passed, and CurrentFretEvent moves on.
			while (
				(CurrentFretEvent < CurrentSong.FretEvents.Length) &&
				(CurrentSong.FretEvents[CurrentFretEvent].EndTime <= time))
			{
				++CurrentFretEvent;
				AdvanceNotePending = true;
			}
			if (CurrentFretEvent < CurrentSong.FretEvents.Length)
			{
				if (
					AdvanceNotePending &&
					(CurrentSong.FretEvents[CurrentFretEvent].StartTime <= time))
				{
					startNewNote = true;
					HitLastNoteSuccessfully = false;
				}

				// On a new pick press, every event is scanned from index 0 for the first whose
				// start lies within 100 ms of now on either side. A start of 10.00 s at time 10.08
				// s is 80 ms away and matches. The held frets must equal the event's frets
				// exactly. A match in time alone still sets hasNote, so the mistake sound plays
				// only when no event is close enough.
				if (Pick0Pressed && !Pick0WasHeld)
				{
					for (int i = 0; i < CurrentSong.FretEvents.Length; ++i)
					{
						if (Math.Abs((CurrentSong.FretEvents[i].StartTime - time).TotalMilliseconds) < 100.0)
						{
							// hit a note
							if (CurrentSong.FretEvents[i].Frets == CurrentHeldFrets)
							{
								CurrentSong.FretEvents[i].NoteHit = true;
								ExpectedFrets = CurrentSong.FretEvents[i].Frets;
							}
							hasNote = true;
							break;
						}
					}
					if (!hasNote)
						this.SoundEffects.Mistake.Play();
				}

				// Takes NoteHit from the event at CurrentFretEvent, which need not be the event
				// the pick matched.
				if (startNewNote || hasNote) guitarPlayHack = CurrentSong.FretEvents[CurrentFretEvent].NoteHit;

				Pick0WasHeld = Pick0Pressed;
				Pick1WasHeld = Pick1Pressed;

				// The guitar track plays only while the last note counts as hit.
				currentSong.GuitarPlaying = guitarPlayHack;
				HitLastNoteSuccessfully = guitarPlayHack;
			}
		}

		public bool Fret0Pressed
		{
			get { return fret0Pressed; }
			set { fret0Pressed = value; }
		}

		public bool Fret1Pressed
		{
			get { return fret1Pressed; }
			set { fret1Pressed = value; }
		}

		public bool Fret2Pressed
		{
			get { return fret2Pressed; }
			set { fret2Pressed = value; }
		}

		public bool Fret3Pressed
		{
			get { return fret3Pressed; }
			set { fret3Pressed = value; }
		}

		public bool Fret4Pressed
		{
			get { return fret4Pressed; }
			set { fret4Pressed = value; }
		}

		public bool Pick0Pressed
		{
			get { return pick0Pressed; }
			set { pick0Pressed = value; }
		}

		public bool Pick1Pressed
		{
			get { return pick1Pressed; }
			set { pick1Pressed = value; }
		}

		private Song.Notes.HeldFrets CurrentHeldFrets
		{
			get
			{
				// ORs together the flag of each held fret, so holding frets 0 and 2 gives
				// Fret0|Fret2.
				return
					(Fret0Pressed ? Song.Notes.HeldFrets.Fret0 : Song.Notes.HeldFrets.None) |
					(Fret1Pressed ? Song.Notes.HeldFrets.Fret1 : Song.Notes.HeldFrets.None) |
					(Fret2Pressed ? Song.Notes.HeldFrets.Fret2 : Song.Notes.HeldFrets.None) |
					(Fret3Pressed ? Song.Notes.HeldFrets.Fret3 : Song.Notes.HeldFrets.None) |
					(Fret4Pressed ? Song.Notes.HeldFrets.Fret4 : Song.Notes.HeldFrets.None);
			}
		}

		BasicEffect basicEffect;

		Matrix viewMatrix, projectionMatrix;
		SpriteBatch ForegroundBatch;
		SpriteFont MainFont;

		Model FretButton;
		Model Sustain;

		VertexDeclaration vertexDeclaration;

		// Fretboard components
		VertexPositionTexture[] FretboardPoints;
		short[] FretboardListIndices;
		
		readonly string BaseDirectory;
		readonly SoundEffects effects = null;
		Song currentSong = null;
		readonly Fmod SoundSystem;

		bool
			fret0Pressed = false, fret1Pressed = false, fret2Pressed = false, fret3Pressed = false,
			fret4Pressed = false, pick0Pressed = false, pick1Pressed = false;

		/// <summary>
		/// Keeps each subfolder of SongDirectory/directory that contains all three required files.
		/// The list is sorted with the culture-aware string.CompareTo on Name.
		/// </summary>
		public Song[] GetSongs(string directory)
		{
			List<Song> songs = new List<Song>();

			string[] files = new[] { "guitar.ogg", "song.ini", "notes.mid" };
			foreach (string dir in Directory.GetDirectories(Path.Combine(SongDirectory, directory)))
			{
				bool ok = true;
				foreach (string item in files)
				{
					if (!File.Exists(Path.Combine(dir, item)))
					{
						ok = false;
						break;
					}
				}
				if (ok)
				{
					songs.Add(new Song(SoundSystem, dir));
				}
			}

			songs.Sort(delegate(Song a, Song b)
			{
				return a.Name.CompareTo(b.Name);
			});
			return songs.ToArray();
		}

		public string[] GetDirectories(string directory)
		{
			List<string> dirs = new List<string>();
			foreach (string dir in Directory.GetDirectories(Path.Combine(SongDirectory, directory)))
			{
				// Keeps only subfolders that contain folders of their own, and returns them as
				// full paths.
				if (Directory.GetDirectories(dir).Length > 0) dirs.Add(dir);
			}
			return dirs.ToArray();
		}
	}
}
