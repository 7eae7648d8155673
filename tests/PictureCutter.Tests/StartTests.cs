/*
 * On a fresh Device, the first Run shows a message box before MainPage, where tsMode is off and
 * Clear and Capture are disabled. A second Run on the same Device, whose store was saved at quit,
 * shows no box.
 */
using Xunit;

namespace PictureCutter.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartShowsTheTrialNoticeAndTheMainPageInItsFirstState()
        {
            var phone = new Device();
            string output = phone.Run("show\nquit\n");
            Assert.Contains("message box: 试用版限制", output);
            Assert.Contains("checked=false", Device.Line(output, "tsMode"));
            Assert.Contains("enabled=false", Device.Line(output, "btnClear"));
            Assert.Contains("enabled=false", Device.Line(output, "btnCapture"));
            Assert.EndsWith("the app closed\n", output);

            Assert.DoesNotContain("试用版限制", phone.Run("quit\n"));
        }
    }
}
