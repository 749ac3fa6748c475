// Stand-in for OpenTK's Android platform (OpenTK.Platform.Android: AndroidGameView,
// AndroidGraphicsMode): a real OpenGL ES 1.1 context from Mesa through EGL's surfaceless
// platform, drawing into a pbuffer of the view's size, run by its own frame thread.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using Android.Content;
using OpenTK.Graphics;
using SkiaSharp;
using ES11 = OpenTK.Graphics.ES11;

namespace OpenTK.Platform.Android
{
    public class AndroidGraphicsMode : GraphicsMode
    {
        public AndroidGraphicsMode(ColorFormat color, int depth, int stencil, int samples, int buffers, bool stereo)
            : base(color, depth, stencil, samples, 0, buffers, stereo) { }
    }

    public class AndroidGameView : global::Android.Views.View
    {
        Thread thread;
        volatile bool stopping;
        readonly ManualResetEventSlim running = new ManualResetEventSlim(true);
        readonly object frameGate = new object();
        byte[] lastFrame;
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        static int frameThreads;

        /// <summary>Runs an action on the frame thread before its next frame, so that it does not run beside a
        /// frame; with no frame thread running it runs at once.</summary>
        public static void Post(Action action)
        {
            if (Volatile.Read(ref frameThreads) > 0) posted.Enqueue(action);
            else action();
        }

        public AndroidGameView(Context context) : base(context)
        {
            Size = ((global::Android.App.Application)global::Android.App.Application.Context).ScreenSize;
        }

        public Size Size { get; }
        public GraphicsMode GraphicsMode { get; set; }
        public IGraphicsContext GraphicsContext { get; private set; }

        public event EventHandler<EventArgs> Load;
        public event EventHandler<FrameEventArgs> UpdateFrame;
        public event EventHandler<FrameEventArgs> RenderFrame;

        /// <summary>Makes the GL context, current on the calling (frame) thread.</summary>
        protected virtual void CreateFrameBuffer()
        {
            GraphicsContext = EglHeadless.Create(Size.Width, Size.Height, GraphicsMode?.Depth ?? 16);
        }

        protected virtual void OnContextLost(EventArgs e) { }

        /// <summary>Starts the frame thread: the context, Load once, then UpdateFrame and RenderFrame each frame until Stop.</summary>
        public void Run(double updatesPerSecond)
        {
            if (thread != null) return;
            thread = new Thread(() => Loop(1.0 / updatesPerSecond)) { IsBackground = true, Name = "GL" };
            thread.Start();
        }

        void Loop(double period)
        {
            CreateFrameBuffer();
            Interlocked.Increment(ref frameThreads);
            Load?.Invoke(this, EventArgs.Empty);
            var clock = Stopwatch.StartNew();
            double last = 0;
            while (!stopping)
            {
                running.Wait();
                if (stopping) break;
                while (posted.TryDequeue(out Action action)) action();
                double now = clock.Elapsed.TotalSeconds;
                UpdateFrame?.Invoke(this, new FrameEventArgs(now - last));
                RenderFrame?.Invoke(this, new FrameEventArgs(now - last));
                last = now;
                int rest = (int)((now + period - clock.Elapsed.TotalSeconds) * 1000);
                if (rest > 0) Thread.Sleep(rest);
            }
            Interlocked.Decrement(ref frameThreads);
            GraphicsContext?.Dispose();
        }

        public void Pause() => running.Reset();
        public void Resume() => running.Set();

        public void Stop()
        {
            stopping = true;
            running.Set();
            if (thread != null && thread != Thread.CurrentThread) thread.Join(5000);
        }

        /// <summary>Ends the frame: keeps its pixels for a screenshot.</summary>
        public void SwapBuffers()
        {
            var pixels = new byte[Size.Width * Size.Height * 4];
            ES11.GL.ReadPixels(0, 0, Size.Width, Size.Height, ES11.All.Rgba, ES11.All.UnsignedByte, pixels);
            lock (frameGate) lastFrame = pixels;
        }

        /// <summary>Writes the last frame shown to a PNG file; false if none was shown yet.</summary>
        public bool SaveFrame(string file)
        {
            byte[] pixels;
            lock (frameGate) pixels = lastFrame;
            if (pixels == null) return false;
            int w = Size.Width, h = Size.Height, row = w * 4;
            using var bitmap = new SKBitmap(w, h, SKColorType.Rgba8888, SKAlphaType.Unpremul);
            var flipped = new byte[pixels.Length];
            for (int y = 0; y < h; y++) Buffer.BlockCopy(pixels, (h - 1 - y) * row, flipped, y * row, row);  // GL rows run bottom-up
            Marshal.Copy(flipped, 0, bitmap.GetPixels(), flipped.Length);
            using var data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
            using var stream = System.IO.File.Create(file);
            data.SaveTo(stream);
            return true;
        }
    }

