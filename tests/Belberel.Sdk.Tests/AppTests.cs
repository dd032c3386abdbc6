/*
 * Starts the whole app through its launcher, against the local test server, and checks the console
 * log it prints. The first run checks the receiver id, the audio tracks, the qualities and the
 * order of player states for the clear stream. The second run checks the error text for a manifest
 * the server does not have.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Cydenia.Mobile.Droid;
using Xunit;

namespace Belberel.Sdk.Tests
{
    public class AppTests
    {
        /// <summary>
        /// Starts the app as the device does, with a stream's URL, and returns what it printed.
        /// </summary>
        private static string Start(string url)
        {
            var original = Console.Out;
            var output = new StringWriter();
            // The app runs on a pool thread and its callbacks may write from others, so the shared
            // writer is wrapped to serialise writes.
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                Assert.True(Task.Run(() => Launcher.Run(typeof(MainActivity).Assembly, new[] { url })).Wait(15000), "the app did not finish");
            }
            finally
            {
                Console.SetOut(original);
            }

            return output.ToString();
        }

        [Fact]
        public void J17_StartTheApp()
        {
            string log = Start(TestServer.Url + "vod.mpd");
            Assert.Contains("Cast receiver: CC1AD845", log);
            Assert.Contains("Audio tracks: en, fr", log);
            Assert.Contains("Qualities: 640x360 600000 bps, 1280x720 2000000 bps", log);
            int buffering = log.IndexOf("Player state: Buffering"), playing = log.IndexOf("Player state: Playing");
            // IndexOf gives -1 for a missing line, so this one check fails both on a missing state
            // and on a wrong order, and it shows the whole log.
            Assert.True(0 <= buffering && buffering < playing && playing < log.IndexOf("Player state: Ended"), log);

            Assert.Contains("Player error (Exoplayer) 404", Start(TestServer.Url + "missing.mpd"));
        }
    }
}
