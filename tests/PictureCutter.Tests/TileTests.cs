/*
 * Tests tile mode, which tsMode switches on. On trial it allows a single tile, btnFlip switches
 * which side a chosen picture goes to, and btnL1 opens a settings panel whose choices become a
 * ShellTile that the Start file keeps. Other tests start the app from a tile's uri or a photo hub
 * token. Tests that buy set the static LicenseInformation.Bought and reset it in finally, so that
 * other tests run on trial.
 */
using System.IO;
using Microsoft.Phone.Marketplace;
using Xunit;

namespace PictureCutter.Tests
{
    public class TileTests
    {
        [Fact]
        public void TileModeOnTrialPinsOneTileAndIsKept()
        {
            var phone = new Device();
            phone.Picture("grid.png", 382, 764);
            // On trial, the two tiles set by btnAdd shrink to one in tile mode. Only btnL1 shows,
            // btnAdd is dimmed to 0.3, Capture is disabled and Flip is enabled.
            string output = phone.Run("tap btnPicture\nchoose grid.png\ntap btnAdd\ntap tsMode\nshow\nquit\n");
            Assert.Contains("checked=true", Device.Line(output, "tsMode"));
            Assert.Contains("enabled=true", Device.Line(output, "btnFlip"));
            Assert.Contains("enabled=false", Device.Line(output, "btnCapture"));
            Assert.Contains("visible=true", Device.Line(output, "spVector"));
            Assert.Contains("opacity=0.3", Device.Line(output, "btnAdd"));
            Assert.Contains("visible=true hit=true opacity=1 enabled=true", Device.Line(output, "btnL1"));
            Assert.Contains("visible=false", Device.Line(output, "btnR1"));

            // Tile mode is kept across starts, and switching it off reverses each of these states.
            output = phone.Run("show\ntap tsMode\nshow\nquit\n");
            Assert.Contains("checked=true", Device.Line(output, "tsMode", 0));
            Assert.Contains("enabled=true", Device.Line(output, "btnCapture"));
            Assert.Contains("enabled=false", Device.Line(output, "btnFlip"));
            Assert.Contains("visible=false", Device.Line(output, "btnL1"));
            Assert.Contains("opacity=1", Device.Line(output, "btnAdd"));
        }

        [Fact]
        public void TileModeWhenBoughtKeepsTheTileCount()
        {
            var phone = new Device();
            LicenseInformation.Bought = true;
            try
            {
                // When bought, the count of two survives tile mode, so R1's border stays
                // transparent and btnAdd stays at full opacity.
                string output = phone.Run("tap btnAdd\ntap tsMode\nshow\nquit\n");
                Assert.Contains("background=#00FFFFFF", Device.Line(output, "bdR1"));
                Assert.Contains("opacity=1", Device.Line(output, "btnAdd"));
            }
            finally
            {
                LicenseInformation.Bought = false;
            }
        }

        [Fact]
        public void FlipShowsTheBackWhereAPictureBecomesTheBackPicture()
        {
            var phone = new Device();
            phone.Picture("wide.png", 800, 400);
            // With the back side shown by btnFlip, the chosen picture goes to imgPhotoBack and
            // imgPhoto stays empty. The second flip hides the back canvas again.
            string output = phone.Run("tap tsMode\ntap btnFlip\ntap btnPicture\nchoose wide.png\nshow\ntap btnFlip\nshow\nquit\n");
            Assert.Contains("opacity=1", Device.Line(output, "cvPhotoBack", 0));
            Assert.Contains("foreground=#FFFFFFFF", Device.Line(output, "tbBack", 0));
            Assert.Contains("source=800x400", Device.Line(output, "imgPhotoBack", 0));
            Assert.Contains("source=none", Device.Line(output, "imgPhoto", 0));
            // The kept picture is a back picture, so its store name ends in -back.jpg.
            Assert.EndsWith("-back.jpg", Device.StoreFile("Images/*"));
            Assert.Contains("opacity=0", Device.Line(output, "cvPhotoBack"));
            Assert.Contains("foreground=#FFFFFFFF", Device.Line(output, "tbFront"));
        }

