// Stand-in for the XNA Framework 3.x (Microsoft.Xna.Framework), which can't be had here: a Windows
// Forms window that runs the game's Update and Draw about 60 times a second, with the keyboard of
// that window. Only the members the game calls.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Numerics = System.Numerics;

namespace Microsoft.Xna.Framework
{
	public class Game : IDisposable
	{
		public IServiceProvider Services { get; } = new ServiceContainer();
		public event EventHandler Exiting;

		internal GraphicsDevice Device;
		bool exiting;

		// Open the window, then update and draw until Exit or the window is closed
		public void Run()
		{
			using (Form window = new Form())
			{
				window.ClientSize = new Size(Device.Viewport.Width, Device.Viewport.Height);
				window.Text = GetType().Assembly.GetName().Name;
				window.KeyDown += delegate(object sender, KeyEventArgs e) { Keyboard.Held.Add((Input.Keys)e.KeyCode); };
				window.KeyUp += delegate(object sender, KeyEventArgs e) { Keyboard.Held.Remove((Input.Keys)e.KeyCode); };
				window.FormClosed += delegate { exiting = true; };

				Initialize();
				window.Show();

				GameTime gameTime = new GameTime();
				while (true)
				{
					Application.DoEvents();
					if (exiting)
						break;

					Update(gameTime);
					Draw(gameTime);
					using (System.Drawing.Graphics screen = window.CreateGraphics())
						screen.DrawImageUnscaled(Device.Surface, 0, 0);

					Thread.Sleep(1000 / 60);
				}
			}
		}

		/// <summary>
		/// Raises Exiting at once in this stub, while XNA raises it only when the game loop stops.
		/// </summary>
		public void Exit()
		{
			exiting = true;
			if (Exiting != null)
				Exiting(this, EventArgs.Empty);
		}

		protected virtual void Initialize()
		{
			LoadGraphicsContent(true);
		}

		protected virtual void LoadGraphicsContent(bool loadAllContent) { }
		protected virtual void UnloadGraphicsContent(bool unloadAllContent) { }
		protected virtual void Update(GameTime gameTime) { }
		protected virtual void Draw(GameTime gameTime) { }

		public void Dispose()
		{
			UnloadGraphicsContent(true);
		}
	}

	/// <summary>
	/// Empty in this stub, unlike XNA's GameTime, which carries elapsed and total game time.
	/// </summary>
	public class GameTime
	{
	}

	public class GraphicsDeviceManager
	{
		public GraphicsDevice GraphicsDevice { get; }

		public GraphicsDeviceManager(Game game)
		{
			GraphicsDevice = game.Device = new GraphicsDevice(800, 600);
		}
	}

	public enum PlayerIndex
	{
		One
	}

	public struct Vector2
	{
		public float X, Y;

		public static readonly Vector2 Zero = new Vector2();

		public Vector2(float x, float y)
		{
			X = x;
			Y = y;
		}
	}

	public struct Vector3
	{
		public float X, Y, Z;

		public static readonly Vector3 Zero = new Vector3();
		public static readonly Vector3 Up = new Vector3(0, 1, 0);

		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}

		public static Vector3 operator *(Vector3 value, float scale)
		{
			return new Vector3(value.X * scale, value.Y * scale, value.Z * scale);
		}

		internal Numerics.Vector3 ToNumerics()
		{
			return new Numerics.Vector3(X, Y, Z);
		}
	}

	// Row-vector matrices, as System.Numerics keeps them
	public struct Matrix
	{
		readonly Numerics.Matrix4x4 value;

		Matrix(Numerics.Matrix4x4 value)
		{
			this.value = value;
		}

		public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
		{
			return new Matrix(Numerics.Matrix4x4.CreateLookAt(cameraPosition.ToNumerics(), cameraTarget.ToNumerics(), cameraUpVector.ToNumerics()));
		}

		public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance)
		{
			return new Matrix(Numerics.Matrix4x4.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlaneDistance, farPlaneDistance));
		}

		public static Matrix CreateTranslation(Vector3 position)
		{
			return new Matrix(Numerics.Matrix4x4.CreateTranslation(position.ToNumerics()));
		}

		public static Matrix CreateScale(Vector3 scales)
		{
			return new Matrix(Numerics.Matrix4x4.CreateScale(scales.ToNumerics()));
		}

		public static Matrix CreateScale(float scale)
		{
			return new Matrix(Numerics.Matrix4x4.CreateScale(scale));
		}

		public static Matrix operator *(Matrix a, Matrix b)
		{
			return new Matrix(a.value * b.value);
		}
	}

	public static class MathHelper
	{
		public static float ToRadians(float degrees)
		{
			return (float)(degrees * Math.PI / 180);
		}
	}
}

namespace Microsoft.Xna.Framework.Input
{
	public enum Keys
	{
		Enter = 13, Escape = 27, Up = 38, Down = 40, F5 = 116, F6, F7, F8, F9
	}

	public enum ButtonState
	{
		Released, Pressed
	}

	// The keys held down in the game's window
	public static class Keyboard
	{
		internal static readonly HashSet<Keys> Held = new HashSet<Keys>();

		public static KeyboardState GetState()
		{
			return new KeyboardState(new List<Keys>(Held).ToArray());
		}
	}

	public struct KeyboardState
	{
		readonly Keys[] keysDown;

		internal KeyboardState(Keys[] keysDown)
		{
			this.keysDown = keysDown;
		}

		public bool IsKeyDown(Keys key)
		{
			return keysDown != null && Array.IndexOf(keysDown, key) >= 0;
		}

		public bool IsKeyUp(Keys key)
		{
			return !IsKeyDown(key);
		}
	}

	// No game pad is attached: every button is released
	public static class GamePad
	{
		public static GamePadState GetState(PlayerIndex playerIndex)
		{
			return new GamePadState();
		}
	}

	public struct GamePadState
	{
		public GamePadButtons Buttons { get { return new GamePadButtons(); } }
	}

	public struct GamePadButtons
	{
		public ButtonState Back { get { return ButtonState.Released; } }
	}
}

// Namespaces the game imports without using any of their members
namespace Microsoft.Xna.Framework.Audio { class Namespace { } }
namespace Microsoft.Xna.Framework.GamerServices { class Namespace { } }
namespace Microsoft.Xna.Framework.Media { class Namespace { } }
namespace Microsoft.Xna.Framework.Storage { class Namespace { } }
