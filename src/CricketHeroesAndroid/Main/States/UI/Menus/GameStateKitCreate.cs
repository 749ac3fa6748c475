/*
 * Runs the kit colour editor for the career player's team, shown on a live 3D preview of the
 * player. On its first input pass it looks up the player, the team's Team object and the
 * PlayerDescription, then builds a menu with one left/right row per kit part plus RANDOM. A click
 * deletes the current preview texture, moves one kit colour to the previous or next
 * TeamManager.PALETTE entry (or generates a whole scheme), regenerates the texture and rebuilds
 * the menu. Colours are written straight into the shared TeamManager team entry. Rendering follows
 * GameStateCharacterCreate, but BACK returns to that editor and NEXT removes the state and shows a
 * toast.
 */
using System;
using System.Collections.Generic;
using Cricket.Main;
using Cricket.Main.UI;
using Cricket.Main.GameObject;
using Utility.Input;
using Resources.Textures;
using Utility.Graphics;
using Resources.Models;
using Cricket.Utility.Maths;
using OpenTK.Graphics.ES11;
using System.IO;

namespace CricketHeroesAndroid.Main.States.UI.Menus
{
    [Serializable]
    public class GameStateKitCreate : GameStateMenu
    {
        /// <summary>
        /// Career player and team names; they stay unset until the first ProcessInput pass.
        /// </summary>
        string player = null, team;
        PlayerDescription pd;
        /// <summary>
        /// Created by the first RenderPlayer call, together with model. The texture methods
        /// dereference both.
        /// </summary>
        Player playerInstance = null;
        /// <summary>
        /// The Team object from TeamManager.Instance.TeamList that every edit writes to directly.
        /// </summary>
        Team teamInstance;
		AnimatedModel model;

        /// <summary>
        /// Preview yaw, swinging between -π/6 and +π/6 in direction dir.
        /// </summary>
        float angle = -(float)Math.PI / 6; int dir = 1;

		public GameStateKitCreate()
		{
			// Makes the first ProcessInput call load player and team data and build the menu.
			firstRun = true;

            shouldAnimate = false;
        }

