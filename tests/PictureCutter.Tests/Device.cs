using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using SkiaSharp;
using WindowsPhone;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PictureCutter.Tests
{
    // a fresh phone: its own folder and an empty isolated store; the app runs on it as on the console
    internal class Device
    {
        // the colours of the eight squares L1 R1 L2 R2 L3 R3 L4 R4
        internal static readonly SKColor[] Colours = { SKColors.Red, SKColors.Lime, SKColors.Blue, SKColors.Yellow, SKColors.Magenta, SKColors.Cyan, SKColors.Orange, SKColors.Purple };
        internal readonly string Home = Directory.CreateTempSubdirectory("phone").FullName;

        static Device()
        {
            // The static constructor runs once, so every Device in the run shares this one
            // isolated store. That is why each Device empties it and why the tests must not run in
            // parallel.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("store").FullName);
        }

        internal Device()
        {
            // Removing the store wipes what earlier tests left. A second Device made within one
            // test would also clear the first one's store.
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                store.Remove();
            Directory.CreateDirectory(Path.Combine(Home, "Pictures"));
        }

        internal string Saved
        {
            get { return Path.Combine(Home, "Pictures", "Saved Pictures"); }
        }

        internal string Run(string commands, string uri = null)
        {
            var output = new StringWriter();
            new Phone(Home, new StringReader(commands), output).Run(typeof(App).Assembly, uri);
            return output.ToString();
        }

        // a picture of width x height, grey, with each tile's square of the 382 x 764 grid in its colour
        internal void Picture(string name, int width, int height)
        {
            using (var bitmap = new SKBitmap(width, height))
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.Gray);
                for (int i = 0; i < 8; i++)
                    canvas.DrawRect(12 + 185 * (i % 2), 12 + 185 * (i / 2), 173, 173, new SKPaint { Color = Colours[i] });
                using (var file = File.Create(Path.Combine(Home, "Pictures", name)))
                    bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
            }
        }

        // the named element's line in the output's first, second... or last show
        internal static string Line(string output, string name, int show = -1)
        {
            // The leading newline lets a show at the very start split too. shows[0] holds what
            // came before the first show, so show n is at index n + 1.
            string[] shows = ("\n" + output).Split("\npage ");
            // The trailing space keeps imgPhoto from matching imgPhotoBack. Last throws when that
            // show has no such line.
            return shows[show < 0 ? shows.Length - 1 : show + 1].Split('\n').Last(l => l.StartsWith(name + " "));
        }

        internal static string StoreFile(string pattern)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                return store.GetFileNames(pattern).SingleOrDefault();
        }
    }
}
