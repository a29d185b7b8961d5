/*
 * Checks the start screen: the three feature buttons sit in one column 42 pixels apart and the
 * window is sized to fit. Each button opens its own screen and hides the start screen.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using StartScreen;
using Xunit;

namespace UnifiedSupportTool.Tests
{
    public class StartTests
    {
        [Fact]
        public void AllowedFeaturesAreStackedWithoutGaps()
        {
            AppData.Install();
            using (var start = new Start())
            {
                // The buttons start at y=96 and step by 42 (96, 138, 180), with no empty place
                // between them. The form height is 300 with all three present.
                Assert.Equal(new Point(12, 96), Ui.Field<Button>(start, "buttonStartFWU").Location);
                Assert.Equal(new Point(12, 138), Ui.Field<Button>(start, "buttonAutoConfiguration").Location);
                Assert.Equal(new Point(12, 180), Ui.Field<Button>(start, "buttonDebugAndInformation").Location);
                Assert.Equal(300, start.Height);
            }
        }

        [Theory]
        [InlineData("buttonStartFWU", typeof(BRIDATIA.MainForm))]
        [InlineData("buttonAutoConfiguration", typeof(AutoConfig.ConfigureHs))]
        [InlineData("buttonDebugAndInformation", typeof(DebugReport.DebugReport))]
        public void EachButtonOpensItsScreenAndHidesTheStart(string button, System.Type screen)
        {
            AppData.Install();
            Ui.NewHandsetFolder();
            using (var start = new Start())
            {
                start.Show();
                Ui.Field<Button>(start, button).PerformClick();
                // LastOrDefault takes the newest open form of the expected type, in case an
                // earlier one is still listed.
                Form opened = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.GetType() == screen);
                Assert.NotNull(opened);
                Assert.True(opened.Visible);
                Assert.False(start.Visible);
                opened.Dispose();
            }
        }
    }
}
