using System.IO;
using Xunit;

namespace BrileRex.Tests
{
    public class ConsoleTests
    {
        /// <summary>
        /// BrileRex.Console's own progress bar (BrileRex.ConsoleControls' is seen on BeaverSFV's screen),
        /// as wide as its Width.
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
            bar.Width = 60;
            bar.Render();
            System.Console.SetOut(stdout);

            Assert.Equal("Copying: [" + new string('#', 33) + new string(' ', 11) + "]  75%", screen.ToString());
        }
    }
}