        /// <summary>
        /// Recreated after each change because every row's label and guard flags come from the
        /// team's current colours.
        /// </summary>
        public override void CreateMenu(bool onlyList = false)
        {
            _option = new List<MenuOption>();

            int yposition = 60;
			
            // The palette position of the current colour drives both guards. At index 0 only the
            // right id is enabled; at PALETTE.Length - 1 only the left id is. The same colourIndex
            // variable is reused for each row below.
            int colourIndex = TeamManager.GetColourIndex(teamInstance.Shirt);
			// Ids 1 and 2 are the ProcessInput cases that step Shirt. The value text is the
			// colour's ToString wrapped in "RGB(...)".
			AddMultioptionButton (40, yposition, OpenGL.INNER_WIDTH / 2 + 80, yposition + UICore.BUTTON_HEIGHT, 1, colourIndex > 0, 2, colourIndex < TeamManager.PALETTE.Length - 1, "SHIRT", "RGB(" + teamInstance.Shirt.ToString () + ")");
            yposition += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            
            colourIndex = TeamManager.GetColourIndex(teamInstance.Collar);
			AddMultioptionButton (40, yposition, OpenGL.INNER_WIDTH / 2 + 80, yposition + UICore.BUTTON_HEIGHT, 3, colourIndex > 0, 4, colourIndex < TeamManager.PALETTE.Length-1, "COLLAR", "RGB(" + teamInstance.Collar.ToString () + ")");
            yposition += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			
            colourIndex = TeamManager.GetColourIndex(teamInstance.ShoulderPatch);
			AddMultioptionButton (40, yposition, OpenGL.INNER_WIDTH / 2 + 80, yposition + UICore.BUTTON_HEIGHT, 5, colourIndex > 0, 6, colourIndex < TeamManager.PALETTE.Length-1, "SHOULDER", "RGB(" + teamInstance.ShoulderPatch.ToString () + ")");
            yposition += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            
            colourIndex = TeamManager.GetColourIndex(teamInstance.ShirtSleeve);
			AddMultioptionButton (40, yposition, OpenGL.INNER_WIDTH / 2 + 80, yposition + UICore.BUTTON_HEIGHT, 7, colourIndex > 0, 8, colourIndex < TeamManager.PALETTE.Length-1, "SLEEVE", "RGB(" + teamInstance.ShirtSleeve.ToString () + ")");
            yposition += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            
            colourIndex = TeamManager.GetColourIndex(teamInstance.ShirtStripe);
			AddMultioptionButton (40, yposition, OpenGL.INNER_WIDTH / 2 + 80, yposition + UICore.BUTTON_HEIGHT, 9, colourIndex > 0, 10, colourIndex < TeamManager.PALETTE.Length-1, "TOP STRIPES", "RGB(" + teamInstance.ShirtStripe.ToString () + ")");
            yposition += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			
            colourIndex = TeamManager.GetColourIndex(teamInstance.ShirtSide);
			AddMultioptionButton (40, yposition, OpenGL.INNER_WIDTH / 2 + 80, yposition + UICore.BUTTON_HEIGHT, 11, colourIndex > 0, 12, colourIndex < TeamManager.PALETTE.Length-1, "SIDES", "RGB(" + teamInstance.ShirtSide.ToString () + ")");
            yposition += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            
            colourIndex = TeamManager.GetColourIndex(teamInstance.Pants);
			AddMultioptionButton (40, yposition, OpenGL.INNER_WIDTH / 2 + 80, yposition + UICore.BUTTON_HEIGHT, 13, colourIndex > 0, 14, colourIndex < TeamManager.PALETTE.Length-1, "PANTS", "RGB(" + teamInstance.Pants.ToString () + ")");
            yposition += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            
            colourIndex = TeamManager.GetColourIndex(teamInstance.PantsStripe);
			AddMultioptionButton (40, yposition, OpenGL.INNER_WIDTH / 2 + 80, yposition + UICore.BUTTON_HEIGHT, 15, colourIndex > 0, 16, colourIndex < TeamManager.PALETTE.Length-1, "PANTS STRIPES", "RGB(" + teamInstance.PantsStripe.ToString () + ")");
            yposition += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            
            colourIndex = TeamManager.GetColourIndex(teamInstance.Helmet);
			AddMultioptionButton (40, yposition, OpenGL.INNER_WIDTH / 2 + 80, yposition + UICore.BUTTON_HEIGHT, 17, colourIndex > 0, 18, colourIndex < TeamManager.PALETTE.Length-1, "HELMET", "RGB(" + teamInstance.Helmet.ToString () + ")");
            yposition += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;


            // Id 100 selects the random scheme branch in ProcessInput.
            _option.Add(new MenuOption(40, yposition, OpenGL.INNER_WIDTH / 2 + 80, yposition + UICore.BUTTON_HEIGHT, "RANDOM", 100));
        }

        /// <summary>
        /// Disposes the preview texture, unregisters it from TextureManager, deletes its file if
        /// present, and removes it from the player. The name comes from model.Texture.Filename,
        /// which RefreshTexture records.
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
        /// Reads the texture name before SetTextureName and CreateTexture run. It loads that name
        /// through TextureManager and stores it as Filename for the next RevertTexture.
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

                // The Team object is fetched by the team name resolved just above, so the team
                // lookup must come first.
                teamInstance = TeamManager.Instance.TeamList[team];

                pd = PlayerDescriptionManager.Instance.List[player];

                // Must follow the lookups because CreateMenu reads teamInstance.
                CreateMenu();

                firstRun = false;
            }

            UpdateOptionIndex();
            UpdateOptionIndexByKey();

