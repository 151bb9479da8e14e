/*
 * Drives VideoPlayerControl with a fake rider and a fake player that records seeks and speed, and
 * checks ARRoute's mapping between frames and distance. The control turns the rider's distance
 * into a target frame through the video sync points. It seeks when the player is far from that
 * frame; otherwise it sets playback speed to the rider's speed over the video's speed. The
 * player's frame is compared with the target plus VideoFrameOffset.
 */
using PeldaRia.AR;
using PeldaRia.Video;
using UnityEngine;
using Xunit;

namespace Sydenor.Tests.PeldaRia
{
    public class VideoPlayerControlTests
    {
        private class Rider : IDistanceSource, ISpeedSource
        {
            public float LapDistance { get; set; }
            public float RouteDistance { get; set; }
            public float Speed { get; set; }
        }

        private class Player : IVideoPlayer
        {
            /// <summary>
            /// Holds the last frame passed to Seek and stays null until a seek happens; tests reset
            /// it to tell a fresh seek from an earlier one.
            /// </summary>
            public long? SeekedTo;
            public bool Initialized => true;
            public float CurrentFrame { get; set; }
            public float FrameRate => 29.97f;
            public float PlaybackSpeed { get; private set; }
            public bool IsPaused => false;
            public bool IsSeeking => false;
            public int CurrentQuality => 0;
            public int StreamFrameCount { get; set; }
            public bool Omnimode { get; set; }
            public Renderer VideoRenderer => null;
            public void OpenVideo(string videoUrl, int streamFramesCount) { }
            public void UpdateCurrentFrame() { }
            public void Pause() { }
            public void Resume() { }
            public void StopVideo() { }
            public bool SetPlaybackSpeed(float playbackSpeed) { PlaybackSpeed = playbackSpeed; return true; }
            /// <summary>
            /// Also moves CurrentFrame, so the next update finds the player already on the target
            /// frame.
            /// </summary>
            public bool Seek(long frame, bool force = false) { SeekedTo = frame; CurrentFrame = frame; return true; }
            public void SetVideoRendererEnabled(bool enabled) { }
        }

        // The video covers 1000 m in 100 s: 10 m/s, 2.997 frames a metre.
        private static VideoPlayerControl Control(Rider rider, Player player, ARRoute route = null)
        {
            var control = new VideoPlayerControl
            {
                RiderDistance = rider,
                RiderSpeed = rider,
                VideoSyncSource = new VideoPointsSync(new[] { new VideoPoint { Distance = 0, Time = 0 }, new VideoPoint { Distance = 1000, Time = 100 } }),
                Route = route
            };
            control.SetVideoPlayer(player);
            return control;
        }

        [Fact]
        public void VideoFarBehindTheRiderSeeksAndThenMatchesTheRidersSpeed()
        {
            var rider = new Rider { LapDistance = 500, RouteDistance = 500, Speed = 10 };
            var player = new Player();
            var control = Control(rider, player);

            control.UpdateVideoPlaybackSpeed();
            // 500 m times 2.997 frames a metre is 1498.5, and the seek goes to frame 1498.
            Assert.Equal(1498, player.SeekedTo);

            player.SeekedTo = null;
            // The player now sits on the target, so the update only sets speed: the rider's 10 m/s
            // over the video's 10 m/s gives 1.
            control.UpdateVideoPlaybackSpeed();
            Assert.Null(player.SeekedTo);
            Assert.Equal(1f, player.PlaybackSpeed, 1);

            rider.Speed = 20;
            // The new control reuses the player, which is still on frame 1498, so a rider speed of
            // 20 m/s gives playback speed 2.
            control = Control(rider, player);
            control.UpdateVideoPlaybackSpeed();
            Assert.Equal(2f, player.PlaybackSpeed, 1);
        }

        [Fact]
        public void VideoInSyncWithAFrameOffsetKeepsTheRidersSpeed()
        {
            // The video file starts 60 frames later than the ride file; the player shows the target frame.
            var rider = new Rider { LapDistance = 500, RouteDistance = 500, Speed = 10 };
            // 1558 minus the 60-frame offset is the 1498 target, so no seek happens.
            var player = new Player { CurrentFrame = 1498 + 60 };
            var control = Control(rider, player);
            control.VideoFrameOffset = 60;

            control.UpdateVideoPlaybackSpeed();
            Assert.Null(player.SeekedTo);
            Assert.Equal(1f, player.PlaybackSpeed, 1);
        }

        [Fact]
        public void ArRouteMapsFramesToPathDistanceBothWaysAndClampsAtItsEnds()
        {
            // Steps of 1, 3 and 0 m between the four camera positions.
            var route = new ARRoute(new ARRouteData
            {
                CameraPositions = new[] { new[] { 0f, 0, 0 }, new[] { 1f, 0, 0 }, new[] { 1f, 0, 3 }, new[] { 1f, 0, 3 } }
            }, 2);

            // Cumulative distances are 0, 1, 4 and 4 m, so frame 1.5 lies halfway along the 3 m
            // step: 1 + 1.5 = 2.5.
            Assert.Equal(2.5, route.GetDistanceForFrame(1.5f), 3);
            Assert.Equal(1.5, route.GetFrameAtDistance(2.5), 3);
            // 4 m is first reached at frame 2; the zero-length last step does not push it to frame
            // 3.
            Assert.Equal(2, route.GetFrameAtDistance(4));
            // Distances before the start clamp to frame 0 and distances past the end clamp to the
            // last frame, 3. A frame past the end gives the full 4 m.
            Assert.Equal(0, route.GetFrameAtDistance(-5));
            Assert.Equal(3, route.GetFrameAtDistance(50));
            Assert.Equal(4, route.GetDistanceForFrame(10));
        }
    }
}