    /// <summary>An OpenGL ES 1.1 context on Mesa's surfaceless EGL platform, with a pbuffer surface. All contexts
    /// of the process share their textures, as the phone's one context would keep them.</summary>
    public static class EglHeadless
    {
        static IntPtr shared = IntPtr.Zero;
        const string L = "libEGL.so.1";
        [DllImport(L)] static extern IntPtr eglGetProcAddress(string name);
        [DllImport(L)] static extern IntPtr eglGetDisplay(IntPtr nativeDisplay);
        [DllImport(L)] static extern bool eglInitialize(IntPtr dpy, out int major, out int minor);
        [DllImport(L)] static extern bool eglBindAPI(int api);
        [DllImport(L)] static extern bool eglChooseConfig(IntPtr dpy, int[] attribs, IntPtr[] configs, int size, out int n);
        [DllImport(L)] static extern IntPtr eglCreatePbufferSurface(IntPtr dpy, IntPtr cfg, int[] attribs);
        [DllImport(L)] static extern IntPtr eglCreateContext(IntPtr dpy, IntPtr cfg, IntPtr share, int[] attribs);
        [DllImport(L)] static extern bool eglMakeCurrent(IntPtr dpy, IntPtr draw, IntPtr read, IntPtr ctx);
        [DllImport(L)] static extern IntPtr eglGetCurrentContext();
        [DllImport(L)] static extern int eglGetError();
        delegate IntPtr GetPlatformDisplayEXT(int platform, IntPtr nativeDisplay, int[] attribs);
        const int EGL_NONE = 0x3038, EGL_PLATFORM_SURFACELESS_MESA = 0x31DD, EGL_OPENGL_ES_API = 0x30A0;

        public static GraphicsContext Create(int w, int h, int depth)
        {
            // Surfaceless platform: no X server, no /dev/dri needed (llvmpipe). Falls back to EGL_DEFAULT_DISPLAY.
            var gpd = eglGetProcAddress("eglGetPlatformDisplayEXT");
            IntPtr dpy = gpd != IntPtr.Zero
                ? Marshal.GetDelegateForFunctionPointer<GetPlatformDisplayEXT>(gpd)(EGL_PLATFORM_SURFACELESS_MESA, IntPtr.Zero, new[] { EGL_NONE })
                : eglGetDisplay(IntPtr.Zero);
            Check(dpy != IntPtr.Zero && eglInitialize(dpy, out _, out _), "eglInitialize");
            Check(eglBindAPI(EGL_OPENGL_ES_API), "eglBindAPI");
            int[] cfgAttribs = { 0x3033 /*SURFACE_TYPE*/, 0x0001 /*PBUFFER_BIT*/, 0x3040 /*RENDERABLE_TYPE*/, 0x0001 /*OPENGL_ES_BIT*/,
                                 0x3024, 8, 0x3023, 8, 0x3022, 8, 0x3021, 8 /*R,G,B,A*/, 0x3025, depth /*DEPTH*/, EGL_NONE };
            var cfgs = new IntPtr[1];
            Check(eglChooseConfig(dpy, cfgAttribs, cfgs, 1, out int n) && n > 0, "eglChooseConfig");
            var surf = eglCreatePbufferSurface(dpy, cfgs[0], new[] { 0x3057 /*WIDTH*/, w, 0x3056 /*HEIGHT*/, h, EGL_NONE });
            Check(surf != IntPtr.Zero, "eglCreatePbufferSurface");
            IntPtr ctx;
            lock (typeof(EglHeadless))
            {
                ctx = eglCreateContext(dpy, cfgs[0], shared, new[] { 0x3098 /*CONTEXT_CLIENT_VERSION*/, 1, EGL_NONE });
                if (shared == IntPtr.Zero) shared = ctx;
            }
            Check(ctx != IntPtr.Zero && eglMakeCurrent(dpy, surf, surf, ctx), "eglCreateContext/eglMakeCurrent");

            // Hand the current context to OpenTK; the ES11 entry points load through eglGetProcAddress.
            var gc = new GraphicsContext(new ContextHandle(ctx), eglGetProcAddress, () => new ContextHandle(eglGetCurrentContext()));
            gc.LoadAll();
            return gc;
        }

        static void Check(bool ok, string what)
        {
            if (!ok) throw new Exception($"{what} failed, eglGetError=0x{eglGetError():X}");
        }
    }
}
