/*
 * Turns Direct3D 11 hardware-decoded FFmpeg frames into RGB images in a Unity RenderTexture
 * through a native plugin. Prepare allocates, once, two slots, each with a luma texture, a chroma
 * texture and a YUV-to-RGB material. ExportTexture hands a frame to the plugin for a slot, wraps
 * the plugin's luma and chroma textures as Unity external textures and blits them through that
 * slot's material. ReleaseResources frees the plugin's resources and empties the slots, which the
 * next export refills.
 */
using System;
using System.Runtime.InteropServices;
using FFmpeg.AutoGen;
using NLog;
using PeldaRia.Logging;
using UnityEngine;
using UnityEngine.Rendering;

namespace PeldaRia.Video.SXPlayer
{
    public static class SXPlayerWinHelper
    {
        public static readonly AVPixelFormat[] SupportedHWPixelFormats = new[] { AVPixelFormat.AV_PIX_FMT_D3D11 };
        
        private static Texture2D[] chromaTextures = null;
        private static Texture2D[] lumaTextures = null;
        private static Material[] materialsYuvToRgb = null;
        private static bool prepared = false;
        private static bool pixelFormatLogged = false;
        private static bool isDirect3D12 = false;
        
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        
        private struct ShaderID
        {
            public static int chromaTexture = Shader.PropertyToID("_ChromaTexture");
            public static int lumaTexture = Shader.PropertyToID("_LumaTexture");
        }
        
        /// <summary>
        /// Entry points of the native plugin, which ExportTexture calls in this order for one slot
        /// index: set size, create, then the luma and chroma getters.
        /// </summary>
        [DllImport("SXPlayerWinPlugin", EntryPoint="_SetTextureSize")]
        private static extern void _SetTextureSize(int width, int height);

        [DllImport("SXPlayerWinPlugin", EntryPoint="_CreateTextureFromImageD3D11")]
        private static extern unsafe bool _CreateTextureFromImageD3D11(byte* data0, byte* data1, int index, bool* initFailed);

        [DllImport("SXPlayerWinPlugin", EntryPoint="_GetChromaTexturePtr")]
        private static extern unsafe ulong _GetChromaTexturePtr(int index, int* width, int* height);

        [DllImport("SXPlayerWinPlugin", EntryPoint="_GetLumaTexturePtr")]
        private static extern ulong _GetLumaTexturePtr(int index);

        [DllImport("SXPlayerWinPlugin", EntryPoint="_ReleaseResources")]
        private static extern void _ReleaseResources();

        public static bool IsWin => true;
        public static AVHWDeviceType SupportedHWDeviceType => AVHWDeviceType.AV_HWDEVICE_TYPE_D3D11VA;

        /// <summary>
        /// The slot arrays and materials are built only on the first call. Every call resets
        /// pixelFormatLogged, so the format of the next exported frame is logged again.
        /// </summary>
        public static void Prepare()
        {
            if (!prepared)
            {
                Prepare(2);
                prepared = true;
            }
            pixelFormatLogged = false;
        }
        
        /// <summary>
        /// Unbinds the textures from the materials but keeps the arrays, the materials and the
        /// prepared flag. ExportTexture then recreates external textures in the emptied slots,
        /// without another Prepare.
        /// </summary>
        public static void ReleaseResources()
        {
            _ReleaseResources();
            if (chromaTextures != null)
            {
                for (var i = 0; i < chromaTextures.Length; i++)
                {
                    chromaTextures[i] = null;
                }
            }
            if (lumaTextures != null)
            {
                for (var i = 0; i < lumaTextures.Length; i++)
                {
                    lumaTextures[i] = null;
                }
            }
            if (materialsYuvToRgb != null)
            {
                foreach (var mat in materialsYuvToRgb)
                {
                    mat.SetTexture(ShaderID.chromaTexture, null);
                    mat.SetTexture(ShaderID.lumaTexture, null);
                }
            }
            pixelFormatLogged = false;
        }
        