            // Runs only for a click on a selected option. SDL.Clear consumes the click so one
            // press applies one change.
            if ((SDL.LeftButton) && _index != -1)
            {
                SDL.Clear();

                // The old texture is discarded before any colour changes; RefreshTexture after the
                // switch builds the new one.
                RevertTexture();
                switch (_index)
                {
                    // Odd ids step a part back one palette entry and even ids step it forward. For
                    // example, a Shirt at index 3 becomes PALETTE[2] on id 1 or PALETTE[4] on id
                    // 2. The index is not range-checked here; the bounds come from the guard
                    // values in CreateMenu.
                    case 1:
                        {
                            int colourIndex = TeamManager.GetColourIndex(teamInstance.Shirt);
                            colourIndex--;
                            teamInstance.Shirt = TeamManager.PALETTE[colourIndex];
                        } break;
                    case 2:
                        {
                            int colourIndex = TeamManager.GetColourIndex(teamInstance.Shirt);
                            colourIndex++;
                            teamInstance.Shirt = TeamManager.PALETTE[colourIndex];
                        } break;
                    case 3:
                        {
                            int colourIndex = TeamManager.GetColourIndex(teamInstance.Collar);
                            colourIndex--;
                            teamInstance.Collar = TeamManager.PALETTE[colourIndex];
                        } break;
                    case 4:
                        {
                            int colourIndex = TeamManager.GetColourIndex(teamInstance.Collar);
                            colourIndex++;
                            teamInstance.Collar = TeamManager.PALETTE[colourIndex];
                        } break;
                    case 5:
                        {
                            int colourIndex = TeamManager.GetColourIndex(teamInstance.ShoulderPatch);
                            colourIndex--;
                            teamInstance.ShoulderPatch = TeamManager.PALETTE[colourIndex];
                        } break;
                    case 6:
                        {
                            int colourIndex = TeamManager.GetColourIndex(teamInstance.ShoulderPatch);
                            colourIndex++;
                            teamInstance.ShoulderPatch = TeamManager.PALETTE[colourIndex];
                        } break;
                    case 7:
                        {
                            int colourIndex = TeamManager.GetColourIndex(teamInstance.ShirtSleeve);
                            colourIndex--;
                            teamInstance.ShirtSleeve = TeamManager.PALETTE[colourIndex];
                        } break;
                    case 8:
                        {
                            int colourIndex = TeamManager.GetColourIndex(teamInstance.ShirtSleeve);
                            colourIndex++;
                            teamInstance.ShirtSleeve = TeamManager.PALETTE[colourIndex];
                        } break;
                    case 9:
                        {
                            int colourIndex = TeamManager.GetColourIndex(teamInstance.ShirtStripe);
                            colourIndex--;
                            teamInstance.ShirtStripe = TeamManager.PALETTE[colourIndex];
                        } break;
                    case 10:
                        {
                            int colourIndex = TeamManager.GetColourIndex(teamInstance.ShirtStripe);
                            colourIndex++;
                            teamInstance.ShirtStripe = TeamManager.PALETTE[colourIndex];
                        } break;
                    case 11:
                        {
                            int colourIndex = TeamManager.GetColourIndex(teamInstance.ShirtSide);
                            colourIndex--;
                            teamInstance.ShirtSide = TeamManager.PALETTE[colourIndex];
                        } break;
                    case 12:
                        {
                            int colourIndex = TeamManager.GetColourIndex(teamInstance.ShirtSide);
                            colourIndex++;
                            teamInstance.ShirtSide = TeamManager.PALETTE[colourIndex];
                        } break;
                    case 13:
                        {
                            int colourIndex = TeamManager.GetColourIndex(teamInstance.Pants);
                            colourIndex--;
                            teamInstance.Pants = TeamManager.PALETTE[colourIndex];
                        } break;
                    case 14:
                        {
                            int colourIndex = TeamManager.GetColourIndex(teamInstance.Pants);
                            colourIndex++;
                            teamInstance.Pants = TeamManager.PALETTE[colourIndex];
                        } break;
                    case 15:
                        {
                            int colourIndex = TeamManager.GetColourIndex(teamInstance.PantsStripe);
                            colourIndex--;
                            teamInstance.PantsStripe = TeamManager.PALETTE[colourIndex];
                        } break;
                    case 16:
                        {
                            int colourIndex = TeamManager.GetColourIndex(teamInstance.PantsStripe);
                            colourIndex++;
                            teamInstance.PantsStripe = TeamManager.PALETTE[colourIndex];
                        } break;
                    case 17:
                        {
                            int colourIndex = TeamManager.GetColourIndex(teamInstance.Helmet);
                            colourIndex--;
                            teamInstance.Helmet = TeamManager.PALETTE[colourIndex];
                        } break;
                    case 18:
                        {
                            int colourIndex = TeamManager.GetColourIndex(teamInstance.Helmet);
                            colourIndex++;
                            teamInstance.Helmet = TeamManager.PALETTE[colourIndex];
                        } break;
					case 100:
						{
							// Seeded from the low 32 bits of the tick count.
							Random random = new Random((int)DateTime.Now.Ticks);
							
							// Each flag chooses whether a part takes the contrast colour instead
							// of the base colour. The chances are about 51% for collar, sleeve and
							// stripe, 40% for the shoulder patch, and 25% for the sides.
							bool contrastCollar = random.NextDouble() > .49f;
							bool contrastShoulderPatch = random.NextDouble() > .6f;
							bool contrastSleeve = random.NextDouble() > .49f;
							bool contrastStripe = random.NextDouble() > .49f;
                            bool contrastSide = random.NextDouble() > .75f;
							// A contrast side forces same-colour sleeves, and a contrast shoulder
							// patch forces a contrast collar. For example, if both are rolled,
							// collar, shoulder and sides take the contrast colour while the
							// sleeves stay C1.
							if(contrastSide)
								contrastSleeve = false;
							
							if(contrastShoulderPatch)
								contrastCollar = true;
							

							bool unusedRoll = random.NextDouble() > .49f;
							
							// The base colour is a uniformly chosen palette entry, stored in C1.
							teamInstance.C1 = TeamManager.PALETTE[random.Next() % TeamManager.PALETTE.Length];

							// A single contrast colour derived from C1 is shared by every part
							// flagged above.
							Colour contrast = Colour.GetContrast(teamInstance.C1, false);
							teamInstance.Collar = contrastCollar ? contrast : teamInstance.C1;
							teamInstance.ShoulderPatch = contrastShoulderPatch ? contrast : teamInstance.C1;
							teamInstance.ShirtSleeve = contrastSleeve ? contrast : teamInstance.C1;
							teamInstance.ShirtStripe = contrastStripe ? contrast : teamInstance.C1;
							teamInstance.ShirtSide = contrastSide ? contrast : teamInstance.C1;
							// Shirt, pants and helmet always take the base colour, and the stripe
							// flag drives both shirt and pants stripes together. These generated
							// colours come from GetContrast and are not necessarily palette
							// entries.
							teamInstance.Pants = teamInstance.C1;
							teamInstance.Shirt = teamInstance.C1;
							teamInstance.PantsStripe = contrastStripe ? contrast : teamInstance.C1;
							teamInstance.Helmet = teamInstance.C1;
						} break;
                }

                // Runs after every branch, including unmatched ids, so a texture always replaces
                // the one removed above.
                RefreshTexture();
                CreateMenu();
            }

