/*
 * Navigates a tree of MenuItem nodes and draws the current node's children as a centred list, with
 * the selected one in white and the rest in gray. The move, enter and back calls update
 * CurrentMenu and SelectedMenu and play a sound. Each node remembers its last selected child, so
 * returning to it restores the highlight. LoadContent must run before Draw, and CurrentMenu must
 * have children before a move.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Collections.Generic;
using Frets.Game;

namespace Frets.Interface
{
    internal class Menus
    {
        private readonly Game.Game FretsGame;
        private SpriteBatch ForegroundBatch;
        private SpriteFont MainFont;

        /// <summary>
        /// The node whose children are listed; Draw shows only a black screen while it is null.
        /// </summary>
        private MenuItem currentMenu;
        private MenuItem selectedMenu;

        public Menus(Game.Game fretsGame)
        {
            FretsGame = fretsGame;
        }

        public MenuItem CurrentMenu
        {
            get { return currentMenu; }
            set { currentMenu = value; }
        }

        public MenuItem SelectedMenu
        {
            get { return selectedMenu; }
            set { selectedMenu = value; }
        }

        public void LoadContent(ContentManager content, GraphicsDeviceManager graphics)
        {
            ForegroundBatch = new SpriteBatch(graphics.GraphicsDevice);

            MainFont = content.Load<SpriteFont>("Content/Fonts/MainFont");
        }

        public void Draw(GraphicsDeviceManager graphics)
        {
            graphics.GraphicsDevice.Clear(Color.Black);

            if (CurrentMenu == null)
                return;

            float totalHeight = 0;
            foreach (var item in CurrentMenu.ChildMenus)
            {
                totalHeight += MainFont.MeasureString(item.Text).Y;
            }
            // Halved because every string is drawn at scale 0.5 below, so this is the on-screen
            // height of the whole list.
            totalHeight *= 0.5f;

            ForegroundBatch.Begin();

            // The origin centres each string across and puts its top on its point. With a 720-pixel
            // viewport and three items measuring 40 each, the total is 60 and the items start at 330,
            // 350 and 370.
            float currentHeight = (graphics.GraphicsDevice.Viewport.Height - totalHeight) / 2;

            foreach (var item in CurrentMenu.ChildMenus)
            {
                var size = MainFont.MeasureString(item.Text);

                ForegroundBatch.DrawString(MainFont, item.Text, 
                    new Vector2(graphics.GraphicsDevice.Viewport.Width / 2f, currentHeight),
                    item == SelectedMenu ? Color.White : Color.Gray, 
                    0, new Vector2(size.X / 2, 0), 0.5f, SpriteEffects.None, 0.5f);

                currentHeight += size.Y * 0.5f;
            }

            ForegroundBatch.End();
        }

        public void MoveUp()
        {
            Move(-1);
        }

        public void MoveDown()
        {
            Move(1);
        }

        private void Move(int direction)
        {
            // Wraps around; adding Count keeps the sum non-negative, so with three children,
            // moving up from index 0 gives (0 - 1 + 3) % 3 = 2.
            SelectedMenu = CurrentMenu.ChildMenus[(CurrentMenu.ChildMenus.IndexOf(SelectedMenu) + direction + CurrentMenu.ChildMenus.Count) % CurrentMenu.ChildMenus.Count];
            // Recorded on the current node so that Enter and GoBack can restore this highlight
            // later.
            CurrentMenu.LastSelectedItem = SelectedMenu;

            FretsGame.SoundEffects.Crunch.Play();
        }

        public void Enter()
        {
            CurrentMenu = SelectedMenu;
            // Handlers run with the new node already current, before the leaf check below.
            CurrentMenu.OnEntered(new EventArgs());

            if (CurrentMenu.ChildMenus.Count > 0)
            {
                FretsGame.SoundEffects.MenuIn.Play();
            }
            else
            {
                // A node without children acts as a command: its Entered event has fired, but the
                // view stays on the parent and the Mistake sound plays.
                CurrentMenu = CurrentMenu.Parent;
                FretsGame.SoundEffects.Mistake.Play();
            }
            SelectedMenu = CurrentMenu.LastSelectedItem;
        }

        public void GoBack()
        {
            if (CurrentMenu.Parent == null)
            {
                FretsGame.SoundEffects.Mistake.Play();
            }
            else
            {
                CurrentMenu = CurrentMenu.Parent;
                FretsGame.SoundEffects.MenuOut.Play();
            }
            SelectedMenu = CurrentMenu.LastSelectedItem;
        }

        public class MenuItem
        {
            private MenuItem lastSelectedItem;
            private string text;
            private List<MenuItem> childMenus;
            private Object tag;
            private MenuItem parent;

            internal MenuItem LastSelectedItem
            {
                // With nothing recorded yet, falls back to the first child, or to null for a node
                // without children.
                get { return lastSelectedItem ?? (ChildMenus.Count > 0 ? ChildMenus[0] : null); }
                set { lastSelectedItem = value; }
            }

            public string Text
            {
                get { return text; }
                set { text = value; }
            }

            public List<MenuItem> ChildMenus
            {
                get { return childMenus; }
            }

            public Object Tag
            {
                get { return tag; }
                set { tag = value; }
            }

            public MenuItem Parent
            {
                get { return parent; }
                set { parent = value; }
            }

            public MenuItem(MenuItem parent, string text, Object tag)
            {
                // Only links upward; the caller must add this item to the parent's ChildMenus for
                // it to appear in the list.
                this.parent = parent;
                this.text = text;
                this.tag = tag;
                childMenus = new List<MenuItem>();
            }

            public MenuItem(MenuItem parent, string text)
                : this(parent, text, null)
            {
            }

            public MenuItem(MenuItem parent)
                : this(parent, null)
            {
            }

            public event EventHandler Entered;

            /// <summary>
            /// Enter calls this each time the item is chosen; it does nothing when no handler is
            /// attached.
            /// </summary>
            internal virtual void OnEntered(EventArgs e)
            {
                if (Entered != null)
                    Entered(this, e);
            }
        }
    }
}
