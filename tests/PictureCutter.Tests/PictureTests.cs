/*
 * Tests the picture on MainPage. Each test uses a fresh Device whose Pictures folder and isolated
 * store persist between its Runs, so a later Run checks what the app kept after quit. Pictures
 * come from Device.Picture, and commands such as choose, pinch and drag go through Phone.
 * Assertions read the element line that Device.Line takes from a chosen show, where 0 is the first
 * show and no index means the last one.
 */
using System;
using System.IO;
using System.Linq;
using SkiaSharp;
using Xunit;

namespace PictureCutter.Tests
{
    public class PictureTests
    {
        /// <summary>
        /// Allows each channel to differ by less than 16, so that small changes between the drawn
        /// colour and the colour decoded from a saved file do not fail the test.
        /// </summary>
        private static void AssertColour(SKColor expected, SKColor actual)
        {
            Assert.True(Math.Abs(expected.Red - actual.Red) < 16 && Math.Abs(expected.Green - actual.Green) < 16 && Math.Abs(expected.Blue - actual.Blue) < 16, expected + " != " + actual);
        }

        [Fact]
        public void LoadedPictureIsFittedKeptAndShownAgainOnTheNextStart()
        {
            var phone = new Device();
            phone.Picture("tall.png", 191, 382);
            // The cancelled chooser leaves imgPhoto empty for the first show. The 191 x 382
            // picture then fits the 382 x 764 frame at a scale of 2, because 191 * 2 = 382 and 382
            // * 2 = 764, so it needs no shift.
            string output = phone.Run("tap btnPicture\ncancel\nshow\ntap btnPicture\nchoose tall.png\nshow\nquit\n");
            Assert.Contains("source=none", Device.Line(output, "imgPhoto", 0));
            Assert.Contains("scale=2,2 translate=0,0", Device.Line(output, "transform"));
            Assert.Contains("enabled=true", Device.Line(output, "btnClear"));
            Assert.Contains("enabled=true", Device.Line(output, "btnCapture"));
            // The picture the app keeps is a single store file, named with digits, a dash, hex
            // digits and -front.jpg.
            Assert.Matches("^[0-9]+-[0-9a-f]+-front.jpg$", Device.StoreFile("Images/*"));

            // This second Run starts without choosing a picture, so the source and the transform
            // can only come from what the first Run kept.
            output = phone.Run("show\nquit\n");
            Assert.Contains("source=191x382", Device.Line(output, "imgPhoto"));
            Assert.Contains("scale=2,2 translate=0,0", Device.Line(output, "transform"));
        }

        [Fact]
        public void ZoomAndMoveStayWithinTheirBoundsAreKeptAndDoubleTapFitsAgain()
        {
            var phone = new Device();
            phone.Picture("wide.png", 800, 400);
            string output = phone.Run("tap btnPicture\nchoose wide.png\nshow\npinch imgPhoto 1.5\nshow\npinch imgPhoto 0.01\nshow\npinch imgPhoto 1000\nshow\ndrag imgPhoto 5000 5000\nshow\nquit\n");
            // The 800 x 400 picture fits by height: 764 / 400 = 1.91 makes it 1528 wide, and
            // centring gives (1528 - 382) / 2 = 573 to the left. A pinch of 1.5 gives 2.865, which
            // makes it 2292 x 1146 and centres it at -(2292 - 382) / 2 = -955 and -(1146 - 764) /
            // 2 = -191.
            Assert.Contains("scale=1.91,1.91 translate=-573,0", Device.Line(output, "transform", 0));
            Assert.Contains("scale=2.865,2.865 translate=-955,-191", Device.Line(output, "transform", 1));
            // The product 2.865 * 0.01 would be 0.02865, and 0.216 * 1000 would be 216. The drag
            // by 5000 likewise stops at 309,716, so each of these ends at a limit rather than at
            // the plain product or sum.
            Assert.Contains("scale=0.216,0.216", Device.Line(output, "transform", 2));
            Assert.Contains("scale=5.1,5.1", Device.Line(output, "transform", 3));
            Assert.Contains("scale=5.1,5.1 translate=309,716", Device.Line(output, "transform", 4));

            // The first show reports the bounded state kept from the last Run, and the double tap
            // returns to the fitted 1.91 and -573.
            output = phone.Run("show\ndoubletap imgPhoto\nshow\nquit\n");
            Assert.Contains("scale=5.1,5.1 translate=309,716", Device.Line(output, "transform", 0));
            Assert.Contains("scale=1.91,1.91 translate=-573,0", Device.Line(output, "transform"));
        }