        /// <summary>
        /// index selects a slot and must be 0 or 1, and Prepare must run first because the slot
        /// arrays start null. initFailed is true for a frame with no hardware context or a
        /// non-D3D11 format. It takes the plugin's report when creation fails and is false for
        /// every later outcome, including missing native textures.
        /// </summary>
        public static unsafe bool ExportTexture(AVFrame* framePtr, int index, RenderTexture outputTexture, out bool initFailed)
        {
            if ((IntPtr)framePtr->hw_frames_ctx == IntPtr.Zero)
            {
                Log.Warn("AVFrame's hw_frames_ctx is null - HW decoding was not initialized.");
                initFailed = true;
                return false;
            }
            
            if (!pixelFormatLogged)
            {
                LogPixelFormat(framePtr);
                pixelFormatLogged = true;
            }

            if (framePtr->format != (int)AVPixelFormat.AV_PIX_FMT_D3D11)
            {
                initFailed = true;
                return false;
            }

            var lumaWidth = framePtr->width;
            var lumaHeight = framePtr->height;
            _SetTextureSize(lumaWidth, lumaHeight);
            bool _initFailed;
            // For D3D11 frames FFmpeg puts the texture in data[0] and its array slice index in
            // data[1]; both are passed to the plugin unchanged.
            if (!_CreateTextureFromImageD3D11(framePtr->data[0],  framePtr->data[1], index, &_initFailed))
            {
                initFailed = _initFailed;
                return false;
            }
                
            initFailed = false;
            var lumaTex = (IntPtr)(long)_GetLumaTexturePtr(index);
            int chromaWidth, chromaHeight;
            // The chroma size comes from the plugin rather than the frame, because the chroma
            // plane can be smaller than the luma plane.
            var chromaTex = (IntPtr)(long)_GetChromaTexturePtr(index, &chromaWidth, &chromaHeight);
            if (chromaTex == IntPtr.Zero || lumaTex == IntPtr.Zero)
                return false;

            var chromaTexture = chromaTextures[index];
            var lumaTexture = lumaTextures[index];
            // A Unity wrapper is rebuilt only when the slot is empty or the native size changed.
            // Otherwise UpdateExternalTexture re-points the existing wrapper, so no new Texture2D
            // is made per frame.
            if (chromaTexture == null || chromaTexture.width != chromaWidth || chromaTexture.height != chromaHeight)
            {
                // RG16 gives two 8-bit channels for the two chroma components, alongside R8 for
                // the single luma channel.
                chromaTexture = CreateExternalTexture(chromaWidth, chromaHeight, TextureFormat.RG16, chromaTex);
                chromaTextures[index] = chromaTexture;
            }
            else
            {
                chromaTexture.UpdateExternalTexture(chromaTex);
            }
            
            if (lumaTexture == null || lumaTexture.width != lumaWidth || lumaTexture.height != lumaHeight)
            {
                lumaTexture = CreateExternalTexture(lumaWidth, lumaHeight, TextureFormat.R8, lumaTex);
                lumaTextures[index] = lumaTexture;
            }
            else
            {
                lumaTexture.UpdateExternalTexture(lumaTex);
            }

            if (chromaTexture == null || lumaTexture == null)
            {
                return false;
            }

            var mat = materialsYuvToRgb[index];
            mat.SetTexture(ShaderID.chromaTexture, chromaTexture);
            mat.SetTexture(ShaderID.lumaTexture, lumaTexture);
            // With a null source, the shader reads only the luma and chroma textures bound just
            // above.
            Graphics.Blit(null, outputTexture, mat);

            return true;
        }
        
        private static Texture2D CreateExternalTexture(int width, int height, TextureFormat format, IntPtr nativeTex)
        {
            var tex = Texture2D.CreateExternalTexture(width, height, format, false, false, nativeTex);
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;
            return tex;
        }
        
        /// <summary>
        /// Records whether Unity runs on Direct3D 12 and logs the graphics API. It then builds
        /// count texture slots and one material per slot from the hidden YUV-to-RGB shader.
        /// </summary>
        private static void Prepare(int count)
        {
            isDirect3D12 = SystemInfo.graphicsDeviceType == GraphicsDeviceType.Direct3D12;
            Log.Info($"SXPlayer Graphics API: {SystemInfo.graphicsDeviceType}");

            // Ref. https://learn.microsoft.com/en-us/windows/win32/direct3d11/d3d10-graphics-programming-guide-resources-video
            chromaTextures = new Texture2D[count];
            lumaTextures = new Texture2D[count];
            materialsYuvToRgb = new Material[count];
            var shaderYuvToRgb = Shader.Find($"Hidden/Sydenor/SXPlayer/YUVtoRGB");
            for (var i = 0; i < materialsYuvToRgb.Length; i++)
            {
                materialsYuvToRgb[i] = new Material(shaderYuvToRgb);
            }
        }
        
        /// <summary>
        /// Any format other than D3D11 is logged at Warn, and ExportTexture rejects such a frame
        /// right after this call.
        /// </summary>
        private static unsafe void LogPixelFormat(AVFrame* framePtr)
        {
            if ((IntPtr)framePtr == IntPtr.Zero)
                return;
            
            AVPixelFormat expectedD3D11Format = AVPixelFormat.AV_PIX_FMT_D3D11;
            AVPixelFormat currentFormat = (AVPixelFormat)framePtr->format;
            if (currentFormat == expectedD3D11Format)
            {
                Log.Info($"Frame decoded with pixel format: {currentFormat}");
            }
            else
            {
                Log.Warn($"Frame decoded with pixel format: {currentFormat}, but expected format is {expectedD3D11Format}");
            }
        }
    }
}
