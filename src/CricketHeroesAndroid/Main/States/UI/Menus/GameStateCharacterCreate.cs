/*
 * Runs the player appearance editor: a menu of left/right option pairs that change the career
 * player's PlayerDescription, with a live 3D preview of the player. On its first input pass it
 * looks up the career player, team and description and builds the menu. Each click then deletes
 * the current preview texture, changes one field (or rerolls all of them), regenerates the texture
 * and rebuilds the menu so labels and arrow guards match the new values. Each visual frame draws
 * the background, the header with BACK and NEXT, the rotating model, and the shared menu chrome.
 */
using System;
using System.Collections.Generic;
using Cricket.Main;
using Cricket.Main.UI;
using CricketHeroesAndroid.Main;
using Cricket.Main.GameObject;
using Utility.Input;
using Cricket.Utility.Maths;
using Resources.Textures;
using Utility.Graphics;
using Resources.Models;
using OpenTK.Graphics.ES11;
using System.IO;

namespace CricketHeroesAndroid.Main.States.UI.Menus
{
    [Serializable]
    public class GameStateCharacterCreate : GameStateMenu
    {
        /// <summary>
        /// Career player and team names; they stay unset until the first ProcessInput pass fills
        /// them.
        /// </summary>
        string player = null, team;
        PlayerDescription pd;
        /// <summary>
        /// Created lazily by the first RenderPlayer call, together with model. RevertTexture and
        /// RefreshTexture dereference both, so they rely on a frame having rendered first.
        /// </summary>
        Player playerInstance = null;
        AnimatedModel model;
        /// <summary>
        /// Labels indexed by build. UpdateBuild handles 0 and 1 explicitly and treats any other
        /// value as the third body type.
        /// </summary>
        static string[] BUILD = new string[]
		{
			"STOCKY",
			"AVERAGE",
			"LANKY"
		};
        int build;

        /// <summary>
        /// Yaw of the preview model. It sways between -π/6 and +π/6, and dir holds the current
        /// direction of travel.
        /// </summary>
        float angle = -(float)Math.PI / 6; int dir = 1;

		public GameStateCharacterCreate()
		{
			// Makes the first ProcessInput call load the player data and build the menu.
			firstRun = true;

            shouldAnimate = false;
        }

        /// <summary>
        /// Rebuilt from scratch after every change, because each row's value text and guard flags
        /// are computed from pd and build at build time.
        /// </summary>
        public override void CreateMenu(bool onlyList = false)
        {
            _option = new List<MenuOption>();

            int yposition = 60;

			// The ids 17 and 18 are the _index values ProcessInput handles for this row. build > 0
			// and build < 2 are passed alongside them, so the guards cover the three BUILD
			// entries.
			AddMultioptionButton(40, yposition, OpenGL.INNER_WIDTH / 2 + 80, yposition + UICore.BUTTON_HEIGHT, 17, build > 0, 18, build < BUILD.Length - 1, "BUILD", BUILD[build]);
			yposition += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			
			// Shows SkinColour on a 0..5 scale. For example, 60 / 100 * 5 gives 3, and 100 gives
			// 5.
			AddMultioptionButton(40, yposition, OpenGL.INNER_WIDTH / 2 + 80, yposition + UICore.BUTTON_HEIGHT, 1, pd.SkinColour > 0, 2, pd.SkinColour < 100, "SKIN TONE", ((int)(pd.SkinColour / 100.0f * 5)).ToString());
			yposition += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			
			AddMultioptionButton(40, yposition, OpenGL.INNER_WIDTH / 2 + 80, yposition + UICore.BUTTON_HEIGHT, 3, pd.Hair > 0, 4, pd.Hair < 4, "HAIR COLOR", (1+pd.Hair).ToString());
			yposition += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			
			AddMultioptionButton(40, yposition, OpenGL.INNER_WIDTH / 2 + 80, yposition + UICore.BUTTON_HEIGHT, 5, pd.EyeColour > 0, 6, pd.EyeColour < 4, "EYE COLOR", (1+pd.EyeColour).ToString());
			yposition += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			
			AddMultioptionButton(40, yposition, OpenGL.INNER_WIDTH / 2 + 80, yposition + UICore.BUTTON_HEIGHT, 7, pd.Eye > 0, 8, pd.Eye < 5, "EYES", (1+pd.Eye).ToString());
			yposition += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			
			AddMultioptionButton(40, yposition, OpenGL.INNER_WIDTH / 2 + 80, yposition + UICore.BUTTON_HEIGHT, 9, pd.Brows > 0, 10, pd.Brows < 5, "BROWS", (1+pd.Brows).ToString());
			yposition += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			
			AddMultioptionButton(40, yposition, OpenGL.INNER_WIDTH / 2 + 80, yposition + UICore.BUTTON_HEIGHT, 11, pd.Mouth > 0, 12, pd.Mouth < 4, "MOUTH", (1+pd.Mouth).ToString());
			yposition += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			
			AddMultioptionButton(40, yposition, OpenGL.INNER_WIDTH / 2 + 80, yposition + UICore.BUTTON_HEIGHT, 13, pd.FacialHair > 0, 14, pd.FacialHair < 7, "BEARD", (1+pd.FacialHair).ToString());
			yposition += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			
			AddMultioptionButton(40, yposition, OpenGL.INNER_WIDTH / 2 + 80, yposition + UICore.BUTTON_HEIGHT, 15, pd.Face > 0, 16, pd.Face < 3, "FEATURES", (1+pd.Face).ToString());
			yposition += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

            // Id 100 selects the reroll branch in ProcessInput.
            _option.Add(new MenuOption(40, yposition, OpenGL.INNER_WIDTH / 2 + 80, yposition + UICore.BUTTON_HEIGHT, "RANDOM", 100));
        }