        [Fact]
        public void TileCountCyclesFromOneToEightAndIsKept()
        {
            var phone = new Device();
            // On a fresh Device, btnMinus moves from the first count to eight, so the borders of
            // all four corners become transparent (#00FFFFFF). The asserts treat a transparent
            // border as an active tile and an opaque black one (#FF000000) as inactive.
            string output = phone.Run("tap btnMinus\nshow\n");
            Assert.All(new[] { "bdL1", "bdR1", "bdL4", "bdR4" }, b => Assert.Contains("background=#00FFFFFF", Device.Line(output, b)));

            // The count of eight was kept, and three taps of btnAdd wrap it to 1, then 2, then 3.
            // That leaves L1, R1 and L2 active and R2 black, and the next start shows the same
            // borders.
            output = phone.Run("tap btnAdd\ntap btnAdd\ntap btnAdd\nshow\nquit\n");
            Assert.Contains("background=#00FFFFFF", Device.Line(output, "bdR1"));
            Assert.Contains("background=#00FFFFFF", Device.Line(output, "bdL2"));
            Assert.Contains("background=#FF000000", Device.Line(output, "bdR2"));

            output = phone.Run("show\nquit\n");
            Assert.Contains("background=#00FFFFFF", Device.Line(output, "bdL2"));
            Assert.Contains("background=#FF000000", Device.Line(output, "bdR2"));
        }

        [Fact]
        public void CutSavesTheSquareUnderEachActiveTileAndCancelSavesNothing()
        {
            var phone = new Device();
            // Device draws the grid's squares at 12 + 185 * column and 12 + 185 * row, each 173
            // wide. Square i uses column i % 2 and row i / 2, so R2 (i = 3) starts at 197,197.
            phone.Picture("grid.png", 382, 764);
            // btnMinus sets eight tiles before the capture. Cancelling the confirm box saves
            // nothing to Saved Pictures.
            string output = phone.Run("tap btnPicture\nchoose grid.png\ntap btnMinus\ntap btnCapture\ncancel\n");
            Assert.Contains("裁切到 8 张图片.", output);
            Assert.Empty(Directory.GetFiles(phone.Saved));

            // The picture and the count of eight are kept from the first Run, so this capture can
            // be confirmed with ok right away.
            output = phone.Run("tap btnCapture\nok\nquit\n");
            Assert.Contains("8 张图片已保存到'保存的图片'相册中.", output);
            string[] tiles = { "L1", "R1", "L2", "R2", "L3", "R3", "L4", "R4" };
            // Each saved square is named with the kept picture's store name, minus -front.jpg,
            // followed by the tile name.
            string id = Device.StoreFile("Images/*").Replace("-front.jpg", "");
            for (int i = 0; i < 8; i++)
            {
                using (SKBitmap square = SKBitmap.Decode(Path.Combine(phone.Saved, id + "-" + tiles[i] + "-front.jpg")))
                {
                    Assert.Equal(173, square.Width);
                    Assert.Equal(173, square.Height);
                    // Pixels 4,4 and 168,168 lie inside the 173-pixel square, away from its edges,
                    // so both must carry that tile's colour.
                    AssertColour(Device.Colours[i], square.GetPixel(4, 4));
                    AssertColour(Device.Colours[i], square.GetPixel(168, 168));
                }
            }
        }

