// Stand-in for the phone's touch screen and Back button, which a desktop has neither of: the
// left mouse button is the finger and Esc is Back. Touches go into MonoGame's own TouchPanel,
// whose gesture code makes the taps and drags; Back is button 4 of an SDL virtual game
// controller, which MonoGame opens as PlayerIndex.One.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace ToneMatrix
{
    class PhoneInput : GameComponent
    {
        const string Sdl = "libSDL2-2.0.so.0";
        [DllImport(Sdl)] internal static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [DllImport(Sdl)] internal static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport(Sdl)] internal static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);

        // TouchPanel.AddEvent is internal; there is no public way to hand it a touch.
        internal static readonly MethodInfo addEvent = typeof(TouchPanel).GetMethod("AddEvent",
            BindingFlags.Static | BindingFlags.NonPublic, null,
            new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2), typeof(bool) }, null);

        readonly IntPtr backButtonPad;
        bool fingerDown;

        public PhoneInput(Game game) : base(game)
        {
            TouchPanel.EnableMouseGestures = true;
            // Type 1 is a game controller; 6 axes and 15 buttons, of which button 4 is Back.
            backButtonPad = SDL_JoystickOpen(SDL_JoystickAttachVirtual(1, 6, 15, 0));
        }

        public override void Update(GameTime gameTime)
        {
            MouseState mouse = Mouse.GetState();
            bool down = mouse.LeftButton == ButtonState.Pressed;
            if (down || fingerDown)
            {
                TouchLocationState state = !down ? TouchLocationState.Released
                    : fingerDown ? TouchLocationState.Moved : TouchLocationState.Pressed;
                addEvent.Invoke(null, new object[] { 0, state, new Vector2(mouse.X, mouse.Y), true });
            }
            fingerDown = down;

            SDL_JoystickSetVirtualButton(backButtonPad, 4, (byte)(Keyboard.GetState().IsKeyDown(Keys.Escape) ? 1 : 0));
            base.Update(gameTime);
        }
    }
}
