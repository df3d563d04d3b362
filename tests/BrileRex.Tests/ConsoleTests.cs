using System.IO;
using Xunit;

namespace BrileRex.Tests
{
    public class ConsoleTests
    {
        /// <summary>
        /// BrileRex.Console's own progress bar (BrileRex.ConsoleControls' is seen on BeaverSFV's screen);
        /// the test host's console has no width, so the bar itself is empty.
        /// </summary>
        [Fact]
        public void ProgressBarDrawsTextAndPercent()
        {
            StringWriter screen = new StringWriter();
            TextWriter stdout = System.Console.Out;
            System.Console.SetOut(screen);
            BrileRex.Console.ConsoleProgressBar bar = new BrileRex.Console.ConsoleProgressBar();
            bar.Text = "Copying:";
            bar.Value = 3;
            bar.MaxValue = 4;
            bar.Render();
            System.Console.SetOut(stdout);

            Assert.Equal("Copying: []  75%", screen.ToString());
        }
    }
}
