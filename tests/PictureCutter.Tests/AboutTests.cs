/*
 * Drives the About page through Device: a double tap on imgAbout opens it, btnBuy and the
 * publisher button print which marketplace screen they open, the first back returns to MainPage,
 * and a second back, with nothing left to go back to, closes the app. The bought case sets the
 * static LicenseInformation.Bought and restores it in finally, so that later tests start unbought.
 */
using Microsoft.Phone.Marketplace;
using Xunit;

namespace PictureCutter.Tests
{
    public class AboutTests
    {
        [Fact]
        public void AboutPageOffersTheBuyAndThePublishersAppsAndBackReturns()
        {
            string output = new Device().Run("doubletap imgAbout\nshow\ntap btnBuy\ntap btnTaldador\nback\nshow\nback\n");
            // Show 0 is the About page, the first show in this run.
            Assert.Contains("text=\"版本: 1.0    \"", Device.Line(output, "tbVersion", 0));
            Assert.Contains("opens the marketplace detail\nopens the marketplace search \"Taldador Inc.\"\npage MainPage", output);
            Assert.EndsWith("the app closed\n", output);
        }

        [Fact]
        public void BoughtAppOffersTheReview()
        {
            LicenseInformation.Bought = true;
            try
            {
                string output = new Device().Run("doubletap imgAbout\nshow\ntap btnBuy\n");
                Assert.DoesNotContain("试用版限制", output);
                Assert.Contains("content=\"软件评分和评论        \"", Device.Line(output, "btnBuy"));
                Assert.Contains("opens the marketplace review", output);
            }
            finally
            {
                LicenseInformation.Bought = false;
            }
        }
    }
}
