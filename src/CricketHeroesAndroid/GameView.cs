/*
 * An Android game view that creates a double-buffered framebuffer with 16-bit colour, 24-bit depth
 * and vsync, raises MainActivity flags when the surface is ready or its context is lost, and
 * passes touches to the input layer, dropping them while a wait set by WaitForRender is open.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using OpenTK;
using OpenTK.Graphics.ES20;
using OpenTK.Platform.Android;
using Android.Hardware;
using Android.Graphics;
using Android.Animation;
using System.Xml.Serialization;
using Mono.Data.Sqlite;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter;

namespace CricketHeroesAndroid
{
    public class GameView : AndroidGameView
    {
        /// <summary>
        /// Shared deadline: touches arriving before this time are cleared and treated as handled.
        /// </summary>
        public static DateTime WaitUntil = DateTime.Now;
        public GameView(Context context) : base(context)
        {
        }
        protected override void CreateFrameBuffer()
        {
            GraphicsMode = new AndroidGraphicsMode(16,24,0,0,2,false);
            base.CreateFrameBuffer();
            this.GraphicsContext.VSync = true;
            MainActivity.initialised = true;
        }
        /// <summary>
        /// Called at time t with the default delay, touches are ignored until t plus 300 ms.
        /// </summary>
        public static void WaitForRender(int delay = 300)
        {
            WaitUntil = DateTime.Now.AddMilliseconds(delay);
        }
        protected override void OnContextLost (EventArgs e)
        {
            MainActivity.shouldReload = true;
            base.OnContextLost(e);
        }
        public override bool OnTouchEvent(MotionEvent e)
        {
            base.OnTouchEvent(e);
            // Multi-touch state is updated on every event, even inside the wait window.
            Utility.Input.SDL.MultiTouchEvent(e);
            if (DateTime.Now < WaitUntil)
            {
                // Returning true reports the event as consumed without reaching TouchEvent.
                Utility.Input.SDL.Clear(false, 300);
                return true;
            } 
            return Utility.Input.SDL.TouchEvent(e);
        }
    }
} 
