// Stand-in for the phone's Microsoft.Xna.Framework.GamerServices (Xbox LIVE profiles, guide
// and marketplace). MonoGame has no such namespace; the game imports it and calls none of its
// members, so it is declared empty here.
namespace Microsoft.Xna.Framework.GamerServices
{
}
