/*
 * Represents one grid cell that pairs an on/off state with a matching brightness and plays its
 * shared sound at a pitch chosen by its row.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace ToneMatrix
{
    public class Node
    {
        private float lighting;
        private bool isActive;
        private SoundEffect Tone;
        private Vector2 Position;
        private Texture2D Texture;

        /// <summary>
        /// Indexed by row; Play negates the value, so row 0 plays highest and row 9 lowest, e.g.
        /// row 3 (Y 144) gives pitch 0.1058.
        /// </summary>
        float [] pitches = new float[] { -0.4043f, -0.332f, -0.2495f,
            -0.1058f, 0.0f, 0.181f, 0.338f, 0.506f, 0.795f, 1.0f };

        public Node(SoundEffect tone, Vector2 position, Texture2D texture)
        {
            lighting = 0.001f;
            isActive = false;
            Tone = tone;
            Position = position;
            Texture = texture;

        }
        public void Update()
        {
            
        }
        public void Draw(SpriteBatch spriteBatch, Color tint)
        {
            // The tint is scaled by lighting, so a dim cell draws almost black whatever the tint.
            spriteBatch.Draw(Texture, Position, new Color(tint.ToVector3() * lighting));
        }

        public void Play()
        {
            if (isActive == false)
                return;
            Tone.Play(1.0f, -1.0f * pitches[(int)Position.Y / 48], 0);
        }

        public float getLighting()
        {
            return lighting;
        }
        public void toggle()
        {
            isActive = !isActive;
            // Lighting only ever holds these two literals, so the exact comparison keeps it in
            // step with isActive.
            if (lighting == 0.001f)
            {
                lighting = 1.0f;
            }
            else
            {
                lighting = .001f;
            }
        }
        public bool isSet()
        {
            return isActive;
        }
    }
}
