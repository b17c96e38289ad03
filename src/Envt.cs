/*
 * Two helpers: a looping music track held by its own content manager, and a vertical text menu.
 * The menu keeps a selected index and a highlight bar. Each update the bar slides 3 units toward
 * the selected row and widens by 20 up to 260. Callers read selectText after Update to learn which
 * item was chosen, and Select clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace AirKnight
{
    public class SongLoader : IDisposable
    {
        ContentManager content;
        public Microsoft.Xna.Framework.Audio.SoundEffect gameMusic;
        public Microsoft.Xna.Framework.Audio.SoundEffectInstance gameMusicInstance;
        public string currentSong;

        public SongLoader(IServiceProvider serviceProvider, string songFile, string songName)
        {
            // A separate manager lets Dispose unload this track's content without unloading assets
            // held by other managers.
            content = new ContentManager(serviceProvider, "Content");
            gameMusic = content.Load<Microsoft.Xna.Framework.Audio.SoundEffect>(songFile);
            gameMusicInstance = gameMusic.CreateInstance();
            gameMusicInstance.IsLooped = true;
            currentSong = songName;
        }

        public void Dispose()
        {
            // The instance is disposed before the effect it was created from.
            gameMusicInstance.Dispose();
            gameMusic.Dispose();
            content.Unload();
        }
    }

    public class Menu
    {
        Vector2 position;

        float cursorPosition;
        float cursorDrawingWidth;
        public int selected;
        List <string> items = new List<string>();
        public List <string> subItems = new List<string>();
        public string selectText = "";
        public bool enabled = true;
        public float alpha = 1;

        public Menu(Vector2 position)
        {
            this.position = position;
            // Rows are 30 units apart and the cursor centre sits 20 below a row's top; for
            // example, row 2 of a menu at Y=100 gives 160.
            cursorPosition = position.Y + (selected * 30) + 20;
        }

        public void AddItem(string text)
        {
            items.Add(text);
            // The empty sub-text keeps subItems index-aligned with items, which Draw relies on.
            subItems.Add("");
        }

        public void AddItem(string text, string subText)
        {
            items.Add(text);
            subItems.Add(subText);
        }

        public void Select(int sel)
        {
            selected = sel;
            selectText = "";
            cursorPosition = position.Y + (selected * 30) + 20;
        }

        public void Update(GameTime gameTime, ScreenManager sm)
        {
            if (enabled)
            {
                if (sm.IsEnterMenu())
                {
                    // selectText stays set until Select is called, so it reads as a choice on
                    // every later frame as well.
                    selectText = items[selected];
                    sm.SelectCursor();
                }

                if (sm.IsBackMenu()) 
                {
                    // Back acts as choosing the last item, but only when that item is labelled
                    // Back or Exit.
                    if (items[items.Count - 1] == "Back" || items[items.Count - 1] == "Exit")
                    {
                        selectText = items[items.Count - 1];
                        sm.SelectCursor();
                    }
                }

                if (sm.IsDownMenu())
                {
                    sm.MoveCursor();
                    selected++;
                    // Zeroing the width replays the bar's widening on every move.
                    cursorDrawingWidth = 0;
                    if (selected >= items.Count)
                    {
                        // On a wrap the cursor jumps straight to the new row instead of sliding
                        // across the whole list.
                        selected = 0;
                        cursorPosition = position.Y + (selected * 30) + 20;
                    }

                }

                if (sm.IsUpMenu())
                {
                    sm.MoveCursor();
                    selected--;
                    cursorDrawingWidth = 0;
                    if (selected < 0)
                    {
                        selected = items.Count - 1;
                        cursorPosition = position.Y + (selected * 30) + 20;
                    }

                }

                if (cursorDrawingWidth < 260)
                    cursorDrawingWidth += 20;

                // Cursor and target always differ by a multiple of 3, so the 3-unit steps land
                // exactly; a one-row move takes 10 updates.
                if (cursorPosition < position.Y + (selected * 30) + 20)
                    cursorPosition += 3;
                if (cursorPosition > position.Y + (selected * 30) + 20)
                    cursorPosition -= 3;

            }
        }

        public void Draw(GameTime gameTime, ScreenManager sm)
        {
            // A translucent bar behind the selected row, 38 tall, starting 20 above the cursor
            // centre; alpha fades the whole menu.
            sm.SpriteBatch.Draw(sm.BlankTexture, new Rectangle((int)position.X - 10,
                (int)cursorPosition - 20, (int)cursorDrawingWidth, 38), Color.White * 0.2f * alpha);

            // A thin red marker at the bar's left edge.
            sm.SpriteBatch.Draw(sm.BlankTexture, new Rectangle((int)position.X - 10,
                (int)cursorPosition - 23, 4, 46), Color.Red * 0.6f * alpha);

            for (int i = 0; i < items.Count; i++)
            {
                // Each string is drawn twice: a faint copy 2 units down and right as a shadow,
                // then the full text. Sub-texts form a second column 300 units to the right.
                sm.SpriteBatch.DrawString(sm.Font, items[i], position + new Vector2(2, 2 + (i * 30)), Color.White * 0.4f * alpha);
                sm.SpriteBatch.DrawString(sm.Font, subItems[i], position + new Vector2(302, 2 + (i * 30)), Color.White * 0.4f * alpha);

                sm.SpriteBatch.DrawString(sm.Font, items[i], position + new Vector2(0, (i * 30)), Color.White * alpha);
                sm.SpriteBatch.DrawString(sm.Font, subItems[i], position + new Vector2(300, (i * 30)), Color.White * alpha);
            }
        }
        
    }

}
