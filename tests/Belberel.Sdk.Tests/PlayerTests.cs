/*
 * Drives DroidPlayerLogic against real ExoPlayer instances playing manifests that TestServer
 * serves over loopback HTTP. Rec stands in for every collaborator the logic is given and records
 * the states, errors and track lists it receives. Each test starts playback, polls with Until for
 * the expected record, and uses Drain before asserting that something did not happen. NewLogic
 * also replaces the rec field, so a test that builds a second player afterwards reads only that
 * player's record.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Android.Media;
using Android.OS;
using Android.Views;
using Belberel.Sdk.Abstractions.Controllers;
using Belberel.Sdk.Abstractions.Data;
using Belberel.Sdk.Abstractions.Models;
using Belberel.Sdk.Abstractions.Services;
using Belberel.Sdk.Lib.Droid.Infrastructure;
using Belberel.Sdk.Lib.Droid.Services.Implementations;
using Com.Google.Android.Exoplayer2;
using Com.Google.Android.Exoplayer2.UI;
using Com.Google.Android.Exoplayer2.Util;
using Dordenor.Sdk.Abstractions.Data;
using Dordenor.Sdk.Services;
using Dordenor.Video.Contracts;
using Plugin.CurrentActivity;
using Xunit;

namespace Belberel.Sdk.Tests
{
    /// <summary>
    /// Serves the Manifests folder on 127.0.0.1 (bad.mpd is the SubRip file, not an MPD); /licence
    /// records the request's headers and body.
    /// </summary>
    internal static class TestServer
    {
        /// <summary>
        /// Set once by the static constructor; it ends in a slash so file names can be appended
        /// directly.
        /// </summary>
        public static readonly string Url;
        /// <summary>
        /// Both licence fields are overwritten by each /licence request, so a test sees only the
        /// latest one.
        /// </summary>
        public static byte[] LicenceBody;
        public static NameValueCollection LicenceHeaders;

        /// <summary>
        /// Binding to port 0 lets the system pick a free port; the probe is stopped so that
        /// HttpListener can take the same address as its prefix.
        /// </summary>
        static TestServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(Url);
            listener.Start();
            // Requests are handled one at a time, each after the previous Serve returns, for the
            // life of the process.
            Task.Run(async () => { while (true) Serve(await listener.GetContextAsync()); });
        }

        private static void Serve(HttpListenerContext c)
        {
            // Paths resolve under the test binaries' folder, e.g. /vod.mpd reads
            // Manifests/vod.mpd.
            string name = c.Request.Url.AbsolutePath.TrimStart('/'), file = Path.Combine(AppContext.BaseDirectory, "Manifests", name == "bad.mpd" ? "subs.srt" : name);
            var body = new MemoryStream();
            // The licence request gets an empty response with the default status, and only its
            // request data is kept.
            if (name == "licence")
            {
                c.Request.InputStream.CopyTo(body);
                LicenceBody = body.ToArray();
                LicenceHeaders = c.Request.Headers;
            }
            else if (File.Exists(file))
                body.Write(File.ReadAllBytes(file));
            else
                c.Response.StatusCode = 404;
            // Writes the collected body, empty for licence and 404 replies, and closes without
            // blocking on the flush.
            c.Response.Close(body.ToArray(), false);
        }
    }

    /// <summary>
    /// The handed-in collaborators of DroidPlayerLogic, recording what they get.
    /// </summary>
    internal class Rec : IPlayerController, IPlayerErrorHandler, ITrackersManager, IDroidPlayerViewLayer, AudioManager.IOnAudioFocusChangeListener
    {
        /// <summary>
        /// Concurrent queues, because the logic enqueues on its own threads while the test polls
        /// from another.
        /// </summary>
        public readonly ConcurrentQueue<PlayerState> States = new ConcurrentQueue<PlayerState>();
        public readonly ConcurrentQueue<PlaybackError> Errors = new ConcurrentQueue<PlaybackError>();
        /// <summary>
        /// Counts OnReadyToPlay calls; J2 waits for 2 and 3 to tell each rebuilt or replayed player
        /// apart.
        /// </summary>
        public int Ready;
        /// <summary>
        /// These lists stay null until OnTracksLoaded runs, which is why tests wait on Qualities !=
        /// null.
        /// </summary>
        public List<string> Subtitles, Audio;
        public List<QualityModel> Qualities;

        public object Player { get; set; }
        /// <summary>
        /// Null while Player is null; a non-ExoPlayer value makes the cast throw.
        /// </summary>
        public SimpleExoPlayer Exo => (SimpleExoPlayer)Player;
        public View LayerView { get; set; }
        public bool Relayout { get; set; }

        public Task OnPlayerStateChangedAsync(PlayerState playerState)
        {
            States.Enqueue(playerState);
            return Task.CompletedTask;
        }

        public void OnReadyToPlay() => Ready++;

        /// <summary>
        /// ToList takes a copy of each sequence at the moment of the callback.
        /// </summary>
        public void OnTracksLoaded(IEnumerable<string> subtitles, IEnumerable<string> audioTracks, IEnumerable<QualityModel> qualities) =>
            (Subtitles, Audio, Qualities) = (subtitles.ToList(), audioTracks.ToList(), qualities.ToList());

        public Task HandleErrorAsync(PlayerError playerError, PlaybackError playbackError)
        {
            Errors.Enqueue(playbackError);
            return Task.CompletedTask;
        }

        public void HandlePlayerInitialized() { }
        public void HandlePlayerReleased() { }
        public void SetMeasurements(PlayerMeasurements nativeMeasurements, PlayerMeasurements deviceIndependentMeasurements) { }
        public void OnAudioFocusChange(AudioFocus focusChange) { }
    }

    public class PlayerTests
    {
        /// <summary>
        /// Replaced by each NewLogic, so it always points at the record of the newest player.
        /// </summary>
        private Rec rec;

        private static string U(string name) => TestServer.Url + name;

        /// <summary>
        /// A player as the app joins it, with collaborators of its own.
        /// </summary>
        private DroidPlayerLogic NewLogic()
        {
            // The local r is what the lambdas capture, so a later NewLogic swapping the field does
            // not redirect this player's callbacks.
            var r = rec = new Rec();
            CrossCurrentActivity.Current.Activity = new Android.App.Activity();
            // Only the 404 text is supplied; J5 expects the message built from it, "Not found
            // (-404)".
            var strings = new StringsService(new Dictionary<string, string> { ["sdk.exoError404"] = "Not found" });
            // The same Rec fills every collaborator slot, including the lazy controller, so all
            // callbacks end up in one record.
            return new DroidPlayerLogic(new AppSettings { AppName = "Tests" }, r, r, new Lazy<IPlayerController>(() => r), r,
                new DroidErrorParser(strings), new ExoPlayerViewProvider(), r);
        }

        /// <summary>
        /// The check runs before each 10 ms delay, so a condition that already holds returns at
        /// once; after 5 s of false checks the test fails.
        /// </summary>
        private static async Task Until(Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(clock.ElapsedMilliseconds < 5000, "timed out");
                await Task.Delay(10);
            }
        }

        /// <summary>
        /// Completes once what the main thread had queued, and what that queued, has run.
        /// </summary>
        private static Task Drain()
        {
            var done = new TaskCompletionSource();
            // The inner post is queued only when the outer one runs, so the result comes after the
            // work queued before the call and after what that work queued meanwhile.
            new Handler(Looper.MainLooper).Post(() => new Handler(Looper.MainLooper).Post(done.SetResult));
            return done.Task;
        }

        /// <summary>
        /// J4 reads renderer 0 for height, 1 for language and 2 for subtitles; the value is null
        /// when a renderer has no selection.
        /// </summary>
        private Format Selected(int renderer) => rec.Exo.CurrentTrackSelections.Get(renderer)?.SelectedFormat;

        [Fact]
        public async Task J1_PlayClearDashStream()
        {
            var logic = NewLogic();
            // The one-second start position is what GetProgress returns once Playing is seen.
            await logic.PlayAsync(U("vod.mpd"), StreamType.Dash, TimeSpan.FromSeconds(1));
            await Until(() => rec.States.Contains(PlayerState.Playing) && rec.Qualities != null);
            Assert.Equal(1, logic.GetProgress());
            Assert.Equal(new[] { "de" }, rec.Subtitles);
            Assert.Equal(new[] { "en", "fr" }, rec.Audio);
            Assert.Equal(new[] { 360, 720 }, rec.Qualities.Select(q => q.Height));
            await Until(() => rec.States.Contains(PlayerState.Ended));
            // The exact sequence, with Ready counted once, means no repeated or extra state was
            // reported.
            Assert.Equal(new[] { PlayerState.Buffering, PlayerState.Playing, PlayerState.Ended }, rec.States);
            Assert.Equal(1, rec.Ready);

            // The stand-in reaches the live manifest's end; that is no Ended of the stream.
            rec.States.Clear();
            // Playing a second source on the same logic first reports Stopped for the previous
            // one.
            await logic.PlayAsync(U("live.mpd"), StreamType.Dash, null);
            await Until(() => rec.Exo?.PlaybackState == Player.StateEnded);
            // Lets the logic's handling of ExoPlayer's end state reach the record before asserting
            // that it reported no Ended.
            await Drain();
            Assert.Equal(new[] { PlayerState.Stopped, PlayerState.Buffering, PlayerState.Playing }, rec.States);
            await logic.StopAsync();
        }

        [Fact]
        public async Task J2_ControlPlayback()
        {
            var logic = NewLogic();
            await logic.PlayAsync(U("vod.mpd"), StreamType.Dash, null);
            await Until(() => rec.States.Contains(PlayerState.Playing));
            logic.Pause();
            await Until(() => rec.States.Contains(PlayerState.Paused));
            logic.SetProgress(1);
            // All four getters are read together while paused, after the seek to 1.
            Assert.Equal(new long[] { 1, 2, 2, 25 }, new[] { logic.GetProgress(), logic.GetBufferedProgress(), logic.GetDuration(), logic.GetSuggestedPresentationDelay() });
            rec.Exo.Volume = 0.6f;
            logic.Mute();
            // Mute sets the volume to zero, and Unmute brings back the 0.6 set before it, not a
            // default value.
            Assert.Equal(0, rec.Exo.Volume);
            logic.Unmute();
            Assert.Equal(0.6f, rec.Exo.Volume);

            await logic.OnSleepAsync();
            // Sleep releases the player; resume builds a new one, so Ready becomes 2 and the
            // progress is restored to 1.
            Assert.Null(rec.Player);
            await logic.OnResumeAsync();
            await Until(() => rec.Ready == 2);
            Assert.Equal(1, logic.GetProgress());
            logic.Seek(2);
            Assert.Equal(2, logic.GetProgress());
            logic.Resume();
            await Until(() => rec.States.Contains(PlayerState.Ended));
            await logic.StopAsync();
            Assert.Null(rec.Player);
            // The exact order, duplicates included, makes any extra or missing callback through
            // pause, sleep, resume and stop fail.
            Assert.Equal(new[] { PlayerState.Buffering, PlayerState.Playing, PlayerState.Paused, PlayerState.Paused, PlayerState.Buffering,
                PlayerState.Paused, PlayerState.Playing, PlayerState.Ended, PlayerState.Stopped }, rec.States);

            // The same logic is used again after StopAsync, so Ready goes on to 3.
            await logic.PlayAsync(U("live.mpd"), StreamType.Dash, null);
            await Until(() => rec.Ready == 3);
            Assert.Equal(30, logic.GetSuggestedPresentationDelay());
            await logic.StopAsync();
        }

        [Fact]
        public async Task J3_PlayDrmStream()
        {
            var logic = NewLogic();
            await logic.PlayDrmAsync(U("drm.mpd"), DrmSystemType.Widevine, U("licence"), "custom-42", StreamType.Dash, null);
            await Until(() => rec.States.Contains(PlayerState.Playing));
            // The custom data given to PlayDrmAsync reaches the licence server as a request
            // header.
            Assert.Equal("custom-42", TestServer.LicenceHeaders["DrmChallengeCustomData"]);
            // Checks the four bytes after the box's four-byte size field in the licence request
            // body.
            Assert.Equal("pssh", Encoding.ASCII.GetString(TestServer.LicenceBody, 4, 4));
            Assert.Empty(rec.Errors);
            await logic.StopAsync();

            await NewLogic().PlayDrmAsync(U("drm.mpd"), DrmSystemType.Playready, U("licence"), "custom-42", StreamType.Dash, null);
            // Read without waiting, so the PlayReady error is queued before PlayDrmAsync
            // completes; rec here belongs to the second NewLogic.
            Assert.Equal(166, Assert.Single(rec.Errors).Code);
        }

        [Fact]
        public async Task J4_ChooseTracks()
        {
            var logic = NewLogic();
            // The external track is listed after the manifest's subtitles under its DisplayName.
            logic.SetExternalSubtitlesSource(new[] { new MediaTrackResult { Type = MediaTrackType.Subtitle, Url = U("subs.srt"), DisplayName = "English (SRT)" } });
            await logic.PlayAsync(U("vod.mpd"), StreamType.Dash, null);
            await Until(() => rec.Qualities != null);
            Assert.Equal(new[] { "de", "English (SRT)" }, rec.Subtitles);
            // Before any choice, renderer 0 shows 720, renderer 1 shows en and renderer 2 has no
            // selection.
            Assert.Equal((720, "en", null), (Selected(0).Height, Selected(1).Language, Selected(2)));

            // Selections take effect asynchronously, so each one is polled until the renderer's
            // format matches.
            async Task Check(Action select, int renderer, Func<Format, bool> selected)
            {
                select();
                await Until(() => selected(Selected(renderer)));
            }

            await Check(() => logic.SelectQuality(0), 0, f => f.Height == 360);
            await Check(logic.SelectAutomaticQuality, 0, f => f.Height == 720);
            await Check(() => logic.SelectAudioTrack(1), 1, f => f.Language == "fr");
            // Subtitle index 1 is the external SRT; the ?. covers the moment before any text
            // format is selected.
            await Check(() => logic.SelectSubtitles(1), 2, f => f?.SampleMimeType == MimeTypes.ApplicationSubrip);
            await Check(logic.HideSubtitles, 2, f => f == null);
            await logic.StopAsync();
        }

        [Fact]
        public async Task J5_RecoverFromErrors()
        {
            // A blank URL reaches the player's own check: the player is built, with nothing to play.
            await NewLogic().PlayAsync("   ", StreamType.Dash, null);
            // Drain lets queued callbacks run first, so empty queues mean nothing was reported,
            // not just not yet.
            await Drain();
            Assert.True(rec.Player != null && rec.States.IsEmpty && rec.Errors.IsEmpty);
            await NewLogic().PlayAsync(U("missing.mpd"), StreamType.Dash, null);
            await Until(() => !rec.Errors.IsEmpty);
            var error = rec.Errors.Single();
            // The message joins the supplied string with the negated code.
            Assert.Equal((404, "Not found (-404)"), (error.Code, error.Message));
            // Nothing listens on port 1, so this run fails at the connection.
            await NewLogic().PlayAsync("http://127.0.0.1:1/closed.mpd", StreamType.Dash, null);
            await Until(() => !rec.Errors.IsEmpty);
            Assert.Equal(198, rec.Errors.Single().Code);

            // Resumed after the live window has moved past it, the player is rebuilt.
            var logic = NewLogic();
            await logic.PlayAsync(U("live.mpd"), StreamType.Dash, null);
            await Until(() => rec.States.Contains(PlayerState.Playing));
            logic.Pause();
            // Keeps the paused player to compare with, and later inspect, after the rebuild.
            var behind = rec.Exo;
            await Task.Delay(1300);
            logic.Resume();
            // Waits for both a different instance and a second Playing, so the rebuilt player has
            // actually started.
            await Until(() => rec.Exo != behind && rec.States.Count(s => s == PlayerState.Playing) == 2);
            Assert.Empty(rec.Errors);
            // The failed player is released, not left running beside the new one.
            Assert.True((bool)typeof(SimpleExoPlayer).GetField("released", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(behind));
            await logic.StopAsync();

            logic = NewLogic();
            // Playlist mode with a default item that points at the clear manifest.
            logic.PlaybackData = new PlaybackData { IsPlaylistModeEnabled = true, DefaultPlaybackItem = new PlaybackItem { StreamUrl = U("vod.mpd") } };
            await logic.PlayAsync(U("bad.mpd"), StreamType.Dash, null);
            // The failure on bad.mpd is expected to end in Ended with no error passed to the
            // handler.
            await Until(() => rec.States.Contains(PlayerState.Ended));
            Assert.Empty(rec.Errors);
        }

        [Fact]
        public async Task J13_MakePlayerView()
        {
            var logic = NewLogic();
            // GetStreamLayer returns the handed-in view layer, which the logic fills with its
            // view.
            Assert.Same(rec, logic.GetStreamLayer());
            var view = Assert.IsType<PlayerView>(rec.LayerView);
            Assert.False(view.UseController);
            await logic.PlayAsync(U("vod.mpd"), StreamType.Dash, null);
            // The view gets its player only once playback starts, and it is the same object the
            // logic exposes.
            await Until(() => view.Player != null);
            Assert.Same(rec.Player, view.Player);
            await logic.StopAsync();
        }
    }
}
