using System;
using System.Threading;

using Android.OS;
using Android.Content;

using Resources.Logs;
using Resources.Models;
using Resources.Textures;
using Resources.Fonts;

using GameEngine.Resources.Sound;
using GameEngine.Database;
using GameSparks.Core;
using Utility.Input;
using CricketHeroesAndroid;

namespace Cricket.Main{
	/// <summary>
	/// Manages the cleanup of all important static variables
	/// </summary>
	public class Teardown{
		/// <summary>
		/// Delegate for any cleanup callbacks
		/// </summary>
		public delegate void CleanupDelegate();

		/// <summary>
		/// Fail softly, at least our callback will fire
		/// </summary>
		public static void FailSoftly(Action callback){
			// Swallows every exception from the callback so the caller keeps running.
			try{
				callback();
			}catch (Exception){
				// Don't care
			}
		}

		/// <summary>
		/// Fail with report, an exception report is generated before the process is killed
		/// </summary>
		public static void FailWithReport(Action callback){
			// Prefs are read before the callback runs, so the crash flag can still be written
			// after a failure.
			ISharedPreferences prefs = MainActivity.Prefs;
			try{
				callback();
			}catch(Exception e){
				var edit = prefs.Edit();
				edit.PutBoolean("did_crash", true);
				// Commit writes synchronously, so the flag is stored before the process is killed
				// below.
				edit.Commit();

				Thread t = new Thread(
					() => {
						LogManager.GenerateExceptionReport(e);
					}
				);

				t.Start();
				// Join blocks until the report is written. Without it, KillProcess could end the
				// report thread partway.
				t.Join();

				// Resources are released before the kill, because nothing runs after KillProcess.
				CleanupResources();

				Process.KillProcess(Process.MyPid());
			}
		}

		/// <summary>
		/// Absolutely safe our cleanup from any exceptions
		/// </summary>
		private static void SafeCleanup(CleanupDelegate callback){
			// Each step is wrapped on its own, so one failing step still lets the later steps run.
			try{
				callback();
			}catch(Exception e){
				LogManager.Instance.AddException(e);
			}
		}

		/// <summary>
		/// Performs the actual cleanup of all resources
		/// </summary>
		public static void CleanupResources(){
			// The backend connection shuts down first, before the worker and background stop.
			SafeCleanup(() => {
				GS.ShutDown();
			});
			SafeCleanup(() => {
				if (GameInstance.ActiveInstance != null)
					GameInstance.ActiveInstance.StopBackground();
			});
			SafeCleanup(() => {
				if (GameInstance.ActiveInstance != null)
					GameInstance.ActiveInstance.StopWorker();
			});
			SafeCleanup(() => {
				SDL.Stop();
			});
			SafeCleanup(() => {
				SoundManager.Instance.Close();
			});
			SafeCleanup(() => {
				TextureManager.Instance.Clear(true);
			});
			SafeCleanup(() => {
				ModelCache.Clear();
			});
			SafeCleanup(() => {
				DatabaseManager.Stop();
			});
			SafeCleanup(() => {
				// The log closes last, so failures in the earlier steps can still be recorded
				// through AddException.
				LogManager.Instance.Close();
			});
		}
	}
}
