/*
 * Scans a video file with a software FFmpeg decoder to detect packets whose length prefix overruns
 * the packet. The constructor registers the FFmpeg libraries and routes FFmpeg logging to NLog.
 * OpenVideo must then create the decoder once, after which Check reads a packet, validates it and
 * seeks ahead by a fixed frame step until the stream ends, a bad packet appears or cancellation is
 * requested. Dispose or the finalizer interrupts and frees the decoder.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using NLog;
using PeldaRia.Logging;
using PeldaRia.Video.FFmpeg;
using FFmpeg.AutoGen;
using UnityEngine;

namespace PeldaRia.Video.SXPlayer
{
    public class SXPlayerVideoChecker : IDisposable
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly string videoFilePath;
        private StreamDecoder decoder;
        private bool disposed;
        
        /// <summary>
        /// Until OpenVideo succeeds, these report -1, or (-1, -1) for the size, instead of
        /// throwing.
        /// </summary>
        public double FrameRate => decoder?.FrameRate ?? -1.0f;
        public long FrameCount => decoder?.FrameCount ?? -1;
        public Vector2Int FrameSize => decoder?.FrameSize ?? new Vector2Int(-1, -1);
        public bool IsOpening { get; private set; }
        
        public SXPlayerVideoChecker(string videoFilePath)
        {
            this.videoFilePath = videoFilePath;

            FFmpegHelper.RegisterFFmpegBinaries();
            Log.Info($"FFmpeg libs folder: {ffmpeg.RootPath}");
            Log.Info($"FFmpeg version info: {ffmpeg.av_version_info()}");
            SetupLogging();
        }

        ~SXPlayerVideoChecker()
        {
            Dispose(false);
        }
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        /// <summary>
        /// Throws while a decoder already exists. If construction or setup fails, the partial
        /// decoder is disposed and the exception rethrown, so a later call can retry. IsOpening is
        /// true only while the decoder is being built.
        /// </summary>
        public void OpenVideo(CancellationToken ct = default)
        {
            if (decoder != null)
                throw new InvalidOperationException("Video already opened.");

            try
            {
                IsOpening = true;
                var hwDecoder = AVHWDeviceType.AV_HWDEVICE_TYPE_NONE;
                decoder = new StreamDecoder(videoFilePath, hwDecoder, ct);
                decoder.ReadPacketTimeout = 30.0;
            }
            catch
            {
                DisposeDecoder();
                throw;
            }
            finally
            {
                IsOpening = false;
            }
        }

        /// <summary>
        /// Returns true when end of stream is read or idx passes FrameCount, and false on a bad
        /// packet. It throws on other read errors or on cancellation. seekStep must be positive,
        /// because idx grows only by seekStep; with zero the loop keeps seeking to the same frame.
        /// </summary>
        public unsafe bool Check(int seekStep, CancellationToken ct = default)
        {
            if (decoder == null)
                throw new InvalidOperationException("Video stream is not opened. Call OpenVideo first.");

            var packet = ffmpeg.av_packet_alloc();
            int idx = 0;
            try
            {
                while (true)
                {
                    var loadResult = decoder.ReadPacket(packet, out var loadError, out var timeoutOccured, out var dropped);
                    if (loadError < 0)
                    {
                        if (loadError == ffmpeg.AVERROR_EOF)
                            return true;
                        else
                            FFmpegHelper.ThrowExceptionIfError(loadError);
                    }

                    // The first four bytes are read big-endian as a payload length, which must fit
                    // in the rest of the packet. Example: bytes 00 00 01 00 give 256, but a
                    // 200-byte packet has only 196 bytes after the prefix, so it is reported as
                    // corrupt.
                    if ((*packet).size >= 4)
                    {
                        // Hot fix for corrupted packets: https://ffmpeg.org/pipermail/ffmpeg-devel/2019-March/241978.html
                        var frameSize = ((uint)(*packet).data[0] << 24) | ((uint)(*packet).data[1] << 16) | ((uint)(*packet).data[2] << 8) | (*packet).data[3];
                        if (frameSize > (*packet).size - 4)
                        {
                            Log.Warn($"Corrupted packet {loadResult} found: Invalid packet payload size ({frameSize} > {(*packet).size - 4})");
                            break;
                        }
                    }

                    idx = idx + seekStep;
                    if (idx > decoder.FrameCount)
                    {
                        return true;
                    }
                    else
                    {
                        decoder.Seek(idx, false);
                    }
                    
                    // Unreferencing the packet's data before the next read lets the one allocated
                    // packet be reused; the finally block frees it on every exit.
                    ffmpeg.av_packet_unref(packet);
                    
                    ct.ThrowIfCancellationRequested();
                }
            }
            finally
            {
                ffmpeg.av_packet_free(&packet);
            }
            
            return false;
        }
        
        /// <summary>
        /// The disposed flag makes repeat calls do nothing; Dispose and the finalizer run the same
        /// steps.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            Log.Info("Disposing SXPlayerVideoChecker...");
            decoder?.Interrupt();
            DisposeDecoder();
            Log.Info("SXPlayerVideoChecker disposed.");
            disposed = true;
        }

        private void DisposeDecoder()
        {
            decoder?.Dispose();
            decoder = null;
        }
        
        [AOT.MonoPInvokeCallback(typeof(av_log_set_callback_callback))]
        private static unsafe void logCallback(void* p0, int level, string format, byte* vl)
        {
            // Only messages at or below the current av_log level reach NLog, all at Info.
            // SetupLogging sets the quiet level, so nothing passes until av_log_set_level is
            // called with a higher one.
            if (level > ffmpeg.av_log_get_level()) return;

            // av_log_format_line writes at most 1024 bytes into the stack buffer and truncates
            // longer lines. printPrefix tells FFmpeg whether to print the context prefix, and
            // FFmpeg updates it.
            int lineSize = 1024;
            byte* lineBuffer = stackalloc byte[lineSize];
            var printPrefix = 1;
            ffmpeg.av_log_format_line(p0, level, format, vl, lineBuffer, lineSize, &printPrefix);
            var line = Marshal.PtrToStringAnsi((IntPtr)lineBuffer);

            Log.Info(line);
        }

        /// <summary>
        /// Kept in a static field so the delegate is not garbage-collected while FFmpeg holds its
        /// function pointer.
        /// </summary>
        private static readonly unsafe av_log_set_callback_callback LogCallbackDelegate = new av_log_set_callback_callback(logCallback);

        private static unsafe void SetupLogging()
        {
            ffmpeg.av_log_set_level(ffmpeg.AV_LOG_QUIET);
            ffmpeg.av_log_set_callback(LogCallbackDelegate);
        }
    }
}
