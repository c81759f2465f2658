/*
 * These xUnit tests drive one shared Game1 frame by frame. They use reflection to reach its
 * private grid, inject touches through PhoneInput's AddEvent handle, and inspect MonoGame's
 * internal list of playing sound instances. GameFixture runs the first frame once and records the
 * sounds it started. Each test's constructor clears the grid, so every test starts with no lit
 * cells. Assertions read grid state, pitches, or back-buffer pixels sampled at cell centres.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input.Touch;
using Xunit;

namespace ToneMatrix.Tests
{
    // MonoGame runs one Game at a time: a later one gets no audio once the first is disposed,
    // and its game loop can crash while the first is alive. So all tests share one Game1.
    public class GameFixture
    {
        public readonly Game1 Game = new Game1();
        public readonly List<(SoundEffect, float)> FirstFrameSounds;

        public GameFixture()
        {
            // The way the phone-input stand-in lets mouse touches make gestures.
            TouchPanel.EnableMouseGestures = true;
            // The first frame runs here, once, so its sounds are captured before any test adds to
            // the playing list.
            Game.RunOneFrame();
            // The private _effect field tells which loaded SoundEffect an instance plays, so tests
            // can compare it with a content asset.
            FieldInfo effect = typeof(SoundEffectInstance).GetField("_effect", BindingFlags.NonPublic | BindingFlags.Instance);
            // Pitch -1.0 is the bottom of XNA's -1 to 1 range, one octave down.
            FirstFrameSounds = GameTests.Playing().ConvertAll(sound => ((SoundEffect)effect.GetValue(sound), sound.Pitch));
        }
    }

    /// <summary>
    /// Every class in the "Game" collection shares one GameFixture instance, and xUnit runs them
    /// one after another.
    /// </summary>
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }

    [Collection("Game")]
    public class GameTests
    {
        /// <summary>
        /// After Back is released, this lets SDL process the button-up before later frames run.
        /// </summary>
        [DllImport("libSDL2-2.0.so.0")] static extern void SDL_PumpEvents();

        readonly GameFixture fixture;
        readonly Game1 game;
        readonly Matrix pad;

        public GameTests(GameFixture fixture)
        {
            this.fixture = fixture;
            game = fixture.Game;
            // This is the game's own grid object, so changes made here are seen by the next frame.
            pad = (Matrix)typeof(Game1).GetField("pad", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
            // The fixture is shared, so cells lit by an earlier test would otherwise stay lit.
            pad.clear();
        }

        /// <summary>
        /// This returns the live list, so a count taken before a step can be compared with the list
        /// afterwards.
        /// </summary>
        internal static List<SoundEffectInstance> Playing() =>
            (List<SoundEffectInstance>)typeof(SoundEffect).Assembly
                .GetType("Microsoft.Xna.Framework.Audio.SoundEffectInstancePool")
                .GetField("_playingInstances", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        // Runs a frame and reads what it drew.
        Color[] Frame()
        {
            game.RunOneFrame();
            // The back buffer is 800 by 480 pixels; 16 cells of 48 pixels cover x 0 to 767.
            Color[] screen = new Color[800 * 480];
            game.GraphicsDevice.GetBackBufferData(screen);
            return screen;
        }

        // Hands TouchPanel a mouse touch the way the phone-input stand-in does.
        static void Touch(TouchLocationState state, float x, float y)
        {
            PhoneInput.addEvent.Invoke(null, new object[] { 0, state, new Vector2(x, y), true });
        }

        /// <summary>
        /// Press and release come in separate frames, unmoved, so the gesture code reports a tap.
        /// </summary>
        void Tap(float x, float y)
        {
            Touch(TouchLocationState.Pressed, x, y);
            game.RunOneFrame();
            Touch(TouchLocationState.Released, x, y);
            game.RunOneFrame();
        }

        /// <summary>
        /// Cells are scanned column by column, so results are ordered by x, then y.
        /// </summary>
        List<(int, int)> Lit()
        {
            List<(int, int)> lit = new List<(int, int)>();
            for (int x = 0; x < 16; x++)
                for (int y = 0; y < 10; y++)
                    if (pad.nodes[x, y].isSet())
                        lit.Add((x, y));
            return lit;
        }

        [Fact]
        public void StartPlaysStartSoundAnOctaveDownAndDrawsGrid()
        {
            SoundEffect start = game.Content.Load<SoundEffect>("sound/start");
            Assert.Equal(new[] { (start, -1.0f) }, fixture.FirstFrameSounds);

            Color[] screen = Frame();
            Color At(int x, int y) => screen[y * 800 + x];
            for (int x = 0; x < 16; x++)
                for (int y = 0; y < 10; y++)
                    Assert.Equal(Color.Black, At(x * 48 + 24, y * 48 + 24));
        }

        [Fact]
        public void SweepStepsEveryFourthFramePlaysLitCellsAndWraps()
        {
            pad.playColumn = 14;
            // Zeroing the accumulated time makes the step fall on a known frame.
            pad.elapsedTime = 0;
            pad.nodes[14, 0].toggle();
            pad.nodes[14, 9].toggle();
            pad.nodes[15, 5].toggle();
            pad.nodes[0, 3].toggle();
            List<SoundEffectInstance> playing = Playing();
            int before = playing.Count;
            GameTime frame = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(33));

            for (int i = 0; i < 3; i++)
                pad.Update(frame);
            Assert.Equal(14, pad.playColumn);
            Assert.Equal(before, playing.Count);
            pad.Update(frame);
            // With 33 ms frames, the column advances on the fourth update, not the third.
            Assert.Equal(15, pad.playColumn);
            // The step sounds column 14, the one being left: row 0 at 0.4043, then row 9 at -1.0.
            Assert.Equal(new[] { 0.4043f, -1.0f }, playing.GetRange(before, playing.Count - before).ConvertAll(s => s.Pitch));

            for (int i = 0; i < 4; i++)
                pad.Update(frame);
            Assert.Equal(0, pad.playColumn);
            // The column wraps from 15 to 0 and sounds only cell (15,5), at -0.181; (0,3) has not
            // played yet.
            Assert.Equal(-0.181f, Assert.Single(playing.GetRange(before + 2, playing.Count - before - 2)).Pitch);

            // Row 3 is now lit in every column, so both sampled columns have a lit cell there.
            for (int x = 1; x < 16; x++)
                pad.nodes[x, 3].toggle();
            Color[] screen = Frame();
            Color At(int x, int y) => screen[(y * 48 + 24) * 800 + x * 48 + 24];
            // The modulo keeps the next column in range when the sweep is at 15.
            int column = pad.playColumn, other = (column + 1) % 16;
            Assert.Equal(Color.Blue, At(column, 3));
            Assert.Equal(Color.Black, At(column, 4));
            Assert.Equal(Color.White, At(other, 3));
            Assert.Equal(Color.Black, At(other, 4));
        }

        [Fact]
        public void TapTogglesTheCellUnderItAndEdgesGoLeftAndUp()
        {
            // Pixel (260,366) gives 260/48 = 5 and 366/48 = 7, so cell (5,7).
            Tap(5 * 48 + 20, 7 * 48 + 30);
            Assert.Equal(new[] { (5, 7) }, Lit());
            // Pixel (241,383) is in the same cell, so the tap turns it off again.
            Tap(5 * 48 + 1, 7 * 48 + 47);
            Assert.Empty(Lit());

            // Pixel (48,96) lies on both boundaries and lands in (0,1), the cell to the left and
            // above.
            Tap(48, 96);
            Assert.Equal(new[] { (0, 1) }, Lit());
            // x = 780 is past the grid's right edge, so nothing toggles.
            Tap(780, 100);
            Assert.Equal(new[] { (0, 1) }, Lit());
        }

        [Fact]
        public void DragClearsTheGrid()
        {
            pad.nodes[0, 0].toggle();
            pad.nodes[7, 4].toggle();
            pad.nodes[15, 9].toggle();

            // Press, move, and release make a drag. The assertion expects all cells cleared, even
            // those away from its path.
            Touch(TouchLocationState.Pressed, 100, 100);
            game.RunOneFrame();
            Touch(TouchLocationState.Moved, 200, 150);
            game.RunOneFrame();
            Touch(TouchLocationState.Released, 200, 150);
            game.RunOneFrame();

            Assert.Empty(Lit());
        }

        // Holds Back down on a virtual game controller; gives up after 100 frames.
        class BackButton : GameComponent
        {
            public int Frames;
            /// <summary>
            /// Opens a second virtual controller shaped like PhoneInput's: type 1, 6 axes, 15
            /// buttons.
            /// </summary>
            public readonly IntPtr Controller = PhoneInput.SDL_JoystickOpen(PhoneInput.SDL_JoystickAttachVirtual(1, 6, 15, 0));
            public BackButton(Game game) : base(game) { }
            public override void Update(GameTime gameTime)
            {
                PhoneInput.SDL_JoystickSetVirtualButton(Controller, 4, 1);
                // The exit at frame 100 bounds the test, which then fails its range check.
                if (++Frames == 100)
                    Game.Exit();
            }
        }

        [Fact]
        public void BackExitsTheGame()
        {
            BackButton back = new BackButton(game);
            game.Components.Add(back);

            game.Run();
            // The component and the held button would otherwise end later runs.
            game.Components.Remove(back);
            PhoneInput.SDL_JoystickSetVirtualButton(back.Controller, 4, 0);
            SDL_PumpEvents();

            // A count of 1 to 99 means Back stopped the game before the fallback exit.
            Assert.InRange(back.Frames, 1, 99);
        }
    }
}