        [Fact]
        public void ClearRemovesBothPicturesAfterAConfirm()
        {
            var phone = new Device();
            phone.Picture("grid.png", 382, 764);
            // Cancelling the clear keeps the 382 x 764 picture shown.
            string output = phone.Run("tap btnPicture\nchoose grid.png\ntap btnAdd\ntap btnClear\ncancel\nshow\n");
            Assert.Contains("source=382x764", Device.Line(output, "imgPhoto"));

            output = phone.Run("tap btnClear\nok\nshow\nquit\n");
            Assert.Contains("source=none", Device.Line(output, "imgPhoto"));
            Assert.Contains("enabled=false", Device.Line(output, "btnClear"));
            Assert.Contains("enabled=false", Device.Line(output, "btnCapture"));
            // After the confirmed clear, bdR1 is black again even though btnAdd had made two tiles
            // active. The buttons are disabled and the store holds no image, and the next start
            // shows none either.
            Assert.Contains("background=#FF000000", Device.Line(output, "bdR1"));
            Assert.Null(Device.StoreFile("Images/*"));
            Assert.Contains("source=none", Device.Line(phone.Run("show\nquit\n"), "imgPhoto"));
        }

        [Fact]
        public void HoldMenuClearsOnlyTheShownPicture()
        {
            var phone = new Device();
            phone.Picture("grid.png", 382, 764);
            // The "tap clear picture" command matches the open context menu's item header before
            // looking for an element by that name.
            string output = phone.Run("hold btnClear\nshow\ntap btnPicture\nchoose grid.png\nhold btnClear\nshow\ntap clear picture\nshow\nquit\n");
            // Before any picture, btnClear is disabled, so Phone refuses the hold and no context
            // menu is printed before the chooser opens.
            Assert.DoesNotContain("context menu", output.Substring(0, output.IndexOf("photo chooser")));
            Assert.Contains("context menu: clear picture", output);
            Assert.Contains("source=none", Device.Line(output, "imgPhoto"));
            Assert.Contains("scale=1,1 translate=0,0", Device.Line(output, "transform"));
            Assert.Null(Device.StoreFile("Images/*"));
            Assert.Contains("source=none", Device.Line(phone.Run("show\nquit\n"), "imgPhoto"));
        }

        [Fact]
        public void LockStopsMovingAndIsKept()
        {
            var phone = new Device();
            phone.Picture("grid.png", 382, 764);
            // The hold on imgAbout locks the picture, so the pinch and the drag leave the grid at
            // its fitted scale of 1 with no shift.
            string output = phone.Run("tap btnPicture\nchoose grid.png\nhold imgAbout\npinch imgPhoto 2\ndrag imgPhoto 10 10\nshow\nquit\n");
            Assert.Contains("text=\"locked...\"", Device.Line(output, "tbMessage"));
            Assert.Contains("rotation=0", Device.Line(output, "imgAbout"));
            Assert.Contains("scale=1,1 translate=0,0", Device.Line(output, "transform"));

            // The lock is kept across starts, so the pinch still changes nothing. A second hold
            // unlocks, tilts imgAbout to a rotation of 10, and lets a pinch of 2 take effect.
            output = phone.Run("doubletap imgPhoto\npinch imgPhoto 2\nshow\nhold imgAbout\npinch imgPhoto 2\nshow\nquit\n");
            Assert.Contains("scale=1,1 translate=0,0", Device.Line(output, "transform", 0));
            Assert.Contains("text=\"unlocked...\"", Device.Line(output, "tbMessage"));
            Assert.Contains("rotation=10", Device.Line(output, "imgAbout"));
            Assert.Contains("scale=2,2", Device.Line(output, "transform"));
        }

        [Fact]
        public void DoubleTapOnTheTitleSwitchesHandsAndIsKept()
        {
            var phone = new Device();
            // The double tap on the title shifts the button column 400 to the left. The shift is
            // kept across starts, and another double tap brings it back to 0.
            string output = phone.Run("doubletap ApplicationTitle\nshow\nquit\n");
            Assert.Contains("translate=-400,0", Device.Line(output, "ButtonColumnTransform"));
            output = phone.Run("show\ndoubletap ApplicationTitle\nshow\nquit\n");
            Assert.Contains("translate=-400,0", Device.Line(output, "ButtonColumnTransform", 0));
            Assert.Contains("translate=0,0", Device.Line(output, "ButtonColumnTransform"));
        }
    }
}
