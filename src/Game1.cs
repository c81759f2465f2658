using System;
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
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        Matrix pad;

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.SupportedOrientations = DisplayOrientation.LandscapeLeft;

            Content.RootDirectory = "Content";

            // 333333 ticks is 33.3 ms, so Update runs about 30 times a second and the step timer
            // advances in roughly 33 ms jumps.
            TargetElapsedTime = TimeSpan.FromTicks(333333);
            InactiveSleepTime = TimeSpan.FromSeconds(1);
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // Only taps and free drags are reported; any drag, however short, clears the whole
            // grid.
            TouchPanel.EnabledGestures = GestureType.FreeDrag | GestureType.Tap;
            base.Initialize();

            // The grid must exist before the first Update, which calls pad.Update unconditionally.
            pad = new Matrix();

            SoundEffect begin = Content.Load<SoundEffect>("sound/start");
            SoundEffect sound = Content.Load<SoundEffect>("sound/piano");
        
            
            pad.Initialize(Content.Load<Texture2D>("img/tone"), sound);

            // A pitch of -1.0 plays the start sound one octave down at full volume and centre pan.
            begin.Play(1.0f, -1.0f, 0);
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Allows the game to exit
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                this.Exit();
            
            base.Update(gameTime);

            // The sweep advances before this frame's taps are applied, so a cell lit now sounds no
            // earlier than the next step.
            pad.Update(gameTime);
            UpdateMatrix(gameTime);
            
        }
        private void UpdateMatrix(GameTime gameTime)
        {
            // All queued gestures are drained each frame; unread ones would pile up and be handled
            // late.
            while (TouchPanel.IsGestureAvailable)
            {
                GestureSample gesture = TouchPanel.ReadGesture();
                if (gesture.GestureType == GestureType.Tap)
                {

                    pad.getTap(gesture.Position);

                }
                else if(gesture.GestureType == GestureType.FreeDrag)
                {
                    pad.clear();
                }
            }
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);

            base.Draw(gameTime);

            spriteBatch.Begin();
            pad.Draw(spriteBatch);
            spriteBatch.End();
            
        }
    }
}