        /// <summary>
        /// Disposes the current preview texture, drops it from TextureManager, deletes its file if
        /// present, and removes it from the player. It reads the name from model.Texture.Filename,
        /// which RefreshTexture sets.
        /// </summary>
        public void RevertTexture()
        {
            string textureName = playerInstance.TextureName(false);
            if (model.Texture != null)
            {
					
                model.Texture.Dispose();
                string name = model.Texture.Filename;
                TextureManager.Instance.RemoveTexture(name);

                if (File.Exists(name))
                {
                    File.Delete(name);
                }

                playerInstance.RemoveTexture(name);
            }
        }

		/// <summary>
		/// Rerolls height and weight for the current build. For the raw values passed to
		/// ConvertHeight and for weight: build 0 gives 160..174 and 65..79, build 1 gives 175..184
		/// and 65..84, and any other build gives 185..199 and 60..69.
		/// </summary>
		public void UpdateBuild()
		{
			// Seeded from the low 32 bits of the tick count, so each call starts a fresh sequence.
			Random random = new Random((int)DateTime.Now.Ticks);

			if(build == 0)
			{
				pd.Height = PlayerDescription.ConvertHeight(160 + random.Next () % 15);
				pd.Weight = 65 + random.Next()%15;
				return;
			}

			if(build == 1)
			{
				pd.Height = PlayerDescription.ConvertHeight(175 + random.Next () % 10);
				pd.Weight = 65 + random.Next()%20;
				return;
			}

			pd.Height = PlayerDescription.ConvertHeight(185 + random.Next () % 15);
			pd.Weight = 60 + random.Next()%10;
		}

        /// <summary>
        /// Reads the texture name before SetTextureName and CreateTexture run. It then fetches that
        /// name from TextureManager and stores it in Filename so the next RevertTexture can find
        /// and delete it.
        /// </summary>
        public void RefreshTexture()
        {
            string textureName = playerInstance.TextureName(false);
			playerInstance.SetTextureName(false);
			playerInstance.CreateTexture (0.5f, false, true);
            
            model.Texture = TextureManager.Instance.GetTexture(textureName, true);

            model.Texture.Filename = textureName;
        }

        public override void ProcessInput(float ms)
        {
            if (firstRun)
            {
                player = Parent.FindCareerPlayer();
                team = Parent.FindPlayerTeam(player);

                // Must precede CreateMenu, which dereferences pd.
                pd = PlayerDescriptionManager.Instance.List[player];

                CreateMenu();

                firstRun = false;
            }

            UpdateOptionIndex();
            UpdateOptionIndexByKey();

            // Acts only on a click while an option is selected. SDL.Clear consumes the click so it
            // is not handled again.
            if ((SDL.LeftButton) && _index != -1)
            {
                SDL.Clear();

                // The old texture is removed before the description changes; RefreshTexture below
                // builds the replacement.
                RevertTexture();
                switch (_index)
                {
                    case 1:
                        {
							// Skin moves in steps of 20 and is clamped to 0..100, the same bounds
							// the CreateMenu guards use.
							pd.SkinColour-=20;

                            if(pd.SkinColour < 0)
                            {
                                pd.SkinColour = 0;
                            }
                        } break;
                    case 2:
                        {
							pd.SkinColour+=20;

                            if(pd.SkinColour > 100)
                            {
                                pd.SkinColour = 100;
                            }
                        } break;

                    case 3:
                        {
							// These fields step by one with no clamp here; their limits come only
							// from the guard values passed in CreateMenu.
							pd.Hair--;
                        } break;

                    case 4:
                        {
							pd.Hair++;
                        } break;

                    case 5:
                        {
							pd.EyeColour--;
                        } break;

                    case 6:
                        {
							pd.EyeColour++;
                        } break;

                    case 7:
                        {
							pd.Eye--;

                        } break;
                    case 8:
                        {
							pd.Eye++;

                        } break;

                    case 9:
                        {
							pd.Brows--;

                        } break;

                    case 10:
                        {
							pd.Brows++;
                        } break;
                    case 11:
                        {
							pd.Mouth--;

                        } break;
                    case 12:
                        {
							pd.Mouth++;
                        } break;
                    case 13:
                        {
							pd.FacialHair--;

                        } break;
                    case 14:
                        {
							pd.FacialHair++;
                        } break;
                    case 15:
                        {
							pd.Face--;
                        } break;
                    case 16:
                        {
							pd.Face++;
                        } break;

					case 17:
						{
							// Changing build also rerolls height and weight through UpdateBuild.
							build--;

							UpdateBuild();
                        } break;
					
					case 18:
						{
							build++;

							UpdateBuild();
                        } break;

					case 100:
						{
							Random random = new Random((int)DateTime.Now.Ticks);

							// Takes a random entry from the Skins list of the first regional
							// description for the player's nationality, scaled by 10.
							pd.SkinColour = RegionalDescriptionManager.Instance.list[pd.Nationality][0][0].Skins[random.Next()%RegionalDescriptionManager.Instance.list[pd.Nationality][0][0].Skins.Count] * 10;
							// Rerolled ranges: Face and Hair 0..3; Eye, EyeColour, Brows, Mouth
							// and FacialHair 0..4; build 0..2.
							pd.Face = random.Next() % 4;
							pd.Eye = random.Next() % 5;
							pd.EyeColour = random.Next() % 5;
							pd.Hair = random.Next() % 4;
							pd.Brows = random.Next() % 5;
							pd.Mouth = random.Next() % 5;
							pd.FacialHair = random.Next()%5;

							build = random.Next() % 3;

							UpdateBuild();
						} break;
                }

                // Runs after every branch, including ids with no case, so the texture removed
                // above is always regenerated.
                RefreshTexture();
                CreateMenu();
            }

            ProcessESC();
        }

