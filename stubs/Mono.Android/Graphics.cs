// Stand-in for the Android platform: colours, drawables, bitmaps and typefaces, which hold values and draw nothing.
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;

        public Color(int argb) { this.argb = argb; }
        public Color(int r, int g, int b, int a = 255) : this((a << 24) | (r << 16) | (g << 8) | b) { }

        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(-1);

        // "#RGB", "#ARGB", "#RRGGBB" or "#AARRGGBB".
        public static Color ParseColor(string colorString)
        {
            string hex = colorString.Trim().TrimStart('#');
            // Three- and four-digit forms are widened here by doubling each digit ("#F0A" gives
            // "FF00AA"); Android's Color.parseColor accepts only six or eight digits or a colour
            // name, and throws IllegalArgumentException otherwise.
            if (hex.Length <= 4)
            {
                hex = string.Concat(Array.ConvertAll(hex.ToCharArray(), c => new string(c, 2)));
            }
            uint value = uint.Parse(hex, NumberStyles.HexNumber);
            return new Color(unchecked((int)(hex.Length == 6 ? value | 0xFF000000 : value)));
        }

        public int ToArgb() => argb;
        public override string ToString() => "#" + ((uint)argb).ToString("X8");
        public override bool Equals(object obj) => obj is Color c && c.argb == argb;
        public override int GetHashCode() => argb;

        public static implicit operator int(Color color) => color.argb;
        public static bool operator ==(Color a, Color b) => a.argb == b.argb;
        public static bool operator !=(Color a, Color b) => a.argb != b.argb;
    }

    public enum Format { Translucent = -3 }

    public enum TypefaceStyle { Normal = 0 }

    public class Typeface : Java.Lang.Object
    {
        public string Asset { get; private set; }

        public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path) => new Typeface { Asset = path };
    }

    public class Paint : Java.Lang.Object { }

    public class PorterDuff : Java.Lang.Object
    {
        public sealed class Mode : Java.Lang.Object
        {
            public static Mode Multiply { get; } = new Mode();
            public static Mode SrcAtop { get; } = new Mode();
        }
    }

    public class Path : Java.Lang.Object
    {
        public void AddCircle(float x, float y, float radius, Direction dir) { }

        public sealed class Direction : Java.Lang.Object
        {
            public static Direction Ccw { get; } = new Direction();
        }
    }

    public class Canvas : Java.Lang.Object
    {
        public int Save() => 1;
        public void Restore() { }
        public bool ClipPath(Path path) => true;
    }

    // A bitmap keeps the encoded bytes it was decoded from; compressing writes them back unchanged.
    public class Bitmap : Java.Lang.Object
    {
        internal byte[] Bytes;

        public Task<bool> CompressAsync(CompressFormat format, int quality, Stream stream)
        {
            stream.Write(Bytes, 0, Bytes.Length);
            return Task.FromResult(true);
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            public static CompressFormat Jpeg { get; } = new CompressFormat();
        }
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// Any existing file becomes a bitmap here, even one that holds no image, where Android's
        /// decoder returns null for data it cannot decode.
        /// </summary>
        public static async Task<Bitmap> DecodeFileAsync(string pathName) =>
            File.Exists(pathName) ? new Bitmap { Bytes = await File.ReadAllBytesAsync(pathName) } : null;

        public static async Task<Bitmap> DecodeStreamAsync(Stream stream)
        {
            var copy = new MemoryStream();
            await stream.CopyToAsync(copy);
            return copy.Length > 0 ? new Bitmap { Bytes = copy.ToArray() } : null;
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public string Name { get; internal set; }
        /// <summary>
        /// Fixed at 48 for every drawable, where Android's base Drawable reports -1 for no
        /// intrinsic size.
        /// </summary>
        public int IntrinsicWidth => 48;
        public int IntrinsicHeight => 48;
        public void SetBounds(int left, int top, int right, int bottom) { }
        public void SetColorFilter(Color color, PorterDuff.Mode mode) { }
        public void ClearColorFilter() { }
        public override string ToString() => Name ?? GetType().Name;
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; set; }
        public override string ToString() => Color.ToString();
    }

    public class GradientDrawable : Drawable
    {
        public void SetColor(int argb) { }
        public void SetCornerRadius(float radius) { }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Android.Content.Res.Resources res, Bitmap bitmap) { }
    }
}

namespace Android.Support.V7.Graphics.Drawable
{
    public class DrawerArrowDrawable : Android.Graphics.Drawables.Drawable { }
}
