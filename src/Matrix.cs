/*
 * Runs a grid of tone cells as a looping step sequencer. Initialize must run first to build the
 * cells. Update then steps a play column across the grid and sounds its set cells, Draw highlights
 * that column, and getTap and clear change which cells are set. Cells are 48-pixel squares indexed
 * [column, row].
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

namespace ToneMatrix
{
    class Matrix
    {
        public Node[,] nodes;
        public int ys = 10;
        public int xs = 16;
        /// <summary>
        /// Milliseconds a column must exceed before the sequencer moves on.
        /// </summary>
        public int toneTime = 115;
        public int elapsedTime;
        public int playColumn;

        public void Initialize(Texture2D tonetexture, SoundEffect toneSound)
        {
            
            nodes = new Node[xs,ys];
       
            
            for (int x = 0; x < xs; x++)
            {
                for (int y = 0; y < ys; y++)
                {
                    Vector2 position = new Vector2(x * 48, y * 48 );
                    nodes[x,y] = new Node(toneSound, position, tonetexture);
                }
            }
        }

        public void Update(GameTime gameTime)
        {
            // Only whole milliseconds are added, so a 33.33 ms frame adds 33; the fourth such
            // frame reaches 132, passes 115 and fires.
            elapsedTime = elapsedTime + (int)gameTime.ElapsedGameTime.TotalMilliseconds;

            if (elapsedTime > toneTime)
            {
                for (int y = 0; y < ys; y++)
                {
                    if (nodes[playColumn,y].isSet() == true)
                        nodes[playColumn, y].Play();
                }
                // Any time past the threshold is dropped, not carried over, and the modulo wraps
                // column 15 back to 0.
                elapsedTime = 0;
                playColumn = (playColumn + 1)%xs;
            }
             
            
        }
        public void Draw(SpriteBatch spriteBatch)
        {
            for (int x = 0; x < xs; x++)
            {
                for (int y = 0; y < ys; y++)
                {
                    // Only the play column gets a coloured tint; each node scales it by its
                    // lighting, so unset cells stay near black.
                    if (x == playColumn)
                    {
                        if (nodes[x,y].isSet())
                            nodes[x,y].Draw(spriteBatch, Color.Blue);
                        else
                            nodes[x, y].Draw(spriteBatch, Color.Silver);
                    }
                    else
                        nodes[x,y].Draw(spriteBatch, Color.White);
                }
            }
        }

        public void getTap(Vector2 tapPos)
        {
            
            for (int x = 0; x < xs; x++)
            {
                for (int y = 0; y < ys; y++)
                {
                    // The first column whose right edge reaches the tap, then the first row whose
                    // bottom edge reaches it, is toggled: a tap at (100, 60) fails columns 0 and
                    // 1, then picks nodes[2,1].
                    if (tapPos.X <= (x + 1)*48)
                    {
                        if (tapPos.Y <= (y + 1) * 48)
                        {
                            nodes[x,y].toggle();
                            return;
                        }
                    }
                }
            }
              
        }

        public void clear()
        {
            for (int x = 0; x < xs; x++)
            {
                for (int y = 0; y < ys; y++)
                {
                    // Toggling only set cells leaves every cell unset and dim.
                    if (nodes[x, y].isSet())
                        nodes[x, y].toggle();
                }
            }
        }
    }
}
