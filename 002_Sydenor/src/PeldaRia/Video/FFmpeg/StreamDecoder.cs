using System;
using System.Diagnostics;
using System.Threading;
using FFmpeg.AutoGen;
using UnityEngine;

namespace PeldaRia.Video.FFmpeg
{
    /// <summary>
    /// The video stream of a media file: its rate, length and size, and its packets read one by one with a time
    /// limit per read. The hardware device type is kept for decoders built on this; packets are read as stored.
    /// </summary>
    public sealed unsafe class StreamDecoder : IDisposable
    {
        private readonly CancellationToken cancellationToken;
        private readonly AVIOInterruptCB_callback interruptCallback;
        private readonly Stopwatch readClock = new Stopwatch();
        private AVFormatContext* formatContext;
        private readonly int streamIndex;
        private volatile bool interrupted;

        public StreamDecoder(string url, AVHWDeviceType hwDeviceType, CancellationToken ct = default)
        {
            HwDeviceType = hwDeviceType;
            cancellationToken = ct;
            interruptCallback = _ => IsInterrupted() ? 1 : 0;

            var context = ffmpeg.avformat_alloc_context();
            context->interrupt_callback.callback = interruptCallback;
            readClock.Restart();
            FFmpegHelper.ThrowExceptionIfError(ffmpeg.avformat_open_input(&context, url, null, null));
            formatContext = context;
            FFmpegHelper.ThrowExceptionIfError(ffmpeg.avformat_find_stream_info(formatContext, null));
            streamIndex = FFmpegHelper.ThrowExceptionIfError(ffmpeg.av_find_best_stream(formatContext, AVMediaType.AVMEDIA_TYPE_VIDEO, -1, -1, null, 0));

            var stream = Stream;
            var rate = stream->avg_frame_rate.num > 0 ? stream->avg_frame_rate : stream->r_frame_rate;
            FrameRate = ffmpeg.av_q2d(rate);
            FrameCount = stream->nb_frames > 0
                ? stream->nb_frames
                : (long)Math.Round(ffmpeg.av_q2d(stream->time_base) * Math.Max(0, stream->duration) * FrameRate);
            FrameSize = new Vector2Int(stream->codecpar->width, stream->codecpar->height);
        }

        public AVHWDeviceType HwDeviceType { get; }

        public double FrameRate { get; }

        public long FrameCount { get; }

        public Vector2Int FrameSize { get; }

        /// <summary>
        /// Seconds one read may take before it is given up; 0 for no limit.
        /// </summary>
        public double ReadPacketTimeout { get; set; }

        private AVStream* Stream => formatContext->streams[streamIndex];

        /// <summary>
        /// Reads the next packet of the video stream into packet and returns its frame number (-1 on an error). error is
        /// FFmpeg's result (negative on failure, AVERROR_EOF at the end), timeoutOccured tells a read given up after
        /// ReadPacketTimeout, dropped that packets of other streams were skipped on the way.
        /// </summary>
        public long ReadPacket(AVPacket* packet, out int error, out bool timeoutOccured, out bool dropped)
        {
            dropped = false;
            while (true)
            {
                readClock.Restart();
                error = ffmpeg.av_read_frame(formatContext, packet);
                timeoutOccured = error == ffmpeg.AVERROR_EXIT && IsTimedOut();
                if (error < 0) return -1;
                if (packet->stream_index == streamIndex)
                {
                    var pts = packet->pts != ffmpeg.AV_NOPTS_VALUE ? packet->pts : packet->dts;
                    return (long)Math.Round(pts * ffmpeg.av_q2d(Stream->time_base) * FrameRate);
                }
                ffmpeg.av_packet_unref(packet);
                dropped = true;
            }
        }

        /// <summary>
        /// Moves to the key frame at or before frame; the next packet read is that key frame. Reading packets does not
        /// decode, so exact is not needed here and only the key frame is sought.
        /// </summary>
        public void Seek(long frame, bool exact)
        {
            var timestamp = (long)Math.Round(frame / FrameRate / ffmpeg.av_q2d(Stream->time_base));
            readClock.Restart();
            FFmpegHelper.ThrowExceptionIfError(ffmpeg.av_seek_frame(formatContext, streamIndex, timestamp, ffmpeg.AVSEEK_FLAG_BACKWARD));
        }

        /// <summary>
        /// Makes a running or later read stop at once.
        /// </summary>
        public void Interrupt() => interrupted = true;

        public void Dispose()
        {
            if (formatContext == null) return;
            var context = formatContext;
            ffmpeg.avformat_close_input(&context);
            formatContext = null;
            GC.KeepAlive(interruptCallback);
        }

        private bool IsTimedOut() => ReadPacketTimeout > 0 && readClock.Elapsed.TotalSeconds > ReadPacketTimeout;

        private bool IsInterrupted() => interrupted || cancellationToken.IsCancellationRequested || IsTimedOut();
    }
}
