// Stand-in for the XNA Framework 3.x graphics and content (Microsoft.Xna.Framework.Graphics and
// .Content): text and clears are drawn with System.Drawing on an 800x600 surface that the game's
// window shows; 3D calls (effects, models, primitives) are accepted and draw nothing.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Graphics
{
	public struct Color
	{
		internal readonly System.Drawing.Color Value;

		Color(System.Drawing.Color value)
		{
			Value = value;
		}

		public Color(byte r, byte g, byte b, byte a)
		{
			Value = System.Drawing.Color.FromArgb(a, r, g, b);
		}

		public Vector3 ToVector3()
		{
			return new Vector3(Value.R / 255f, Value.G / 255f, Value.B / 255f);
		}

		public static Color Black { get { return new Color(System.Drawing.Color.Black); } }
		public static Color CornflowerBlue { get { return new Color(System.Drawing.Color.CornflowerBlue); } }
		public static Color DarkOrange { get { return new Color(System.Drawing.Color.DarkOrange); } }
		public static Color Gold { get { return new Color(System.Drawing.Color.Gold); } }
		public static Color Gray { get { return new Color(System.Drawing.Color.Gray); } }
		public static Color LightGreen { get { return new Color(System.Drawing.Color.LightGreen); } }
		public static Color Red { get { return new Color(System.Drawing.Color.Red); } }
		public static Color SkyBlue { get { return new Color(System.Drawing.Color.SkyBlue); } }
		public static Color White { get { return new Color(System.Drawing.Color.White); } }
		public static Color Yellow { get { return new Color(System.Drawing.Color.Yellow); } }
	}

	public class GraphicsDevice
	{
		internal readonly Bitmap Surface;
		internal readonly System.Drawing.Graphics Canvas;

		public RenderState RenderState { get; } = new RenderState();
		public VertexDeclaration VertexDeclaration { get; set; }
		public Viewport Viewport { get { return new Viewport { Width = Surface.Width, Height = Surface.Height }; } }

		internal GraphicsDevice(int width, int height)
		{
			Surface = new Bitmap(width, height);
			Canvas = System.Drawing.Graphics.FromImage(Surface);
			Canvas.TextRenderingHint = TextRenderingHint.AntiAlias;
		}

		public void Clear(Color color)
		{
			Canvas.Clear(color.Value);
		}

		// Draws nothing, but as a device would, takes numVertices vertices from vertexOffset on
		public void DrawUserIndexedPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int numVertices, short[] indexData, int indexOffset, int primitiveCount)
		{
			if (vertexOffset + numVertices > vertexData.Length)
				throw new ArgumentOutOfRangeException("numVertices");
		}
	}

	public class RenderState
	{
		public bool DepthBufferEnable { get; set; }
	}

	public struct Viewport
	{
		public int Width { get; set; }
		public int Height { get; set; }
	}

	public enum PrimitiveType
	{
		TriangleList
	}

	public struct VertexElement
	{
	}

	public class VertexDeclaration
	{
		public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements)
		{
		}
	}

	public struct VertexPositionTexture
	{
		public static readonly VertexElement[] VertexElements = new VertexElement[0];

		public Vector3 Position;
		public Vector2 TextureCoordinate;

		public VertexPositionTexture(Vector3 position, Vector2 textureCoordinate)
		{
			Position = position;
			TextureCoordinate = textureCoordinate;
		}
	}

	public class EffectPool
	{
	}

	public class EffectPass
	{
		public void Begin() { }
		public void End() { }
	}

	public class EffectTechnique
	{
		public EffectPass[] Passes { get; } = { new EffectPass() };
	}

	public class BasicEffect
	{
		public Vector3 DiffuseColor { get; set; }
		public Matrix View { get; set; }
		public Matrix Projection { get; set; }
		public Matrix World { get; set; }
		public float Alpha { get; set; }
		public EffectTechnique CurrentTechnique { get; } = new EffectTechnique();

		public BasicEffect(GraphicsDevice device, EffectPool effectPool)
		{
		}

		public void EnableDefaultLighting() { }
		public void Begin() { }
		public void End() { }
	}

	// Models load as blank placeholders: no meshes
	public class Model
	{
		public ModelMesh[] Meshes { get; } = new ModelMesh[0];
	}

	public class ModelMesh
	{
		public BasicEffect[] Effects { get; } = new BasicEffect[0];

		public void Draw() { }
	}

	public class SpriteFont
	{
		static readonly System.Drawing.Graphics Measurer = System.Drawing.Graphics.FromImage(new Bitmap(1, 1));

		internal readonly Font Font;

		internal SpriteFont(Font font)
		{
			Font = font;
		}

		public Vector2 MeasureString(string text)
		{
			SizeF size = Measurer.MeasureString(text, Font, PointF.Empty, StringFormat.GenericTypographic);
			return new Vector2(size.Width, size.Height);
		}
	}

	public enum SpriteEffects
	{
		None
	}

	public class SpriteBatch
	{
		readonly GraphicsDevice device;

		public SpriteBatch(GraphicsDevice graphicsDevice)
		{
			device = graphicsDevice;
		}

		/// <summary>
		/// Begin and End do nothing here, and DrawString paints at once. XNA's SpriteBatch instead
		/// queues sprites until End and throws if DrawString comes outside Begin and End.
		/// </summary>
		public void Begin() { }
		public void End() { }

		// Draw the text turned by rotation and scaled about origin, which lands on position
		public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
		{
			System.Drawing.Graphics canvas = device.Canvas;
			GraphicsState state = canvas.Save();
			canvas.TranslateTransform(position.X, position.Y);
			canvas.RotateTransform((float)(rotation * 180 / Math.PI));
			canvas.ScaleTransform(scale, scale);
			using (Brush brush = new SolidBrush(color.Value))
				canvas.DrawString(text, spriteFont.Font, brush, -origin.X, -origin.Y, StringFormat.GenericTypographic);
			canvas.Restore(state);
		}
	}
}

namespace Microsoft.Xna.Framework.Content
{
	public class ContentLoadException : Exception
	{
		public ContentLoadException(string message) : base(message) { }
	}

	// Loads an asset from the file of that name, whatever its extension, under the program's folder
	public class ContentManager
	{
		public ContentManager(IServiceProvider serviceProvider)
		{
		}

		/// <summary>
		/// XNA reads built .xnb assets from RootDirectory and returns the same object for a name
		/// already loaded. This stub instead reads a matching file anew on every call, and any type
		/// but SpriteFont gets a Model, so asking for another type throws InvalidCastException.
		/// </summary>
		public T Load<T>(string assetName)
		{
			string directory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetDirectoryName(assetName));
			string[] files = Directory.Exists(directory) ? Directory.GetFiles(directory, Path.GetFileName(assetName) + ".*") : new string[0];
			if (files.Length == 0)
				throw new ContentLoadException("File not found: " + assetName);

			if (typeof(T) == typeof(SpriteFont))
			{
				// A font description: its font name and size
				XElement description = XElement.Load(files[0]);
				return (T)(object)new SpriteFont(new Font((string)description.Element("FontName"), (float)description.Element("Size"), GraphicsUnit.Pixel));
			}
			return (T)(object)new Model();
		}

		// Nothing loaded holds anything that needs releasing
		public void Unload()
		{
		}
	}
}
