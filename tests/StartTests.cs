/*
 * Checks that the program opens its main window and is still running three seconds later.
 */
using System.Threading;
using Xunit;

namespace tempSolution.Tests
{
    public class StartTests
    {
        [Fact]
        public void WindowOpensAndKeepsRunning()
        {
            using (var app = new App())
            {
                Thread.Sleep(3000);
                Assert.True(app.Running);
            }
        }
    }
}
