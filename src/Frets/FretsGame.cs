using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Frets.Interface;
using FmodEx;
using Frets.Game;
using System.IO;

namespace Frets
{
	// Main Frets class
	public class FretsGame : Microsoft.Xna.Framework.Game
	{
		// Mode that this game is in
		private enum GameMode
		{
			InMenu,
			PlayingGame
		}
		private GameMode CurrentMode = GameMode.InMenu;

		Menus Menus;
		
		GraphicsDeviceManager graphics;
		ContentManager content;
		Fmod SoundSystem;
		Frets.Game.Game CurrentGame;
		
		public FretsGame()
		{
			graphics = new GraphicsDeviceManager(this);
			content = new ContentManager(Services);
		}

		// Initialize the Frets game
		protected override void Initialize()
		{
			SoundSystem = new Fmod();
			CurrentGame = new Frets.Game.Game(SoundSystem, Path.GetDirectoryName(Environment.ExpandEnvironmentVariables(Properties.Settings.Default.FretsDataPath)));

			// Create the game menus
			Menus = new Menus(CurrentGame);
			
			Menus.CurrentMenu = new Menus.MenuItem(null);
			Menus.MenuItem menuPlay = new Menus.MenuItem(Menus.CurrentMenu, "Play Game");
			menuPlay.Tag = "";
			menuPlay.Entered += SongsMenu_Entered;
			Menus.CurrentMenu.ChildMenus.Add(menuPlay);

			Menus.MenuItem optionsMenu = new Menus.MenuItem(Menus.CurrentMenu, "Options");
			Menus.CurrentMenu.ChildMenus.Add(optionsMenu);
			optionsMenu.ChildMenus.Add(new Menus.MenuItem(optionsMenu, "Game Options"));
			optionsMenu.ChildMenus.Add(new Menus.MenuItem(optionsMenu, "Video Options"));
			optionsMenu.ChildMenus.Add(new Menus.MenuItem(optionsMenu, "Sound Options"));

			Menus.MenuItem menuQuit = new Menus.MenuItem(Menus.CurrentMenu, "Quit");
			menuQuit.Entered += delegate(object sender, EventArgs e) { Exit(); };
			Menus.CurrentMenu.ChildMenus.Add(menuQuit);
			// Start on "Play Game" rather than "Options"
			Menus.SelectedMenu = Menus.CurrentMenu.ChildMenus[0];
			
			// Do not put any code below this line
			base.Initialize();
		}
		
		// Load menu for chosen directory
		private void SongsMenu_Entered(object sender, EventArgs e)
		{
			Menus.MenuItem menu = sender as Menus.MenuItem;
			menu.ChildMenus.Clear();

			foreach (string dir in CurrentGame.GetDirectories(menu.Tag as string))
			{
				Menus.MenuItem menuDir = new Menus.MenuItem(menu, Path.GetFileName(dir), dir);
				menu.ChildMenus.Add(menuDir);
				menuDir.Entered += SongsMenu_Entered;
			}

			foreach (Song song in CurrentGame.GetSongs(menu.Tag as string))
			{
				Menus.MenuItem menuSong = new Menus.MenuItem(menu, song.Name, song);
				menu.ChildMenus.Add(menuSong);
				menuSong.Entered += SelectSongDifficulty;
			}
		}

		// Load song difficulty menu
		private void SelectSongDifficulty(object sender, EventArgs e)
		{
			Menus.MenuItem menu = sender as Menus.MenuItem;
			Song songToPlay = menu.Tag as Song;
			songToPlay.LoadNotes(); // Load the notes to get the available difficulties
			menu.ChildMenus.Clear();

			Song.Notes.DifficultyModes difficulties = songToPlay.AvailableDifficulties;
			foreach (var difficultyOption in new Song.Notes.DifficultyModes[] {
				    Song.Notes.DifficultyModes.Amazing,
				    Song.Notes.DifficultyModes.Medium,
				    Song.Notes.DifficultyModes.Easy,
				    Song.Notes.DifficultyModes.Supaeasy
				})
			{
				if ((difficulties & difficultyOption) == 0) // Is the selected difficulty available?
					continue;

				Menus.MenuItem menuDifficulty = new Menus.MenuItem(menu, difficultyOption.ToString());
				menu.ChildMenus.Add(menuDifficulty);
				menuDifficulty.Entered += delegate(object sender2, EventArgs e2) {
					// Ignition! :O)
					CurrentGame.LoadSong(songToPlay);
					CurrentGame.StartSong(difficultyOption);
					CurrentMode = GameMode.PlayingGame;
				};
			}
		}

		/// <summary>
		/// LoadContent will be called once per game and is the place to load
		/// all of your content.
		/// </summary>
		protected override void LoadGraphicsContent(bool loadAllContent)
		{
			Menus.LoadContent(content, graphics);
			CurrentGame.LoadContent(content, graphics);
		}

		/// <summary>
		/// UnloadContent will be called once per game and is the place to unload
		/// all content.
		/// </summary>
		protected override void UnloadGraphicsContent(bool unloadAllContent)
		{
			if (unloadAllContent)
			{
				content.Unload();
			}
		}
		KeyboardState LastUpdateKeyboardState;

		/// <summary>
		/// Allows the game to run logic such as updating the world,
		/// checking for collisions, gathering input, and playing audio.
		/// </summary>
		protected override void Update(GameTime gameTime)
		{
			// Allows the game to exit
			if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
				this.Exit();

			KeyboardState keyboardState = Keyboard.GetState();

			switch (CurrentMode)
			{
				case GameMode.InMenu:
					if (keyboardState.IsKeyDown(Keys.Down) && LastUpdateKeyboardState.IsKeyUp(Keys.Down))
						Menus.MoveDown();

					if (keyboardState.IsKeyDown(Keys.Up) && LastUpdateKeyboardState.IsKeyUp(Keys.Up))
						Menus.MoveUp();
					
					if (keyboardState.IsKeyDown(Keys.Enter) && LastUpdateKeyboardState.IsKeyUp(Keys.Enter))
						Menus.Enter();
					
					if (keyboardState.IsKeyDown(Keys.Escape) && LastUpdateKeyboardState.IsKeyUp(Keys.Escape))
						Menus.GoBack();
					
					break;

				case GameMode.PlayingGame:
					CurrentGame.Fret0Pressed = keyboardState.IsKeyDown(Keys.F5);
					CurrentGame.Fret1Pressed = keyboardState.IsKeyDown(Keys.F6);
					CurrentGame.Fret2Pressed = keyboardState.IsKeyDown(Keys.F7);
					CurrentGame.Fret3Pressed = keyboardState.IsKeyDown(Keys.F8);
					CurrentGame.Fret4Pressed = keyboardState.IsKeyDown(Keys.F9);
					CurrentGame.Pick0Pressed = keyboardState.IsKeyDown(Keys.Enter);

					CurrentGame.Update();
					break;
			}
			
			LastUpdateKeyboardState = keyboardState;
			
			base.Update(gameTime);
		}

		/// <summary>
		/// This is called when the game should draw itself.
		/// </summary>
		protected override void Draw(GameTime gameTime)
		{
			// Clear the backbuffer
			graphics.GraphicsDevice.Clear(Color.CornflowerBlue);

			switch (CurrentMode)
			{
				case GameMode.InMenu:
					Menus.Draw(graphics);
					break;
				
				case GameMode.PlayingGame:
					CurrentGame.Draw(graphics);
					break;
			}
			
			base.Draw(gameTime);
		}
	}
}
