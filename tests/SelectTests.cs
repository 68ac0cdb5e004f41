/*
 * Checks the two selection buttons by picking files from a separate temp folder through the
 * program's file dialogs. After each pick, the test inspects what is left in the program's Video
 * or Audio folder.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace tempSolution.Tests
{
    public class SelectTests
    {
        /// <summary>
        /// Created once, when the class is first used, outside the program's folders.
        /// </summary>
        static readonly string Picked = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tempSolution-picked")).FullName;

        [Fact]
        public void SelectVideoReplacesTheVideos()
        {
            string video = App.Fill(Path.Combine(App.Dir, "Video"), "old.mp4");
            App.Fill(Picked, "new.mp4");
            using (var app = new App())
            {
                // Clicks the video selection button at its fixed position in the main window.
                app.Click(app.Window, 224, 46);
                app.Pick("Select a Video File", Path.Combine(Picked, "new.mp4"));
                app.WaitWindow("Success");
            }
            Assert.Equal(new[] { "new.mp4" }, Directory.GetFiles(video).Select(Path.GetFileName));
        }

        [Fact]
        public void SelectAudioReplacesOnlyTheMicAudio()
        {
            string audio = App.Fill(Path.Combine(App.Dir, "Audio"), "Mic_audio_old.mp4", "music.mp4");
            App.Fill(Picked, "first.mp3", "second.mp3");
            using (var app = new App())
            {
                app.Click(app.Window, 224, 80);
                app.Pick("Select an Audio File", Path.Combine(Picked, "first.mp3"));
                // Closes the first success box so the second click reaches the main window.
                app.Ok("Success");
                app.Click(app.Window, 224, 80);
                app.Pick("Select an Audio File", Path.Combine(Picked, "second.mp3"));
                app.WaitWindow("Success");
            }
            // Only the second pick remains, renamed with the Mic_audio_ prefix, while music.mp4 is
            // untouched; OrderBy makes the comparison independent of listing order.
            Assert.Equal(new[] { "Mic_audio_second.mp3", "music.mp4" }, Directory.GetFiles(audio).Select(Path.GetFileName).OrderBy(name => name));
        }
    }
}