            ProcessESC();
        }

		/// <summary>
		/// Removes this editor, then shows a toast with a coach texture. No further state is pushed
		/// from here.
		/// </summary>
		public void Next()
		{
			Parent.RemoveState ();

			Game.AddToast("Welcome to the family, bub! We have high hopes for you.", null, null, "texture://./textures/coach_happy.png");
		}
        
		/// <summary>
		/// Same lighting, camera and sway as the character editor. It reads scale from pd but does
		/// not reroll the build.
		/// </summary>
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

			// Camera 50 units along Y, aimed at the origin, with +Z up.
			Parent.LookAt (0, 50, 0, 0, 0, 0, 0, 0, 1);

			// First frame only: fetches the model, builds a bowler Player for the career player,
			// sets both of Parent's team slots to the player's team, then creates the texture.
			if (playerInstance == null)
            {
				model = ModelCache.FetchModel("bowler");
				
				playerInstance = new Player ();
				playerInstance.Name = player;
				playerInstance.role = Player.PlayerRole.Bowler;
				Parent.BowlingTeam = team;
				Parent.BattingTeam = Parent.BowlingTeam;
				playerInstance.Instance = Parent;

                RefreshTexture();
            }

            // WidthScale is applied to both X and Z.
            AnimatedModel.SetScale(pd.WidthScale, pd.HeightScale, pd.WidthScale);

            model.Render3D(Parent, new Vector3D(0.0f, -(float)Math.PI, angle), new Vector3D(-25,0, -20), "pose", 0.0f, false, false, false, true, false);

            // Yaw moves ms * 0.01 radians per frame and reverses when it passes ±π/6.
            angle += dir * ms * .01f;
            if (dir > 0 && angle > (float)(Math.PI) / 6)
                dir = -1;
            else if (dir < 0 && angle < -(float)(Math.PI) / 6)
                dir = 1;
			
			// Turns lighting off before the following 2D calls.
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

			// BACK swaps this state for a new GameStateCharacterCreate; NEXT calls Next.
			UIHeaderManager.Instance.ShowHeader ("CUSTOMIZE KIT", 			                                        
				true, "BACK", true, () =>
				{
					Parent.RemoveState();
					Parent.AddState(new GameStateCharacterCreate(), true);					
				},
                "NEXT", true, () => { Next(); }, GameState.AnimatingOut);

			// Drawn after the header and before the menu chrome. RenderPlayer has already disabled
			// lighting and called Stop3D by the time those calls run.
			RenderPlayer(ms);

            RenderBase(ms);

            RenderBack(ms);

            ShowBackButton();

            RenderCursor();

            ProcessTutorials();
        }
    }
}
