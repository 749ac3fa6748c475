/*
 * Restores the profile used last time, or falls back to the default user, as soon as this state
 * first processes input, and then leaves straight for the main menu. On that first pass
 * ProcessInput chooses the name and sets a fresh ActiveProfile, and Offline then saves options,
 * logs the profile out and replaces the whole state stack. Drawing is only the background, because
 * the state is left on its first input pass.
 */
#region

using System;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Cricket.Resources;
using Cricket.Resources.Maths;
using Resources.Sprites;
using Utility.Graphics;
using Utility.Input;

#endregion

namespace Cricket.Main
{
    [Serializable]
    public class GameStateProfile : GameStateMenu
    {
        public bool autoSet;
        public string selected = "";
        public string username = "";

        /// <summary>
        /// With autoSet false neither name is filled in, so Offline runs with an empty selection.
        /// </summary>
        public GameStateProfile(bool _autoSet = true)
        {
            autoSet = _autoSet;
        }

        /// <summary>
        /// Must run after ActiveProfile is set, because it recreates the profile from
        /// ActiveProfile.Name.
        /// </summary>
        public void Offline()
        {
            OptionsManager.Instance.LastProfile = selected;
            OptionsManager.Instance.Save(Game.APPFOLDER + Game.OptionsINI);

            ProfileManager.Instance.LoggedIn = false;
            ProfileManager.Instance.Recreate(ProfileManager.Instance.ActiveProfile.Name);
            Parent.RemoveAllStates();

            Parent.AddState(new GameStateMainMenu(), false);
        }

        public override void ProcessInput(float ms)
        {
            if (firstRun)
            {
                firstRun = false;

                // A stored LastProfile takes priority; its name becomes both the selection and a
                // new profile's name.
                if (autoSet && OptionsManager.Instance.LastProfile != null && OptionsManager.Instance.LastProfile.Length > 0)
                {
                    selected = OptionsManager.Instance.LastProfile;
                    username = selected;
                    ProfileManager.Instance.ActiveProfile = new Profile();
                    ProfileManager.Instance.ActiveProfile.Name = username;
                }

                // Runs only if no stored profile filled username, so the default user is the
                // fallback.
                if (autoSet && username.Length == 0)
                {
                    ProfileManager.Instance.ActiveProfile = new Profile();
                    ProfileManager.Instance.ActiveProfile.Name = Game.DefaultUser;
                    selected = Game.DefaultUser;
                    username = Game.DefaultUser;
                }

                // Runs on the first pass whatever autoSet is, so this state never waits for user
                // input.
                Offline();
            }
        }

        public override void ProcessVisual(float ms, float ms2)
        {
            BackgroundManager.Instance.Draw(this);
        }
    }
}
