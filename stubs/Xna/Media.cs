// Stand-in for XNA Framework 3.1: the game imports this namespace but calls nothing in it; no music is played.
namespace Microsoft.Xna.Framework.Media
{
    public static class MediaPlayer
    {
    }
}