		/// <summary>
		/// Replaces this state with the kit editor, which shares the same Parent.
		/// </summary>
		public void Next()
		{
			Parent.RemoveState ();
            GameState kit = new GameStateKitCreate();
            kit.Parent = Parent;
			Parent.State.Push(kit);
		}
        
		public void RenderPlayer(float ms)
		{
			OpenGL.Init3D (60.0f, 1.0f, 10000.0f); 

			GL.Light (All.Light0, All.Ambient, TimeManager.Ambient.array);

			GL.Light (All.Light0, All.Position, new float[4] { 50, 50, -50, 1.0f });
			GL.Light (All.Light0, All.Diffuse, new float[4] { 0.5f, 0.5f, 0.1f, 1.0f });
			GL.ShadeModel (All.Smooth);
			GL.Enable(All.ColorMaterial);
			GL.Enable(All.Lighting);
			GL.Enable(All.Light0);

			// Camera sits 50 units along Y, looking at the origin with +Z as up.
			Parent.LookAt (0, 50, 0, 0, 0, 0, 0, 0, 1);

			// First frame only: fetches the model, builds a bowler Player for the career player,
			// points both of Parent's team slots at the player's team, and rolls the build before
			// creating the texture.
			if (playerInstance == null)
            {
				model = ModelCache.FetchModel("bowler");
				
				playerInstance = new Player ();
				playerInstance.Name = player;
				playerInstance.role = Player.PlayerRole.Bowler;
				Parent.BowlingTeam = team;
				Parent.BattingTeam = Parent.BowlingTeam;
				playerInstance.Instance = Parent;

				UpdateBuild();

                RefreshTexture();
            }

            // WidthScale drives both the X and Z axes.
            AnimatedModel.SetScale(pd.WidthScale, pd.HeightScale, pd.WidthScale);

            model.Render3D(Parent, new Vector3D(0.0f, -(float)Math.PI, angle), new Vector3D(-25,0, -20), "pose", 0.0f, false, false, false, true, false);

            // Step is ms * 0.01 radians. At ms = 16 that is 0.16, so a sweep across about 1.05
            // radians takes roughly 7 frames.
            angle += dir * ms * .01f;
            if (dir > 0 && angle > (float)(Math.PI) / 6)
                dir = -1;
            else if (dir < 0 && angle < -(float)(Math.PI) / 6)
                dir = 1;
			
			// Turns the lighting back off so the 2D drawing that follows is unlit.
			GL.Disable(All.ColorMaterial);
			GL.Disable(All.Lighting);
			GL.Disable(All.Light0);

			OpenGL.Stop3D ();
        }


        public override void ProcessVisual(float ms, float ms2)
        {
            if (IsStateInvalid ())
            {
                Parent.SkipRender ();
                return;
            }

			BackgroundManager.Instance.Draw(this, true);

			// BACK swaps this state for the career menu; NEXT goes to the kit editor through Next.
			UIHeaderManager.Instance.ShowHeader ("CUSTOMIZE PLAYER", 			                                        
				true, "BACK", true, () =>
				{
					Parent.RemoveState();
					Parent.AddState(new GameStateCareerMenu(), true);					
				},
                "NEXT", true, () => { Next(); }, GameState.AnimatingOut);

			RenderPlayer(ms);

            RenderBase(ms);

            RenderBack(ms);

            ShowBackButton();

            RenderCursor();

            ProcessTutorials();
        }
    }
}
