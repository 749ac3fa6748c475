/*
 * Shows an audio options screen with on/off choices for commentary and music, stored in
 * OptionsManager. CreateMenu rebuilds the button list from the current volumes. ProcessInput maps
 * a clicked button id to a volume of 0 or 100, saves the options file and calls CreateMenu again
 * so the labels match the new values. ProcessVisual draws the background, header, buttons and
 * cursor.
 */
using System;
using System.Collections.Generic;
using GameEngine.Resources.Sound;
using Cricket.Resources.Strings;
using Cricket.Main.UI;
using Cricket.Main.GameObject;
using Utility.Graphics;
using Utility.Input;

namespace Cricket.Main
{
    [Serializable()]
    public class GameStateAudioOptionsMenu : GameStateMenu
    {
        public GameStateAudioOptionsMenu()
            : base()
        {
            CreateMenu();
        }

        /// <summary>
        /// Each row is one multi-option button carrying two option ids, a flag per id derived from
        /// the stored volume, a caption and the "ON"/"OFF" state text.
        /// </summary>
        public override void CreateMenu(bool onlyList = false)
        {
            _option = new List<MenuOption>();

			// Centres a block of two buttons and one padding gap, of height 2 * BUTTON_HEIGHT +
			// BUTTON_PADDING, in the inner area with 20 pixels kept at top and bottom.
			int y = 20 + ((OpenGL.INNER_HEIGHT - 40) / 2) - (UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING + UICore.BUTTON_HEIGHT) / 2;

			// ProcessInput only writes 0 or 100, and the thresholds 1 and 99 split those cleanly:
			// at 100 the id-1 flag is true, the id-2 flag false and the text "ON"; at 0 the
			// reverse and "OFF".
			this.AddMultioptionButton(35, y, OpenGL.INNER_WIDTH - 35, y + UICore.BUTTON_HEIGHT, 1, OptionsManager.Instance.CommentaryVolume > 1, 2, OptionsManager.Instance.CommentaryVolume < 99, "COMMENTARY", OptionsManager.Instance.CommentaryVolume < 99 ? "OFF" : "ON");
			y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

            this.AddMultioptionButton(35, y, OpenGL.INNER_WIDTH - 35, y + UICore.BUTTON_HEIGHT, 3, OptionsManager.Instance.MusicVolume > 1, 4, OptionsManager.Instance.MusicVolume < 99, "MUSIC", OptionsManager.Instance.MusicVolume < 99 ? "OFF": "ON");
			y += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
        }

        public override void ProcessInput(float ms)
        {
            // The menu is built a second time on the first input frame, after the constructor's
            // build.
            if (firstRun)
            {
                firstRun = false;
                CreateMenu();
            }

            if (IsDone)
                return;

            UpdateOptionIndex();

            ProcessESC(false);

            if (((SDL.LeftButton && _index != -1) ))
            {
				// Clears the pending click with a 300 ms value so a single press is not handled
				// again on the next frame.
				SDL.Clear(false, 300);

                switch (_index)
                {
                    case 1:
                        {
                            OptionsManager.Instance.CommentaryVolume = 0f;
                            // Turning commentary off also cancels any commentary already queued to
                            // play later.
                            GameInstance.CancelDelayedSounds(0);

                            OptionsManager.Instance.Save(Cricket.Main.Game.APPFOLDER + Game.OptionsINI);

                            // Rebuilding right after the change refreshes the ON/OFF text and
                            // flags, which CreateMenu reads from OptionsManager.
                            CreateMenu();
                        }
                        break;
                    case 2:
                        {
                            OptionsManager.Instance.CommentaryVolume = 100f;

                            OptionsManager.Instance.Save(Cricket.Main.Game.APPFOLDER + Game.OptionsINI);

                            CreateMenu();
                        }
                        break;
                    case 3:
                        {
                            OptionsManager.Instance.MusicVolume = 0f;
                            OptionsManager.Instance.Save(Cricket.Main.Game.APPFOLDER + Game.OptionsINI);

                            // Music is applied to the sound system only after the options are
                            // saved; commentary cases do not touch SoundManager here.
                            SoundManager.Instance.MusicVolume = OptionsManager.Instance.MusicVolume;
                            CreateMenu();
                        }
                        break;
                    case 4:
                        {
                            OptionsManager.Instance.MusicVolume = 100f;
                            OptionsManager.Instance.Save(Cricket.Main.Game.APPFOLDER + Game.OptionsINI);

                            SoundManager.Instance.MusicVolume = OptionsManager.Instance.MusicVolume;
                            CreateMenu();
                        }
                        break;
                }

            }
        }

        public override void ProcessVisual(float ms, float ms2)
        {
			if (IsStateInvalid ())
			{
				// An invalid state renders nothing for this frame and asks the parent to skip
				// rendering.
				Parent.SkipRender ();
				return;
			}

			BackgroundManager.Instance.Draw(this, true);

			// The header's BACK button calls ForceESC, the same exit as the escape handling in
			// ProcessInput.
			UIHeaderManager.Instance.ShowHeader("AUDIO OPTIONS", true, "BACK", true, () => {
				ForceESC();
			}, null, false, null, GameState.AnimatingOut);

            RenderBase(ms);
			RenderBack(ms);
			ShowBackButton ();
            RenderCursor();
			ProcessAnimation ();
        }
    }

}
