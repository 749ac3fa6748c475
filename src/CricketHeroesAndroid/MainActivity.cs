/*
 * Hosts the game on Android, keeping the GameView and Game in static fields so other code can
 * reach them through MainActivity.Instance and the statics. OnCreate sets up audio. OnResume
 * registers crash and analytics services, initialises ads, starts the accelerometer, and then
 * either builds and initialises the game or reloads fonts and textures. OnPause and OnDestroy
 * autosave the active game before pausing or stopping the view. Ad removal and unlocked modes are
 * kept as "true"/"false" strings in a private SharedPreferences file, and are synced from
 * GameSparks virtual goods once a Facebook login connects to GameSparks. Most GameSparks helpers
 * do nothing unless IsConnected is true.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.Views;
using Android.OS;
using Android.Content;

using Android.Provider;
using Android.Telephony;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

using DeviceMotion.Plugin;
using DeviceMotion.Plugin.Abstractions;

using HockeyApp.Android;
using HockeyApp.Android.Metrics;
using Android.Media;
using IO = Java.IO;

using Net = System.Net;
using Math = System.Math;

using Resources.Textures;
using Plugin.InAppBilling;
using System.Threading.Tasks;
using Android.Gms.Ads;
using Android.Gms.Ads.Formats;


using Xamarin.Auth;
using Xamarin.Social;

using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Api.Messages;

using Cricket.Main;
using Cricket.Main.UI;
using Cricket.Main.GameObject;
using Utility.Input;
using Utility.Graphics;

namespace CricketHeroesAndroid
{
	
	/// <summary>
	/// Single-instance launch and the declared ConfigurationChanges mean rotation and keyboard
	/// changes do not recreate the activity, so the static view and game carry over without a
	/// rebuild.
	/// </summary>
	[Activity(Label = "Cricket Heroes"
              , MainLauncher = true
              , Icon = "@drawable/icon"
              , Theme = "@android:style/Theme.Black.NoTitleBar.Fullscreen"
              , LaunchMode = LaunchMode.SingleInstance
              , HardwareAccelerated = true
              , ScreenOrientation = ScreenOrientation.Landscape
              , ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.Keyboard)]
	public class MainActivity : Activity
	{
        /// <summary>
        /// Set in OnResume and nulled by Kill; ResetDecorOptions and the keyboard methods
        /// dereference it, so they need a live view.
        /// </summary>
        public static GameView view = null;
		public static Game game = null;
        public static string appSecret = "<APPCENTER_APP_SECRET>";
        public static string appID = "<HOCKEYAPP_APP_ID>";
        public static string CLIENT_ID = "<FACEBOOK_CLIENT_ID>";

        public string AD_APP_ID = "<ADMOB_APP_ID>";

		private Action<View.KeyEventArgs> keyboardCallback = null;

		/// <summary>
		/// While true, CheckForUpdates skips HockeyApp update registration.
		/// </summary>
		public static bool storeBuild = true;
		public static MainActivity Instance = null;
        public static SoundPool soundPool = null;
        public static AudioManager audioManager = null;
		/// <summary>
		/// Maps a resource key to the SoundPool sound id returned by Load; PrepareSound locks on it
		/// while filling it.
		/// </summary>
		public static Dictionary<int, int> sounds = new Dictionary<int, int>();
        public static double SensorX;
        public static double SensorY;
        public static double SensorZ;
        /// <summary>
        /// The X delta is measured from the first accelerometer reading, while the Y and Z deltas
        /// equal the raw values because they subtract 0.
        /// </summary>
        public static double SensorDX;
        public static double SensorDY;
        public static double SensorDZ;
        /// <summary>
        /// Static baseline for the X tilt; only the first reading while tilt controls are on sets
        /// FirstX.
        /// </summary>
        public static bool FirstReading = true;
        public static double FirstX = 0;
		
		/// <summary>
		/// initialising stops OnResume from building a second view; Reload returns early while it
		/// is true or while initialised is false.
		/// </summary>
		public static bool initialising = false;
		public static bool initialised = false;
		public static bool shouldReload = false;

		public bool IsConnected;
		public bool IsConnecting;
		private Action<bool> gameSparksAvailableHandler = null;

		public static string ANDROID_PLAY_URL = "https://play.google.com/store/apps/details?id=com.melrivex.cricketheroes";
				
		/// <summary>
		/// Injects the back button as an Escape press: clearing oldKey and setting key makes code
		/// that compares the two arrays see a fresh press.
		/// </summary>
		public override void OnBackPressed()
		{
			SDL.oldKey[SDL.SDLK_ESCAPE] = false;
			SDL.key[SDL.SDLK_ESCAPE] = true;
		}
		
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);	
			// Routes the hardware volume buttons to the music stream, which is also the stream
			// PlaySound and FadeSound read to scale their volume.
			VolumeControlStream = Stream.Music;

			audioManager = (AudioManager)GetSystemService(Context.AudioService);
			// One shared pool of up to 32 simultaneous streams on the music stream; every sound
			// helper in this class goes through it.
			soundPool = new SoundPool(32, Stream.Music, 0);
			Xamarin.Essentials.Platform.Init(this, bundle);
		}

        public bool showingAd = false;
        public bool SHOW_ADS = true;
        /// <summary>
        /// Counts ShowAds calls since the last interstitial was shown; _ShowAds resets it to 0.
        /// </summary>
        public static int skippedAds = 0;
        public static float MAX_ADS_TO_SKIP = 12;

        /// <summary>
        /// Turns AdListener callbacks into C# events so _ShowAds can attach lambdas; each override
        /// calls the base first and raises its event only if something subscribed.
        /// </summary>
        private class Listener : AdListener
        {
            public delegate void AdLoadedEvent();
            public event AdLoadedEvent OnLoaded;

            public delegate void AdFailedEvent();
            public event AdFailedEvent OnFailed;

            public delegate void AdClosedEvent();
            public event AdClosedEvent OnClosed;

            public override void OnAdFailedToLoad(int errorCode)
            {
                base.OnAdFailedToLoad(errorCode);

                if (OnFailed != null)
                {
                    OnFailed();
                }
            }

            public override void OnAdLoaded()
            {
                base.OnAdLoaded();

                if (OnLoaded != null)
                {
                    OnLoaded();
                }
            }

            public override void OnAdClosed()
            {
                base.OnAdClosed();

                if (OnClosed != null)
                {
                    OnClosed();
                }
            }
        }

        /// <summary>
        /// Loads each key into the pool once, on first use; later calls find the key in the
        /// dictionary and skip Load.
        /// </summary>
        public static void PrepareSound(int key)
		{
			lock (sounds)
			{
				if (!sounds.ContainsKey(key))
				{
					int loaded = soundPool.Load(Instance, key, 1);
					sounds.Add(key, loaded);
				}
			}
		}

        /// <summary>
        /// Scales the requested volume by the device's music volume. Example: stream volume 10 of
        /// max 15 with volumeMixer 2 gives 10/15 × min(1, 2) ≈ 0.67; with volumeMixer 0.5 it gives
        /// ≈ 0.33. Returns the stream handle that StopSound and FadeSound expect.
        /// </summary>
        public static int PlaySound(int key, float volumeMixer = 1f, int loops = 0, float rate = 1)
        {
            PrepareSound(key);

            int soundID = sounds[key];
            float actualVolume = (float)audioManager.GetStreamVolume(Stream.Music);
            float maxVolume = (float)audioManager.GetStreamMaxVolume(Stream.Music);
            float volume = (actualVolume / maxVolume) * Math.Min(1, volumeMixer);
            
            int handle = soundPool.Play(soundID, volume, volume, 1, loops, rate);
            
            return handle;
        }
		
		/// <summary>
		/// The argument goes straight to SoundPool.Stop, which takes a stream handle as returned by
		/// PlaySound, not the resource key passed to PlaySound.
		/// </summary>
		public static void StopSound(int key)
		{
			soundPool.Stop(key);
		}

        /// <summary>
        /// Recomputes the same base volume as PlaySound and then multiplies it by ratio, which is
        /// not clamped. Example: 10/15 with original 1 and ratio 0.5 sets both channels to ≈ 0.33.
        /// </summary>
        public static void FadeSound(int id, float original, float ratio)
        {
            float actualVolume = (float)audioManager.GetStreamVolume(Stream.Music);
            float maxVolume = (float)audioManager.GetStreamMaxVolume(Stream.Music);
            float volume = (actualVolume / maxVolume) * Math.Min(1, original);

            soundPool.SetVolume(id, volume * ratio, volume * ratio);
        }
        
        public void GiveFeedback()
        {
            FeedbackManager.ShowFeedbackActivity(ApplicationContext);
        }
        
        private void CheckForUpdates()
        {
            if (!storeBuild)
                UpdateManager.Register(this, appID);
        }

		/// <summary>
		/// Every call adds another KeyPress subscription and HideOnscreenKeyboard removes one, so
		/// calls must be paired or OnKeyPress runs more than once per key.
		/// </summary>
		public void ShowOnscreenKeyboard(Action<View.KeyEventArgs> callback = null)
		{
			keyboardCallback = callback;

			var inputManager = Application.GetSystemService(Context.InputMethodService) as Android.Views.InputMethods.InputMethodManager;
			
			inputManager.ShowSoftInput(view, Android.Views.InputMethods.ShowFlags.Forced);
			
			inputManager.ToggleSoftInput(Android.Views.InputMethods.ShowFlags.Forced,
			                             Android.Views.InputMethods.HideSoftInputFlags.ImplicitOnly);
			
			view.KeyPress += OnKeyPress;
		}
		
		/// <summary>
		/// Clearing the callback first means key events that arrive before the unsubscription are
		/// dropped by OnKeyPress.
		/// </summary>
		public void HideOnscreenKeyboard()
		{
			keyboardCallback = null;

			var inputManager = Application.GetSystemService(Context.InputMethodService) as Android.Views.InputMethods.InputMethodManager;
			
			inputManager.HideSoftInputFromWindow(view.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.None);
			

			view.KeyPress -= OnKeyPress;
		}
		
		
		/// <summary>
		/// Forwards key events only while a callback from ShowOnscreenKeyboard is set.
		/// </summary>
		private void OnKeyPress(object sender, View.KeyEventArgs e)
		{
			if (keyboardCallback != null)
				keyboardCallback(e);
		}

		private void UnregisterManagers()
		{
			UpdateManager.Unregister();
		}

		/// <summary>
		/// Returns false for every context, so every device is treated as a phone.
		/// </summary>
		public static bool IsTabletDevice(Context context)
		{
			return false;
		}
		
		/// <summary>
		/// Each call starts the accelerometer at game rate and adds a handler; OnResume calls it
		/// only while building a new view. The handler writes the static sensor fields only when
		/// TiltControls is 1 or 2.
		/// </summary>
		private void StartSensor()
		{
			CrossDeviceMotion.Current.Start(MotionSensorType.Accelerometer, MotionSensorDelay.Game);

            CrossDeviceMotion.Current.SensorValueChanged += (s, a) =>
            {
                switch (a.SensorType)
                {
                    case MotionSensorType.Accelerometer:
                        {
                            if (OptionsManager.Instance.TiltControls != 0 && OptionsManager.Instance.TiltControls < 3)
                            {
                                MotionVector current = (MotionVector)a.Value;

                                double posX = current.X;
                                double posY = current.Y;
                                double posZ = current.Z;

                                // The first X reading becomes the zero point. Example: first X 2.0
                                // and a later X 3.5 give SensorDX 1.5.
                                if (FirstReading)
                                {
                                    FirstReading = false;
                                    FirstX = current.X;
                                }
                                
                                SensorDX = posX - FirstX;
                                SensorDY = posY - 0;
                                SensorDZ = posZ - 0;

                                SensorX = posX;
                                SensorY = posY;
                                SensorZ = posZ;

                                // Mode 2 keeps only the Y delta, zeroing X and Z after they were
                                // computed.
                                if (OptionsManager.Instance.TiltControls == 2)
                                {
                                    SensorDX = 0;
                                    SensorDZ = 0;
                                }
                            }
                        }
                        break;
                }
            };
		}
		
		/// <summary>
		/// Autosaves only when there is an active instance that is not a finished tournament, and
		/// it is either a career game with states and careerFTPTeams, or a non-career game whose
		/// bowler is not named "Player" and that has statistics for the current inning; the
		/// InningNumber bound is checked before the array is indexed.
		/// </summary>
		private void Backup()
		{
			GameInstance instance = GameInstance.ActiveInstance;
			
			if (instance != null)
			{
				if (!instance.IsTournament || (instance.IsTournament && !instance.IsTournamentDone))
				{
					if ((instance.IsCareer && instance.State.Count > 0 && instance.careerFTPTeams != null) ||
						(!instance.IsCareer && instance.Bowler != null && instance.Bowler.Name != "Player" && instance.InningStatistics != null && instance.InningNumber < instance.InningStatistics.Length && instance.InningStatistics[instance.InningNumber] != null))
	                    instance.AutoSave();
				}
			}
		}

        public static bool reloading = false;
		
		/// <summary>
		/// Saves before stopping the view, then clears view and the flags so the next OnResume
		/// builds a fresh view instead of logging "ERROR".
		/// </summary>
		private void Kill()
		{
			Backup();
			UnregisterManagers();

			view.Stop();
			view = null;
			reloading = false;
			initialising = false;
		}

		protected override void OnDestroy()
		{
			Kill();
			
			base.OnDestroy();
		}
		
		public void SetupAds()
		{
            Android.Gms.Ads.MobileAds.Initialize(this.ApplicationContext, AD_APP_ID);
        }

		/// <summary>
		/// With ads off or removed, the callback runs at once and the counter does not move.
		/// Otherwise, with maxAds 12, calls 1–11 raise skippedAds to 1–11 and just run the
		/// callback; call 12 reaches 12, clears the modal, loader and tutorial queues, optionally
		/// clears the game state, and shows an ad.
		/// </summary>
		public void ShowAds(Action callback, float maxAds = 12, bool clearStates = true)
		{
            if (!SHOW_ADS || !HasAds)
            {
                if (callback != null) callback();
                return;
            }

            skippedAds++;

            if (skippedAds < maxAds)
            {
                if (callback != null) callback();
                return;
            }

            Game.Modal.Clear();
            Game.Loader.Clear();
            Game.Tutorial.Clear();
            
            // The non-short-circuit & evaluates state.Count even when clearStates is false, so
            // game.instance.state must be non-null here.
            if (game.instance.state.Count > 0 & clearStates)
            {
                game.instance.state.Clear();
            }
            
            _ShowAds(callback);
        }

        /// <summary>
        /// Builds a new interstitial on each call and keeps showingAd true until it fails or
        /// closes. On failure or close the callback runs, or, when there is none, a
        /// GameStateChooseBowler is pushed onto the game's state.
        /// </summary>
        public void _ShowAds(Action callback)
        {
            skippedAds = 0;
            showingAd = true;
            
            InterstitialAd ad = new InterstitialAd(this);

            ad.AdUnitId = "<ADMOB_INTERSTITIAL_UNIT_ID>";

            AdRequest request = new AdRequest.Builder()
                                            .AddTestDevice("<TEST_DEVICE_ID>")
                                            .Build();

            ad.LoadAd(request);
            
            var listener = new Listener();
            ad.AdListener = listener;

            listener.OnLoaded += () =>
            {
                ad.Show();

                showingAd = true;
            };

            listener.OnFailed += () =>
            {
                showingAd = false;
                
                Game.shouldRender = false;

                if (callback == null)
                {
                    game.instance.state.Push(new GameStateChooseBowler { Parent = game.instance });
                }
                else
                {
                    callback();
                }
            };

            listener.OnClosed += () =>
            {
                showingAd = false;

                Game.shouldRender = false;

                if (callback == null)
                {
                    game.instance.state.Push(new GameStateChooseBowler { Parent = game.instance});
                }
                else
                {
                    callback();
                }
            };
        }
		
		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
		}

		/// <summary>
		/// Runs fire-and-forget as async void, with every exception turned into a toast. The
		/// callback runs only after a non-null purchase. The finally block disconnects billing on
		/// every path, including the early return after a failed connect.
		/// </summary>
		public async void BuyProduct(string productId, Action callback)
		{
			try
			{
				// Emulator runs use the billing plugin's testing mode.
				CrossInAppBilling.Current.InTestingMode = OpenGL.IsEmulator;

				bool connected = await CrossInAppBilling.Current.ConnectAsync();
				
				if (!connected)
				{
					Game.AddToast("Could not connect to app store", emoji: MainActivity.Emoji("fail"));
					return;
				}

				InAppBillingPurchase purchase = await CrossInAppBilling.Current.PurchaseAsync(productId, ItemType.InAppPurchase);

				if (purchase == null)
				{
					Game.AddToast("Could not complete purchase", emoji: MainActivity.Emoji("fail"));
				}
				else
				{
					CrossInAppBilling.Current.AcknowledgePurchaseAsync(purchase.PurchaseToken);

					if (callback != null)
					{
						callback();
					}
				}
			}
			catch (Exception ex)
			{
				Game.AddToast("Could not complete purchase", emoji: MainActivity.Emoji("fail"));
			}
			finally
			{
				await CrossInAppBilling.Current.DisconnectAsync();
			}
		}

		#region backend accessors

		/// <summary>
		/// Returns the first stored Facebook account; with none stored, indexing the empty list
		/// throws.
		/// </summary>
		public Account GetAccount()
		{
			List<Account> accounts = (List<Account>)AccountStore.Create(this).FindAccountsForService("Facebook");
			return accounts[0];
		}

		/// <summary>
		/// Clearing the stored account and passing null to CheckBoughtItems re-enables ads and
		/// locks all three modes. IsConnected becomes false only if every earlier step succeeds;
		/// any exception is swallowed, leaves IsConnected true and so shows the toast.
		/// </summary>
		public void DisconnectGameSpark()
		{
			try
			{
				List<Account> accounts = (List<Account>)AccountStore.Create(this).FindAccountsForService("Facebook");
				AccountStore.Create(this).Delete(accounts[0], "Facebook");

				GS.Disconnect();
				this.CheckBoughtItems(null);

                this.IsConnected = false;
			}
			catch (Exception e)
			{
			}

            if (this.IsConnected)
            {
                Game.AddToast("Disconnect failed", emoji: MainActivity.Emoji("fail"));
            }
		}

		/// <summary>
		/// Buys one unit with the hero_bucks currency and passes the response on whether or not it
		/// has errors; while disconnected the callback is never called.
		/// </summary>
		public void GameSparkBuyVirtualGoods(string shortCode, Action<BuyVirtualGoodResponse> callback)
		{
			if (this.IsConnected)
			{
				new BuyVirtualGoodsRequest()
                                .SetQuantity(1)
                                .SetCurrencyShortCode("hero_bucks")
                                .SetShortCode(shortCode)
                                 .Send((response) =>
								{
									if (callback != null)
									{
										callback(response);
									}
								});
			}
		}

		/// <summary>
		/// Unlike the list helpers, this passes error responses on too, and it requires a non-null
		/// callback.
		/// </summary>
		public void GameSparkGetAccountDetails(Action<AccountDetailsResponse> callback)
		{
			if (this.IsConnected)
			{
				new AccountDetailsRequest().Send((response) =>
				{
					callback(response);
				});
			}
		}

		/// <summary>
		/// While disconnected, or when the response has errors, the callback is silently not
		/// called; the leaderboard and achievement helpers below follow the same rule.
		/// </summary>
		public void GameSparkListVirtualGoods(Action<ListVirtualGoodsResponse> callback)
		{
			if (this.IsConnected)
			{
				new ListVirtualGoodsRequest().Send((response) =>
				{
					if (!response.HasErrors)
					{
						if (callback != null)
						{
							callback(response);
						}
					}
				});
			}
		}

		public void GameSparkListLeaderboards(string leaderboard, Action<LeaderboardDataResponse> callback)
		{
			if (this.IsConnected)
			{				
				// Asks for 50 entries plus the first 10 and last 10 of the board.
				new LeaderboardDataRequest()
                                    .SetLeaderboardShortCode(leaderboard)
                                    .SetEntryCount(50)
                                    .SetIncludeFirst(10)
                                    .SetIncludeLast(10)
                                    .Send((response) =>
				{
					if (!response.HasErrors)
					{
						if (callback != null)
						{
							callback(response);
						}
					}
				});
			}
		}

		public void GameSparkListAchievements(Action<ListAchievementsResponse> callback)
		{
			if (this.IsConnected)
			{
				new ListAchievementsRequest().Send((response) =>
				{
					if (!response.HasErrors)
					{
						if (callback != null)
						{
							callback(response);
						}
					}
				});
			}
		}

		/// <summary>
		/// Opens the named private preferences file on each access; every preference key in this
		/// class lives there.
		/// </summary>
		public static Android.Content.ISharedPreferences Prefs
		{
			get
			{
				return Android.App.Application.Context.GetSharedPreferences("CricketHeroesMobile", FileCreationMode.Private);
			}
		}

		/// <summary>
		/// Only string and int values become attributes, and other types are skipped; a null value
		/// throws in GetType, which is caught and logged. The break at the end of the loop body
		/// means the body runs once, on i = 0, so the thread sleeps 2^0 × 250 = 250 ms after
		/// sending; MAX_RETRIES 0 sends nothing. The toast shows only on success with non-null
		/// text, while the callback receives every response.
		/// </summary>
		public void GameSparkEvent(string _event, string text, string emoji, Dictionary<string, object> data = null, Action<LogEventResponse> callback = null, int MAX_RETRIES = 5)
		{
			if (this.IsConnected)
			{
                for (int i = 0; i < MAX_RETRIES; i++)
                {
                    try
                    {
                        LogEventRequest req = new LogEventRequest();

                        req = req.SetEventKey(_event);

                        if (data != null)
                        {
                            foreach (string key in data.Keys)
                            {
                                if (data[key].GetType() == typeof(string))
                                {
                                    req = req.SetEventAttribute(key, (string)data[key]);
                                }
                                else if (data[key].GetType() == typeof(int))
                                {
                                    req = req.SetEventAttribute(key, (int)data[key]);
                                }
                            }
                        }

                        req.Send((response) =>
                        {
                            if (!response.HasErrors)
                            {
                                if (text != null)
                                {
                                    Game.AddToast(text, emoji: Emoji(emoji));
                                }
                            }

                            if (callback != null)
                            {
                                callback(response);
                            }
                        });

                        System.Threading.Thread.Sleep((int)Math.Pow(2, i) * 250);
                    }
                    catch (Exception e)
                    {
                        GameInstance.NOPLn(e.Message);
                    }

                    break;
                }
			}
		}

		/// <summary>
		/// The local preference flag makes each achievement fire at most once per install.
		/// Returning while disconnected leaves the flag unset so it can be tried again later, but
		/// the flag is committed before the send, so a send that fails afterwards is not retried.
		/// </summary>
		public void GameSparkAchievement(string achievement, string text, int MAX_RETRIES = 5)
		{
			Android.Content.ISharedPreferences prefs = Prefs;

			bool exists = prefs.GetBoolean(achievement, false);
			if (exists)
			{
				return;
			}

			if (!this.IsConnected)
			{
				return;
			}

			Android.Content.ISharedPreferencesEditor editor = prefs.Edit();

			editor.PutBoolean(achievement, true);
			editor.Commit();

			if (this.IsConnected)
			{
                for (int i = 0; i < MAX_RETRIES; i++)
                {
                    try
                    {
                        new LogEventRequest()
                                        .SetEventKey(achievement)
                                        .Send((response) =>
                        {
                            if (!response.HasErrors)
                            {
                                string finalText = "";
                                {
                                    // Builds the title from the segments after the first
                                    // underscore, capitalising each one, so every such segment
                                    // must be non-empty. Example: "ach_first_six" becomes "First
                                    // Six".
                                    string[] s = achievement.Split('_');

                                    for (int j = 1; j < s.Length; j++)
                                    {
                                        finalText += (finalText.Length > 0 ? " " : "") + char.ToUpper(s[j][0]) + s[j].Substring(1);
                                    }
                                }

                                Game.AddToast("Achievement unlocked [" + finalText + "] - " + text, emoji: Emoji("unlock"));

                                Utility.Input.SDL.PlaySound("success");

                                GameSparkEvent("event_achievement", "You've earned 5 Hero Bucks!", "money", null, null, 5);
                            }
                        });

                        System.Threading.Thread.Sleep((int)Math.Pow(2, i) * 250);
                    }
                    catch (Exception e)
                    {
                    }

                    break;
                }
			}
		}
		
		/// <summary>
		/// Holds one preference value and the time it was last stored, for the 240-second cache
		/// read by GetCachedPref.
		/// </summary>
		public class CachedPref
		{
			public DateTime LastAccess;
			public string Value;
		}
		public Dictionary<string, CachedPref> PrefCache = new Dictionary<string, CachedPref>();

		/// <summary>
		/// Sends an App Center analytics event; any exception is swallowed, so tracking can never
		/// interrupt the caller.
		/// </summary>
		public static void EmitEvent(string name, Dictionary<string, string> properties = null)
        {
			try
            {
				Analytics.TrackEvent(name, properties);
            }
			catch (Exception e)
            {
            }
		}

		/// <summary>
		/// Example: "fail" gives textures, emoji and fail.png joined by Game.PATH_SEPARATOR.
		/// </summary>
		public static string Emoji(string emoji)
		{
			return "textures" + Game.PATH_SEPARATOR + "emoji" + Game.PATH_SEPARATOR + emoji + ".png";
		}

		public static void PostToWall(string message, string link = null)
        {
		}

		/// <summary>
		/// Creates a client per call and returns the body bytes without checking the status code.
		/// </summary>
		public async Task<byte[]> DownloadFile(string url)
		{
			Net.Http.HttpClient client = new System.Net.Http.HttpClient();
			
			Net.Http.HttpResponseMessage response = await client.GetAsync(url).ConfigureAwait(false);

            return await response.Content.ReadAsByteArrayAsync();
		}
		
		/// <summary>
		/// Returns true right after sending the request; whether the save was actually fetched is
		/// reported later only by toasts. The decompressed text goes to Game.WriteFolder plus
		/// "save" + slot + ".sv", so slot 2 writes save2.sv.
		/// </summary>
		public async Task<bool> GameSparkDownloadSave(string id, int slot)
		{
			try
            {
                new GetUploadedRequest()
                                    .SetUploadId(id)
                                     .Send(async (response) =>
				{
					if (!response.HasErrors)
					{
						try
						{
							byte[] compressed = await DownloadFile(response.Url);
							string unzipped = DecompressData(compressed);

							System.IO.File.WriteAllText(Game.WriteFolder + "save" + slot + ".sv", unzipped);

							Game.AddToast("Fetched saved game " + id + " for debugging");
						}
						catch (Exception ex)
						{
							Game.AddToast("Could not fetch saved game " + id + " for debugging");
						}
					}
					else
					{
						Game.AddToast("Could not fetch saved game " + id);
					}
				});
			}
			catch (Exception e)
            {
                Game.AddToast("Could not fetch saved game " + id + " for debugging");
            }

			return true;
		}

		/// <summary>
		/// Calls failed only when the upload-URL request reports errors; data and callback are not
		/// touched.
		/// </summary>
		public void GameSparkUploadData(byte[] data, Action<string> callback, Action failed = null)
		{
            GetUploadUrlRequest req1 = new GetUploadUrlRequest();
            req1.Send((response2) =>
			{
                if (response2.HasErrors)
				{
					if (failed != null)
					{
						failed();
					}
				}
			});
		}
		
		/// <summary>
		/// Reads only the first zip entry, one byte at a time until -1, and decodes it as UTF-8;
		/// this matches CompressData, which writes a single save.sv entry.
		/// </summary>
		public string DecompressData(byte[] data)
        {
			using (System.IO.MemoryStream stream = new System.IO.MemoryStream(data))
			{
                System.Console.WriteLine("DATA: " + data.Length);

                using (Java.Util.Zip.ZipInputStream zipFile = new Java.Util.Zip.ZipInputStream(stream))
                {
					Java.Util.Zip.ZipEntry entry = zipFile.NextEntry;
					
					List<byte> newData = new List<byte>();
					
					int byteRead = 0;
					while ((byteRead = zipFile.Read()) != -1)
						newData.Add((byte)byteRead);
					
					string final = System.Text.Encoding.UTF8.GetString(newData.ToArray());
					
					return final;
				}
			}
		}

		/// <summary>
		/// Finish writes the zip trailer before the memory stream is rewound and read in full from
		/// position 0.
		/// </summary>
		public byte[] CompressData(string data)
		{
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
			{
                using (Java.Util.Zip.ZipOutputStream zipFile = new Java.Util.Zip.ZipOutputStream(stream))
                {
					byte[] bytes = System.Text.Encoding.UTF8.GetBytes(data);

                    Java.Util.Zip.ZipEntry newfile = new Java.Util.Zip.ZipEntry("save.sv");

                    zipFile.PutNextEntry(newfile);
					zipFile.Write(bytes, 0, bytes.Length);
					zipFile.Finish();
                }

                stream.Seek(0, System.IO.SeekOrigin.Begin);
                
                byte[] final = new byte[stream.Length];
				stream.Read(final, 0, (int)stream.Length);

				return final;
			}
		}

        /// <summary>
        /// Compresses the save and hands it to GSHelper, which builds the upload request. The
        /// completion handler handles one UploadCompleteMessage and then unsubscribes itself. On
        /// success it passes the upload id to ProcessCrashLog and clears last_load and did_crash,
        /// so UploadBrokenSave will not send the same file again. The callback runs whether or not
        /// the upload reported errors.
        /// </summary>
        public void GameSparkUploadSave(string data, Action callback = null)
		{
			try
            {
                byte[] compressed = CompressData(data);
				GetUploadUrlRequest request = GameSparks.Api.GSHelper.GetUploadUrlRequestAndUploadFile(compressed, "save.zip");

                // Declared as null before it is assigned so the lambda can refer to itself when
                // unsubscribing.
                Action<UploadCompleteMessage> handler = null;
                handler = (response) =>
				{
					UploadCompleteMessage.Listener -= handler;

					if (!response.HasErrors)
					{
						GameInstance.ProcessCrashLog(response.UploadId);

                        // Reset saved crash save
                        {
                            Android.Content.ISharedPreferences prefs = Prefs;

                            Android.Content.ISharedPreferencesEditor editor = prefs.Edit();

                            editor.PutString("last_load", null);
                            editor.PutBoolean("did_crash", false);
                            editor.Commit();
                        }
					}

                    if (callback != null)
					{
						callback();
					}
				};
				UploadCompleteMessage.Listener += handler;

				request.Send((response2) =>
				{
                    System.Console.WriteLine("Sent");
				});
			}
			catch (Exception e)
            {
                Game.AddToast("Could not upload saved game");
            }
		}

		/// <summary>
		/// Keeps the best experience in preferences and returns for lower values, so equal values
		/// are resubmitted. Example: stored 1200 rejects 1100 and resubmits 1200. The new best is
		/// stored even while offline, so it is not sent later unless a later score equals or beats
		/// it.
		/// </summary>
		public void GameSparkLeaderboard(int experience, Action<LogEventResponse> callback = null)
		{
			Android.Content.ISharedPreferences prefs = Prefs;

			long previous = prefs.GetLong("experience", 0);

			if (experience < previous)
			{
				return;
			}

			Android.Content.ISharedPreferencesEditor editor = prefs.Edit();

			editor.PutLong("experience", experience);
			editor.Commit();
			
			if (this.IsConnected)
			{
				new LogEventRequest()
                                    .SetEventKey("event_submit_career")
                                    .SetEventAttribute("field_experience", experience)
                                     .Send((response) =>
				{
					if (callback != null)
					{
						callback(response);
					}

					if (!response.HasErrors)
					{
						Game.AddToast("Submitted your score to the leaderboard", emoji: MainActivity.Emoji("celebrate"));
					}
				});
			}
		}
		
		/// <summary>
		/// Uploads the file named by last_load only when the previous run set did_crash, or when
		/// forced, and only if that file still exists.
		/// </summary>
		public void UploadBrokenSave(bool force = false)
		{
			Android.Content.ISharedPreferences prefs = Prefs;

			bool didCrash = prefs.GetBoolean("did_crash", false);
			if (didCrash || force)
			{
				string lastLoadedSave = prefs.GetString("last_load", null);

				if (lastLoadedSave != null && System.IO.File.Exists(lastLoadedSave))
				{
                    string crashLog = System.IO.File.ReadAllText(lastLoadedSave);
                    GameSparkUploadSave(crashLog, null);
				}
			}
		}

		/// <summary>
		/// Entries expire 240 seconds after they were last stored; reading does not refresh
		/// LastAccess, and expired entries stay in the dictionary until they are replaced or
		/// removed. Example: a value cached 241 seconds ago returns null.
		/// </summary>
		public string GetCachedPref(string key)
		{
			if (!PrefCache.ContainsKey(key))
				return null;

			if (DateTime.Now.Subtract(PrefCache[key].LastAccess).TotalSeconds > 240)
				return null;

			return PrefCache[key].Value;
		}

		public void UncachePref(string key)
		{
			if (PrefCache.ContainsKey(key))
				PrefCache.Remove(key);
		}

		public void CachePref(string key, string value)
		{
			if (!PrefCache.ContainsKey(key))
				PrefCache.Add(key, new CachedPref() { LastAccess = DateTime.Now, Value = value });
			else
			{
				PrefCache[key].LastAccess = DateTime.Now;
				PrefCache[key].Value = value;
			}
		}

		/// <summary>
		/// Reads no_ads through the cache; any value other than "true", including the "false"
		/// default, means ads are shown.
		/// </summary>
		public bool HasAds
		{
			get
			{
				string exists = GetCachedPref("no_ads");

				if (exists == null)
				{
					Android.Content.ISharedPreferences prefs = Prefs;

					exists = prefs.GetString("no_ads", "false");
					CachePref("no_ads", exists);
				}

				return exists != "true";
			}
		}

		/// <summary>
		/// Modes are stored per enum name, for example "mode_Beach", and are unlocked only when the
		/// value is exactly "true".
		/// </summary>
		public bool HasMode(GameInstance.GameMode mode)
		{
			Android.Content.ISharedPreferences prefs = Prefs;

			string exists = prefs.GetString("mode_" + mode.ToString(), "false");

            return (exists == "true");
		}

		public void EnableMode(GameInstance.GameMode mode)
		{
			Android.Content.ISharedPreferences prefs = Prefs;
			Android.Content.ISharedPreferencesEditor editor = prefs.Edit();
			editor.PutString("mode_" + mode.ToString(), "true");
			editor.Commit();
		}

		public void RemoveMode(GameInstance.GameMode mode)
		{
			Android.Content.ISharedPreferences prefs = Prefs;
			Android.Content.ISharedPreferencesEditor editor = prefs.Edit();
			editor.PutString("mode_" + mode.ToString(), "false");
			editor.Commit();
		}

		/// <summary>
		/// Drops the cached value first so the next HasAds read picks up the new preference.
		/// </summary>
		public void EnableAds()
		{
			UncachePref("no_ads");

			Android.Content.ISharedPreferences prefs = Prefs;
			Android.Content.ISharedPreferencesEditor editor = prefs.Edit();
			editor.PutString("no_ads", "false");
			editor.Commit();
		}

		public void RemoveAds()
		{
			UncachePref("no_ads");

			Android.Content.ISharedPreferences prefs = Prefs;
			Android.Content.ISharedPreferencesEditor editor = prefs.Edit();
			editor.PutString("no_ads", "true");
			editor.Commit();
		}

		/// <summary>
		/// Returns the count of a virtual good from the account details, or 0 when disconnected,
		/// when the account or its goods are null, when the code is missing, or when reading
		/// throws.
		/// </summary>
		public int GetBoughtItems(AccountDetailsResponse account, string code)
		{
			if (!this.IsConnected || account == null)
			{
				return 0;
			}

			try
			{
                long? response = account.VirtualGoods == null ? null : account.VirtualGoods.GetLong(code);

                if (response != null)
                {
                    return (int)(long)response;
                }

                return 0;
			}
			catch (Exception e)
			{
				return 0;
			}
		}

		/// <summary>
		/// The server is authoritative: a count of 0 actively re-enables ads or locks the mode, so
		/// local unlocks are overwritten on every sync.
		/// </summary>
		public void CheckBoughtItems(AccountDetailsResponse account)
		{
			if (GetBoughtItems(account, "item_no_ads") > 0)
			{
				RemoveAds();
			}
			else
			{
				EnableAds();
            }

            if (GetBoughtItems(account, "item_mode_firstclass") > 0)
            {
                EnableMode(GameInstance.GameMode.Test);
            }
            else
            {
                RemoveMode(GameInstance.GameMode.Test);
            }
            
            if (GetBoughtItems(account, "item_mode_beach") > 0)
            {
                EnableMode(GameInstance.GameMode.Beach);
            }
            else
            {
                RemoveMode(GameInstance.GameMode.Beach);
            }
            
            if (GetBoughtItems(account, "item_mode_hk6") > 0)
			{
				EnableMode(GameInstance.GameMode.HongKongSixes);
            }
			else
			{
				RemoveMode(GameInstance.GameMode.HongKongSixes);
			}
		}

		/// <summary>
		/// Compares yyyyMMdd strings, which order the same way as the dates they encode. A stored
		/// date later than today returns false without being overwritten. The same day returns
		/// false but rewrites the value. No stored value, a value starting with "YYYY", or an
		/// earlier date returns true and stores today. Example: a value one day earlier compares
		/// lower, so it returns true.
		/// </summary>
		public bool UpdateLogin(Account account)
		{
            bool hasLoggedIn = true;

			Android.Content.ISharedPreferences prefs = Prefs;
            string dateStr = DateTime.Now.ToString("yyyyMMdd");

            string lastLoggedIn = prefs.GetString("last_login_" + account.Username, null);

            if (lastLoggedIn != null && !lastLoggedIn.StartsWith("YYYY"))
            {
                if (lastLoggedIn.CompareTo(dateStr) > 0)
                {
                    return false;
                }
                else if (dateStr == lastLoggedIn)
                {
                    hasLoggedIn = false;
                }
            }

            Android.Content.ISharedPreferencesEditor editor = prefs.Edit();
            editor.PutString("last_login_" + account.Username, dateStr);
			editor.Commit();

            return hasLoggedIn;
        }

		/// <summary>
		/// Saves the account and its token, then initialises GameSparks. The previous availability
		/// handler is removed before a new one is added, so repeated connects keep only one
		/// handler.
		/// </summary>
		public void ConnectToGameSparkViaFacebook(Account account)
		{
			AccountStore.Create(this).Save(account, "Facebook");

			string accessToken = account.Properties["access_token"];

			Android.Content.ISharedPreferences prefs = Prefs;

			Android.Content.ISharedPreferencesEditor editor = prefs.Edit();
			editor.PutString("access_token", accessToken);
			editor.Commit();

			Game.AddToast("Just a moment - we're connecting you", emoji: MainActivity.Emoji("unlock"));

			TestAndroid.GSPlatform platform = new TestAndroid.GSPlatform(MainActivity.Instance);
			
			GS.GameSparksAvailable -= gameSparksAvailableHandler;
			GS.Initialise(platform);
			
			// When GameSparks is available, any broken save is uploaded and a Facebook connect is
			// sent. The first success sets IsConnected, rewards new players and daily logins, and
			// syncs purchases through CheckBoughtItems. An error disconnects only if already
			// connected. Menus are rebuilt either way so they reflect the new state.
			gameSparksAvailableHandler = (isAvailable) =>
			{
				if (isAvailable)
				{
					this.UploadBrokenSave();
					

					try
					{
						new FacebookConnectRequest()
                                            .SetAccessToken(accessToken)
                                             .Send((response) =>
						{
							this.IsConnecting = false;

							if (!response.HasErrors)
							{
								if (!this.IsConnected)
								{
									this.IsConnected = true;
									
									string name = response.DisplayName;

									Game.AddToast("Connected - " + name, emoji: MainActivity.Emoji("success"));

                                    if (response.NewPlayer != null)
									{
                                        if ((bool)response.NewPlayer)
										{
											MainActivity.Instance.GameSparkEvent("event_signup", "You've earned 25 Hero Bucks!", "star", null, null, 5);
                                            SDL.PlaySound("success");
                                        }
									}

									this.GameSparkGetAccountDetails((response2) =>
									{
										this.CheckBoughtItems(response2);
									});

                                    if (this.UpdateLogin(account))
                                    {
                                        MainActivity.Instance.GameSparkEvent("event_first_login", "You've earned 5 Hero Bucks!", "star", null, null, 5);
                                        SDL.PlaySound("success");
                                    }
								}
							}
							else
							{
							    if (this.IsConnected)
                                {
								    try
								    {
									    this.DisconnectGameSpark();
								    }
								    catch (Exception e)
								    {
								    }

								    Game.AddToast("We could not connect you.", emoji: MainActivity.Emoji("fail"));
							    }
                            }

							this.ResetMenus();
						});
					}
					catch (Exception e)
					{
						Game.AddToast("We could not connect you.", emoji: MainActivity.Emoji("fail"));
					}
				}
				else
				{
					this.IsConnecting = false;
					this.ResetMenus();
				}
			};
			GS.GameSparksAvailable += gameSparksAvailableHandler;
		}

		/// <summary>
		/// Iterates over a copy because CreateMenu may change the state stack; a failing state is
		/// skipped so the others are still rebuilt. Needs a non-null ActiveInstance.
		/// </summary>
		public void ResetMenus()
		{
			if (GameInstance.ActiveInstance.State.Count > 0)
			{
				GameState[] array = GameInstance.ActiveInstance.State.ToArray();
				foreach (GameState state in array)
				{
					try
					{
						state.CreateMenu(false);
					}
					catch (Exception ex)
					{
					}
				}
			}
		}

		/// <summary>
		/// Returns while a connect is running or done. With no stored account it proceeds only on a
		/// manual request, opening the OAuth UI; with a stored account it reconnects at once; with
		/// no account and manual false it does nothing.
		/// </summary>
		public void ConnectToFacebook(bool manual = false)
		{
            if (this.IsConnecting || this.IsConnected)
            {
                return;
            }

            this.IsConnected = false;
            this.IsConnecting = false;

            List<Account> accounts = (List<Account>)AccountStore.Create(this).FindAccountsForService("Facebook");
            
			if (accounts.Count == 0 & manual)
			{
                this.IsConnecting = true;
				this.ResetMenus();
				
				// Requests only public_profile; ConnectToGameSparkViaFacebook later reads the
				// resulting token from account.Properties["access_token"].
				OAuth2Authenticator auth = new OAuth2Authenticator(CLIENT_ID, "public_profile",
				    new Uri("https://www.facebook.com/v2.12/dialog/oauth/"),
				    new Uri("https://www.facebook.com/connect/login_success.html"),
				    null, false);
                
                Android.Content.Intent intent = auth.GetUI(Instance);

                Instance.StartActivity(intent);
				
				auth.Completed += (sender, args) =>
				{
					if (args.IsAuthenticated)
					{
						this.ConnectToGameSparkViaFacebook(args.Account);
					}
					else
					{
						this.IsConnecting = false;

						Game.AddToast("We could not authenticate you on Facebook.", emoji: MainActivity.Emoji("fail"));
						this.ResetMenus();
					}
				};
			}
			else if (accounts.Count > 0)
			{
                this.IsConnecting = true;

				this.ConnectToGameSparkViaFacebook(accounts[0]);
			}
		}

		#endregion
				
		/// <summary>
		/// Instance is set first because PrepareSound and the connection helpers use it. The view
		/// and sensor are built once per view lifetime, the game once per process; a pending
		/// shouldReload goes to Reload instead of Init.
		/// </summary>
		protected override void OnResume()
		{
			base.OnResume();
			
			Instance = this;

            AppCenter.Start(appSecret, typeof(Analytics), typeof(Crashes));
            CrashManager.Register(this, appID, new MyCrashManagerListener());
            MetricsManager.Register(Application, appID);
            
			SetupAds();

			if (view == null)
			{
				if (!initialising)
				{
					initialising = true;

					StartSensor();

					view = new GameView(this);
					
					SetContentView(view);

					OpenGL.window = view;
					
					if (game == null)
					{
						game = new Game();
					}
					
					if (shouldReload)
					{
						Reload();
					}
					else
					{
						game.Init();
					}
				}
				else
				{
                    GameInstance.NOPLn("ERROR");
				}
			}
			else if (shouldReload)
			{
				Reload();
			}

			ResetDecorOptions();

			view.Resume();
		}

        /// <summary>
        /// Immersive-sticky flags hide the status and navigation bars; OnResume reapplies them on
        /// every resume.
        /// </summary>
        public static void ResetDecorOptions()
        {
            view.SystemUiVisibility = (StatusBarVisibility) (SystemUiFlags.LowProfile
                                                    | SystemUiFlags.Fullscreen
                                                    | SystemUiFlags.LayoutHideNavigation
                                                    | SystemUiFlags.ImmersiveSticky
                                                    | SystemUiFlags.LayoutFullscreen
                                                    | SystemUiFlags.HideNavigation);
        }

        public class MyCrashManagerListener : CrashManagerListener
        {
            /// <summary>
            /// Crash reports are uploaded without asking the user.
            /// </summary>
            public override bool ShouldAutoUploadCrashes()
            {
                return true;
            }
        }

        /// <summary>
        /// Returns while busy or before the game is marked initialised; shouldReload is cleared
        /// only when the reload goes ahead, so a skipped one stays pending for the next resume. The
        /// state returned by PeekIntoState is flagged to animate and render from its first frame,
        /// then the fonts and textures are reloaded.
        /// </summary>
        private void Reload()
		{
			if (reloading || initialising || Game.Loading)
			{
				return;
			}

			if (!initialised)
			{
				return;
			}
			
			shouldReload = false;
			reloading = true;
			
			if (game != null && game.instance != null && game.instance.state != null && game.instance.state.Count > 0)
			{
				game.instance.PeekIntoState.shouldAnimate = true;
				game.instance.PeekIntoState.firstRender = true;
			}

			Cricket.Main.UI.Theme.DefaultFont.Reload();
			Cricket.Main.UI.Theme.HeaderFont.Reload();
			
			TextureManager.Instance.Reload();
		}
		
		/// <summary>
		/// The wait is capped at 400 × 25 ms = 10 seconds; after that the view is paused even if
		/// Game.Loader still holds work.
		/// </summary>
		protected override void OnPause()
		{
			Backup();
			// The autosave Backup queues is written by the frame thread: the view is held once it is done.
			for (int i = 0; i < 400 && Game.Loader.Count > 0; i++)
				System.Threading.Thread.Sleep(25);
			view.Pause();
			UnregisterManagers();
			
			base.OnPause();
		}
	}
}
