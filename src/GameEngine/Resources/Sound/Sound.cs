/*
 * Wraps a playable sound around an ISound handle obtained from an ISoundEngine, tracking its own
 * status, loop flag and volume alongside that handle. Open creates the handle once and leaves it
 * paused at the start. Play unpauses it, and rebuilds it through the remembered Engine when the
 * handle reports Finished. Volume writes go to both the cached field and the handle, so Obj must
 * exist before any volume change. Update steps any fade toward its target by the elapsed amount
 * and marks the sound Stopped once the handle is finished.
 */
using System;
using System.Reflection;
using System.IO;

namespace GameEngine.Resources.Sound
{
    public class ISound
    {
        public bool Finished;
        public bool Looped;
        public long PlayPosition;
        public bool Paused;
        public float Volume;        
        public long PlayLength;

        public void Dispose()
        {
        }

        public void Stop() { }
        public void Play() { }
    }

    public class ISoundEngine
    {
        /// <summary>
        /// Returns a new ISound with every field at its default, so Finished and Paused start false
        /// and Volume starts at 0; the filename is not read.
        /// </summary>
        public ISound Play2D( string filename )
        {
            return new ISound();
        }
    }

    [ System.Serializable() ]
    public class Sound
    {
        public enum SoundStatus
        {
            Playing = 0,
            Paused,
            Stopped
        }

        public enum FadeEffect
        {
            None = 0,
            FadeIn,
            FadeOut
        }


        public SoundStatus Status { get; set; }

        public bool Loop { get; set; }

        public string Filename { get; set; }

        private float _volume = 0;

        public string ID { get; set; }

        public FadeEffect Fade { get; set; }
        public float FadeSpeed { get; set; }

        public DateTime LastPlayed { get; set; }

        public ISound Obj { get; set; }
        public ISoundEngine Engine { get; set; }

        public bool IsAmbient()
        {
            // A case-sensitive substring test on Filename; a null Filename makes IndexOf throw.
            return ( Filename.IndexOf( "crowd" ) != -1 );
        }

        public void Stop()
        {
            Obj.Stop();
            Status = SoundStatus.Stopped;
        }

        public long Duration
        {
            get
            {
                // Reads the handle directly, so Open must have run first.
                return Obj.PlayLength;
            }
        }

        public void Open( ISoundEngine engine )
        {
            if( Obj == null )
            {
                // A leading dot marks a path relative to the executing assembly's folder; the
                // first two characters are dropped, so .\hit.wav becomes the folder plus \hit.wav.
                if( Filename.StartsWith( "." ) )
                {
                    string dir = Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location );
                    Filename = dir + @"\" + Filename.Substring( 2 );
                }

                Obj = engine.Play2D( Filename );
                // Engine is kept so Play can rebuild the handle later without being handed the
                // engine again.
                Engine = engine;
            }

            // Runs even when Obj already existed, so a second Open rewinds and pauses the existing
            // handle rather than creating a new one.
            Obj.Paused = true;
            Obj.PlayPosition = 0;
        }

        public void Play()
        {
            if( Obj.Finished )
            {
                //Free memory!!
                Obj.Dispose();
                Obj = null;
                //We need to reallocate ourselves
                Open( Engine );
            }


            Obj.Paused = false;            
            Obj.PlayPosition = 0;
            Obj.Looped = Loop;
            Status = SoundStatus.Playing;

            // Pushes the cached volume onto the handle; after a rebuild the new handle's Volume is
            // back at its default, and without this line the replay would use that default.
            Volume = Volume;
            LastPlayed = DateTime.Now;
        }

        public void Pause()
        {
            // Pause leaves PlayPosition alone, so Resume continues from the same point; only Play
            // and Open rewind to 0.
            Obj.Paused = true;
            Status = SoundStatus.Paused;
        }

        public void Resume()
        {
            Obj.Paused = false;
            Status = SoundStatus.Playing;
        }

        public float Volume
        {
            get
            {
                return _volume;
            }

            set
            {
                Obj.Volume = value;
                _volume = value;
            }
        }

        public void FadeIn( float spd )
        {
            Volume = 0;
            Fade = FadeEffect.FadeIn;
            // The fade-in speed scales with its target volume, so the fade lasts about 1/spd units
            // whatever the options hold: MusicVolume 0.8 and spd 0.001 give 0.0008 per unit,
            // reaching 0.8 after 1000 units.
            FadeSpeed = ( Loop ? Cricket.Main.GameObject.OptionsManager.Instance.MusicVolume : Cricket.Main.GameObject.OptionsManager.Instance.AmbientVolume ) * spd;
        }

        public void FadeOut( float spd )
        {
            Fade = FadeEffect.FadeOut;
            // The speed comes from the current volume, so fading out also takes about 1/spd units:
            // Volume 0.5 and spd 0.002 drop 0.001 per unit and reach 0 after 500.
            FadeSpeed = Volume * spd;
        }

        public float ExpectedVolume
        {
            get
            {
                return ( IsAmbient() ? Cricket.Main.GameObject.OptionsManager.Instance.AmbientVolume : Cricket.Main.GameObject.OptionsManager.Instance.AmbientVolume );
            }
        }

        public void Update( float ms )
        {
            // Fades advance only while Playing; a paused sound keeps its volume until resumed.
            if( Status == SoundStatus.Playing )
            {
                if( Fade == FadeEffect.FadeIn ) //fading
                {
                    Volume += ( FadeSpeed * ms );

                    // An overshoot is clamped back to the target and ends the fade; looped sounds
                    // aim at MusicVolume, others at ExpectedVolume.
                    if( Volume > ( Loop ? Cricket.Main.GameObject.OptionsManager.Instance.MusicVolume : ExpectedVolume ) )
                    {
                        Volume = ( Loop ? Cricket.Main.GameObject.OptionsManager.Instance.MusicVolume : ExpectedVolume );
                        Fade = FadeEffect.None;
                    }
                }

                else if( Fade == FadeEffect.FadeOut ) //fading
                {
                    Volume -= ( FadeSpeed * ms );

                    if( Volume <= 0 )
                    {
                        Volume = 0;
                        Fade = FadeEffect.None;

                        // A looped sound keeps playing at zero volume after fading out, while any
                        // other sound stops. The return skips the Finished check, since Stop has
                        // already set the status.
                        if( !Loop ) Stop();

                        return;
                    }
                }
            }

            // Checked for every status, so a finished handle also turns a Paused sound into
            // Stopped.
            if( Obj.Finished )
                Status = SoundStatus.Stopped;

        }
    }
}
