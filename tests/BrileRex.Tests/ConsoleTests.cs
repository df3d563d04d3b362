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
            // a bar whose Text was never set
            BrileRex.Console.ConsoleProgressBar plain = new BrileRex.Console.ConsoleProgressBar();
            plain.Width = 20;
            plain.Render();
            new BrileRex.ConsoleControls.ConsoleProgressBar().Render();
            System.Console.SetOut(stdout);

            Assert.StartsWith("Copying: [" + new string('#', 33) + new string(' ', 11) + "]  75%" + " [" + new string(' ', 12) + "]   0%" + " [", screen.ToString());
            Assert.EndsWith("]   0%", screen.ToString());
        }
    }
}