        [Fact]
        public void PinCreatesATileThatTheStartScreenKeeps()
        {
            var phone = new Device();
            phone.Picture("grid.png", 382, 764);
            phone.Picture("wide.png", 800, 400);
            // A grid front and a wide back are chosen before btnL1 opens the settings panel. The
            // wait of 3 seconds lets the preview turn to its back side between the two shows.
            string output = phone.Run("tap tsMode\ntap btnPicture\nchoose grid.png\ntap btnFlip\ntap btnPicture\nchoose wide.png\ntap btnL1\nshow\nwait 3\nshow\n"
                + "select lbApp 2\ntap rdoDisplayFront\ntype txtTitle Web\ntap btnSettingOk\nshow\nquit\n");
            string id = Device.StoreFile("Images/*-front.jpg").Replace("-front.jpg", "");
            Assert.Equal(id + "-L1-front.jpg", Device.StoreFile("Shared/ShellContent/*-front.jpg"));
            Assert.Equal(id + "-L1-back.jpg", Device.StoreFile("Shared/ShellContent/*-back.jpg"));
            // While the panel is open, ContentPanel and TitlePanel are dimmed to 0.2 and take no
            // hits. After btnSettingOk, ContentPanel is back at full opacity and hit-testable.
            Assert.Contains("hit=false opacity=0.2", Device.Line(output, "ContentPanel", 0));
            Assert.Contains("hit=false opacity=0.2", Device.Line(output, "TitlePanel", 0));
            // The preview's front and back are the 173-pixel square under L1, with the back grid
            // at opacity 0 in show 0 and at 1 in show 1.
            Assert.Contains("source=173x173", Device.Line(output, "tileSettingTile.imgFront", 0));
            Assert.Contains("source=173x173", Device.Line(output, "tileSettingTile.imgBack", 0));
            Assert.Contains("opacity=0", Device.Line(output, "tileSettingTile.gdBack", 0));
            Assert.Contains("opacity=1", Device.Line(output, "tileSettingTile.gdBack", 1));
            Assert.Contains("hit=true opacity=1", Device.Line(output, "ContentPanel"));

            // The pinned tile's uri carries the picture id, the tile L1 and the chosen app index
            // of 2. With rdoDisplayFront, the title Web is on the front and the back title is
            // empty. Both images are the copies in Shared/ShellContent.
            Assert.Contains("tile /MainPage.xaml?id=" + id + "-L1&app=2 title=\"Web\" backtitle=\"\" background=isostore:/Shared/ShellContent/" + id
                + "-L1-front.jpg backbackground=isostore:/Shared/ShellContent/" + id + "-L1-back.jpg", phone.Run("tiles\nquit\n"));

            // the preview takes a title place before it is loaded, right after it is made
            new AnimationTile().TitleVisibility = AnimationTile.TitleVisibilities.DisplayOnFront;
        }

        [Fact]
        public void PinningTheSameTileAgainAsksBeforeReplacingAndCancelClosesThePanel()
        {
            var phone = new Device();
            phone.Picture("grid.png", 382, 764);
            phone.Run("tap tsMode\ntap btnPicture\nchoose grid.png\ntap btnL1\nselect lbApp 2\ntap btnSettingOk\nquit\n");
            // In this second Run, L1 is already pinned with app 2, so Ok asks before replacing.
            // Cancel keeps the old tile, whose back title is still the default, and leaves the
            // panel open, as shown by hit=false.
            string output = phone.Run("tap btnL1\nselect lbApp 2\ntype txtTitle Web\ntap btnSettingOk\ncancel\nshow\ntiles\n");
            Assert.Contains("瓷砖已经存在", output);
            Assert.Contains("backtitle=\"Internet Explorer\"", output);
            Assert.Contains("hit=false", Device.Line(output, "ContentPanel"));

            // ok replaces the tile, and with no display chosen the title Web becomes the back
            // title. The later pin with app 3 is cancelled from the panel, so no tile with app=3
            // appears and the panel closes.
            output = phone.Run("tap btnL1\nselect lbApp 2\ntype txtTitle Web\ntap btnSettingOk\nok\ntap btnL1\nselect lbApp 3\ntap btnSettingCancel\nshow\ntiles\n");
            Assert.Contains("backtitle=\"Web\"", output);
            Assert.DoesNotContain("app=3", output);
            Assert.Contains("hit=true", Device.Line(output, "ContentPanel"));
            // The Start file holds two lines after the replace and the cancelled pin.
            Assert.Equal(2, File.ReadAllLines(Path.Combine(phone.Home, "Start")).Length);
        }

        [Fact]
        public void StartFromATileOpensItsPhoneAppAndCloses()
        {
            // The tile's app=3 opens maps and the app ends with a QuitException that it does not
            // handle. Phone's loop then stops, so the queued show never runs and the output ends
            // at that line.
            string output = new Device().Run("show\n", "/MainPage.xaml?id=X-L1&app=3");
            Assert.Equal("opens maps at 35.44, 139.63 zoom 4\nthe app closed (QuitException)\n", output.Substring(output.IndexOf("opens")));
        }

        [Fact]
        public void StartFromThePhotoHubMakesThePictureTheFrontPicture()
        {
            var phone = new Device();
            phone.Picture("grid.png", 382, 764);
            // The token names a file in Pictures, which becomes the front picture and is kept
            // under a -front.jpg name.
            string output = phone.Run("show\nquit\n", "/MainPage.xaml?token=grid.png");
            Assert.Contains("source=382x764", Device.Line(output, "imgPhoto"));
            Assert.Contains("enabled=true", Device.Line(output, "btnCapture"));
            Assert.EndsWith("-front.jpg", Device.StoreFile("Images/*"));
        }
    }
}
