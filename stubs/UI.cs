// Stand-in for the script host's API (ScriptHookVDotNet v3), not the library itself: nothing is
// drawn; what the script shows is recorded in the stand-in host's Shown list.
using System.Drawing;
using System.IO;

namespace GTA.UI
{
    public enum Font
    {
        ChaletLondon
    }

    public enum Alignment
    {
        Left
    }

    public static class Screen
    {
        public static void ShowHelpTextThisFrame(string helpText) => Host.Drawing.Add("help " + helpText);
    }

    public static class Notification
    {
        public static void PostTicker(string message, bool isImportant, bool cacheMessage = true) =>
            Host.Drawing.Add("ticker " + message);
    }

    public class TextElement
    {
        public string Caption;

        public TextElement(string caption, PointF position, float scale, Color color, Font font, Alignment alignment)
        {
            Caption = caption;
        }

        public void Draw() => Host.Drawing.Add("text " + Caption);
    }

    public class CustomSprite
    {
        readonly string filename;

        public CustomSprite(string filename, SizeF size, PointF position)
        {
            this.filename = filename;
        }

        public void Draw()
        {
            // As with a real texture, a file that isn't there is an error.
            if (!File.Exists(filename))
                throw new FileNotFoundException("Texture not found", filename);
            Host.Drawing.Add("sprite " + filename);
        }
    }
}
