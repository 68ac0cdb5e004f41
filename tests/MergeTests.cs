/*
 * Runs the merge end to end on media that ffmpeg generates in the program's Video, Audio and
 * Output folders. Each test rebuilds those folders, enters an offset and starts the merge. The
 * successful case then checks the merged file with ffprobe, and each failure case checks that no
 * output file is left.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace tempSolution.Tests
{
    public class MergeTests
    {
        static readonly string Video = Path.Combine(App.Dir, "Video"), Audio = Path.Combine(App.Dir, "Audio"), Output = Path.Combine(App.Dir, "Output");

        // Puts a 1 s picture into Video/ and a 2 s tone into Audio/, made by ffmpeg, and empties Output/.
        static void Media()
        {
            App.Fill(Output);
            App.Run("ffmpeg", $"-y -loglevel error -f lavfi -i testsrc=duration=1:size=160x120:rate=10 -c:v libx264 \"{Path.Combine(App.Fill(Video), "clip.mp4")}\"");
            App.Run("ffmpeg", $"-y -loglevel error -f lavfi -i sine=frequency=800:duration=2 \"{Path.Combine(App.Fill(Audio), "voice.mp3")}\"");
        }

        static void Merge(App app, string offset)
        {
            // Ctrl+A selects the offset box's current text, so the typed offset replaces it rather
            // than being appended.
            app.Click(app.Window, 213, 123);
            app.Key("ctrl+a");
            app.Type(offset);
            app.Click(app.Window, 411, 78);
        }

        [Fact]
        public void MergeDelaysTheAudioByTheOffset()
        {
            Media();
            string merged;
            using (var app = new App())
            {
                Merge(app, "0.5");
                app.Ok("Merge Complete");
                merged = Directory.GetFiles(Output).Single();
                // The expected name is Merged_ followed by 14 digits.
                Assert.Matches(@"^Merged_\d{14}\.mp4$", Path.GetFileName(merged));
                app.WaitOutput(Path.GetFileName(merged));
            }
            // With csv p=0, ffprobe prints each stream's codec type on its own line and then the
            // format duration.
            string[] probe = App.Run("ffprobe", $"-v error -show_entries stream=codec_type:format=duration -of csv=p=0 \"{merged}\"").Split('\n');
            Assert.Equal(new[] { "video", "audio" }, probe.Take(2));
            // A 2 s tone delayed by 0.5 s should give about 2.5 s, so the allowed range is 2.4 to
            // 2.6.
            Assert.InRange(double.Parse(probe[2], System.Globalization.CultureInfo.InvariantCulture), 2.4, 2.6);
        }

        [Fact]
        public void InvalidOffsetMergesNothing()
        {
            Media();
            using (var app = new App())
            {
                Merge(app, "abc");
                app.WaitWindow("Error");
            }
            Assert.Empty(Directory.GetFiles(Output));
        }

        [Fact]
        public void FailedFfmpegIsReported()
        {
            Media();
            // Replaces the real clip with a text file of the same name, which ffmpeg cannot
            // decode.
            App.Fill(Video, "clip.mp4");
            using (var app = new App())
            {
                Merge(app, "0.5");
                app.WaitWindow("Error");
            }
            Assert.Empty(Directory.GetFiles(Output));
        }

        [Fact]
        public void EmptyVideoFolderIsReported()
        {
            Media();
            // Leaves Video empty; the program is expected to report this on standard output.
            App.Fill(Video);
            using (var app = new App())
            {
                Merge(app, "0.5");
                app.WaitOutput("No video file found in the 'Video' folder.");
            }
            Assert.Empty(Directory.GetFiles(Output));
        }
    }
}
