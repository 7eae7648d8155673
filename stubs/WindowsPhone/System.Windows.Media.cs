// Stand-in for Windows Phone 8: System.Windows.Media (+ .Animation, .Imaging); pictures are decoded, drawn and encoded with SkiaSharp.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Markup;
using SkiaSharp;

namespace System.Windows.Media
{
    public readonly record struct Color(byte A, byte R, byte G, byte B);

    public static class Colors
    {
        public static Color Transparent { get { return new Color(0x00, 0xFF, 0xFF, 0xFF); } }
        public static Color Black { get { return new Color(0xFF, 0x00, 0x00, 0x00); } }
        public static Color White { get { return new Color(0xFF, 0xFF, 0xFF, 0xFF); } }
    }

    public abstract class Brush { }

    public class SolidColorBrush : Brush
    {
        public Color Color { get; set; }

        public SolidColorBrush() { }

        public SolidColorBrush(Color color)
        {
            Color = color;
        }
    }

    public abstract class Transform
    {
        internal abstract SKMatrix Matrix { get; }
    }

    public class CompositeTransform : Transform
    {
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public double ScaleX { get; set; }
        public double ScaleY { get; set; }
        public double Rotation { get; set; }
        public double TranslateX { get; set; }
        public double TranslateY { get; set; }

        public CompositeTransform()
        {
            ScaleX = ScaleY = 1;
        }

        // scale about the centre, rotation about the centre, then translation
        internal override SKMatrix Matrix
        {
            get
            {
                return SKMatrix.CreateScale((float)ScaleX, (float)ScaleY, (float)CenterX, (float)CenterY)
                    .PostConcat(SKMatrix.CreateRotationDegrees((float)Rotation, (float)CenterX, (float)CenterY))
                    .PostConcat(SKMatrix.CreateTranslation((float)TranslateX, (float)TranslateY));
            }
        }
    }

    public abstract class ImageSource { }

    public enum Stretch
    {
        None,
        Fill,
        Uniform,
        UniformToFill,
    }
}

namespace System.Windows.Media.Animation
{
    [ContentProperty("Children")]
    public class Storyboard
    {
        internal FrameworkElement NameScope;
        public List<DoubleAnimation> Children { get; private set; }
        public event EventHandler Completed;

        public Storyboard()
        {
            Children = new List<DoubleAnimation>();
        }

        // no clock: each target property takes its To at once, then Completed is raised through the dispatcher
        public void Begin()
        {
            foreach (DoubleAnimation animation in Children)
            {
                object target = NameScope.FindName(animation.TargetName);
                target.GetType().GetProperty(animation.TargetProperty).SetValue(target, animation.To.Value);
            }
            Threading.Dispatcher.UIThread.BeginInvoke(() =>
            {
                if (Completed != null)
                    Completed(this, EventArgs.Empty);
            });
        }

        public void SkipToFill()
        {
            Begin();
        }
    }

    public class DoubleAnimation
    {
        public double? To { get; set; }
        public TimeSpan Duration { get; set; }
        internal string TargetName { get; set; }
        internal string TargetProperty { get; set; }
    }
}

namespace System.Windows.Media.Imaging
{
    public enum BitmapCreateOptions
    {
        None,
        DelayCreation,
    }

    public abstract class BitmapSource : ImageSource
    {
        internal SKBitmap Bitmap;

        public int PixelWidth
        {
            get { return Bitmap == null ? 0 : Bitmap.Width; }
        }

        public int PixelHeight
        {
            get { return Bitmap == null ? 0 : Bitmap.Height; }
        }

        public void SetSource(Stream streamSource)
        {
            var buffer = new MemoryStream();
            streamSource.CopyTo(buffer);
            Bitmap = SKBitmap.Decode(buffer.ToArray());
            if (Bitmap == null)
                throw new Exception("The picture could not be decoded.");
        }
    }

    public class BitmapImage : BitmapSource
    {
        public Uri UriSource { get; set; }
        public BitmapCreateOptions CreateOptions { get; set; }

        public BitmapImage() { }

        // an icon: only the uri is kept
        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }
    }

    public class WriteableBitmap : BitmapSource
    {
        // the element's Image children, each with its render transform, then the given transform; nothing else is drawn
        public WriteableBitmap(UIElement element, Transform transform)
        {
            var panel = (FrameworkElement)element;
            Bitmap = new SKBitmap((int)panel.ActualWidth, (int)panel.ActualHeight);
            using (var canvas = new SKCanvas(Bitmap))
            {
                canvas.Clear(SKColors.Transparent);
                foreach (Image image in panel.LogicalChildren.OfType<Image>().Where(i => i.Source is BitmapSource))
                {
                    SKMatrix matrix = image.RenderTransform == null ? SKMatrix.Identity : image.RenderTransform.Matrix;
                    canvas.SetMatrix(transform == null ? matrix : matrix.PostConcat(transform.Matrix));
                    using (SKImage picture = SKImage.FromBitmap(((BitmapSource)image.Source).Bitmap))
                        canvas.DrawImage(picture, 0, 0, new SKSamplingOptions(SKFilterMode.Linear));
                }
            }
        }
    }

    public static class Extensions
    {
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            // targetWidth and targetHeight are ignored, so the JPEG keeps the bitmap's own size,
            // where the phone's SaveJpeg scales the picture to them.
            using (SKData data = bitmap.Bitmap.Encode(SKEncodedImageFormat.Jpeg, quality))
                data.SaveTo(targetStream);
        }
    }
}
