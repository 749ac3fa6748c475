/*
 * Lets the user change the look of each player in one team and see it on a swaying 3D model. On
 * the first input pass it reads the team's roster and the first player's description, guesses a
 * build from height, and builds the menu. The first render then loads the model, makes a Player
 * for that description and generates its texture. Each click drops the current texture, applies
 * the change to the shared description, regenerates the texture and rebuilds the menu so labels
 * and arrow states follow the new values. SAVE writes the descriptions out, and BACK reloads
 * descriptions and teams before leaving.
 */
using System;
using System.Collections.Generic;

using OpenTK.Graphics.ES11;
using Cricket.Main.GameObject;
using Cricket.Main;
using Cricket.Main.UI;
using Utility.Input;
using Utility.Graphics;
using Cricket.Utility.Maths;
using System.IO;
using Resources.Textures;
using Resources.Models;

namespace CricketHeroesAndroid.Main.States.UI.Menus
{
	/// <summary>
	/// Holds the editing state: the roster and its index, the description being edited, the Player
	/// and model used to preview it, and the build choice.
	/// </summary>
	[Serializable]
	public class GameStatePlayerEditor : GameStateMenu
	{
	
	    /// <summary>
	    /// Labels for build values 0, 1 and 2, indexed directly by build, so build has to stay
	    /// within 0..2.
	    /// </summary>
	    private static string[] BUILD = {
	        "STOCKY", "AVERAGE", "LANKY"
	    };
	    string player, team;
	    /// <summary>
	    /// Taken from PlayerDescriptionManager.Instance.List, so edits here change that shared
	    /// entry in place.
	    /// </summary>
	    PlayerDescription pd;
	    Player playerInstance;
	    AnimatedModel model;
	    int build;

	    /// <summary>
	    /// team must name an entry in TeamManager.Instance.TeamList. It is read only on the first
	    /// ProcessInput, which firstRun defers the setup to.
	    /// </summary>
	    public GameStatePlayerEditor(string _team = null)
	    {
	        team = _team;
	        firstRun = true;
	        shouldAnimate = false;
	    }

		int playerIdx;
		/// <summary>
		/// Filled once from the team roster on the first ProcessInput; playerIdx indexes it and
		/// starts at 0.
		/// </summary>
		List<string> players = new List<string>();

	    /// <summary>
	    /// Each row passes a decrement ID and an increment ID, each with a flag that is true only
	    /// while that step stays in range. ProcessInput switches on the same IDs, so the IDs here
	    /// and there must match.
	    /// </summary>
	    public override void CreateMenu(bool onlyList = false)
	    {
            _option = new List<MenuOption>();

            int posy = 60;
            AddMultioptionButton(40, posy, OpenGL.INNER_WIDTH / 2 + 80, posy + UICore.BUTTON_HEIGHT, 100, playerIdx > 0, 101, playerIdx < players.Count - 1, "PLAYER", player);
            posy += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

            AddMultioptionButton(40, posy, OpenGL.INNER_WIDTH / 2 + 80, posy + UICore.BUTTON_HEIGHT, 17, build > 0, 18, build < BUILD.Length - 1, "BUILD", BUILD[build]);
            posy += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
            
            // Shown as a 0..5 step: SkinColour 60 gives (int)(0.6 * 5) = 3, and 100 gives 5.
            AddMultioptionButton(40, posy, OpenGL.INNER_WIDTH / 2 + 80, posy + UICore.BUTTON_HEIGHT, 1, pd.SkinColour > 0, 2, pd.SkinColour < 100, "SKIN TONE", ((int)(pd.SkinColour / 100f * 5)).ToString());
            posy += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

            // Stored values are 0-based and shown 1-based, so Hair 0..4 reads as 1..5.
            AddMultioptionButton(40, posy, OpenGL.INNER_WIDTH / 2 + 80, posy + UICore.BUTTON_HEIGHT, 3, pd.Hair > 0, 4, pd.Hair < 4, "HAIR COLOR", (1 + pd.Hair).ToString());
	        posy += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

            AddMultioptionButton(40, posy, OpenGL.INNER_WIDTH / 2 + 80, posy + UICore.BUTTON_HEIGHT, 5, pd.EyeColour > 0, 6, pd.EyeColour < 4, "EYE COLOR", (1 + pd.EyeColour).ToString());
            posy += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

            AddMultioptionButton(40, posy, OpenGL.INNER_WIDTH / 2 + 80, posy + UICore.BUTTON_HEIGHT, 7, pd.Eye > 0, 8, pd.Eye < 5, "EYES", (1 + pd.Eye).ToString());
            posy += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

            AddMultioptionButton(40, posy, OpenGL.INNER_WIDTH / 2 + 80, posy + UICore.BUTTON_HEIGHT, 9, pd.Brows > 0, 10, pd.Brows < 5, "BROWS", (1 + pd.Brows).ToString());
            posy += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

            AddMultioptionButton(40, posy, OpenGL.INNER_WIDTH / 2 + 80, posy + UICore.BUTTON_HEIGHT, 11, pd.Mouth > 0, 12, pd.Mouth < 4, "MOUTH", (1 + pd.Mouth).ToString());
            posy += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

            AddMultioptionButton(40, posy, OpenGL.INNER_WIDTH / 2 + 80, posy + UICore.BUTTON_HEIGHT, 13, pd.FacialHair > 0, 14, pd.FacialHair < 7, "BEARD", (1 + pd.FacialHair).ToString());
            posy += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

            AddMultioptionButton(40, posy, OpenGL.INNER_WIDTH / 2 + 80, posy + UICore.BUTTON_HEIGHT, 15, pd.Face > 0, 16, pd.Face < 3, "FEATURES", (1 + pd.Face).ToString());
            posy += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

            // ID 99 has no arrows; ProcessInput fills every attribute with random values for it.
            _option.Add(new MenuOption(40, posy, OpenGL.INNER_WIDTH / 2 + 80, posy + UICore.BUTTON_HEIGHT, "RANDOM", 99, false));
        }

		/// <summary>
		/// Disposes the preview texture, removes it from TextureManager by filename, deletes its
		/// file if present and drops it from the player. Does nothing while the model has no
		/// texture.
		/// </summary>
		public void RevertTexture()
	    {
	        string path = playerInstance.TextureName(false);

	        if (model.Texture != null)
	        {
	            model.Texture.Dispose();
	            string file = model.Texture.Filename;

	            TextureManager.Instance.RemoveTexture(file);
	            if (File.Exists(file))
	                File.Delete(file);
	            playerInstance.RemoveTexture(file);
	        }
	    }


	    /// <summary>
	    /// Height is kept as ConvertHeight gives it; the thresholds match UpdateBuild's ranges:
	    /// 175..184 cm rolls back to 1, 185 and over to 2, for example 180 cm gives 1.
	    /// </summary>
	    public int GuessBuild(PlayerDescription pd)
	    {
	        if (pd.Height >= PlayerDescription.ConvertHeight(185))
	            return 2;
	        else if (pd.Height >= PlayerDescription.ConvertHeight(175))
	            return 1;
	        else
	            return 0;
	    }

	    /// <summary>
	    /// Re-rolls height and weight within the range of the current build. For build 1, height is
	    /// 175 plus 0..9, so 175..184 cm, and weight 65..84. rnd.Next() is never negative, so each
	    /// modulo stays in range.
	    /// </summary>
	    public void UpdateBuild()
	    {
	        Random rnd = new Random((int) DateTime.Now.Ticks);
	        if (build == 0)
	        {
	            pd.Height = PlayerDescription.ConvertHeight(160 + rnd.Next() % 15);
	            pd.Weight = 65 + rnd.Next() % 15;
	        }
	        else if (build == 1)
	        {
	            pd.Height = PlayerDescription.ConvertHeight(175 + rnd.Next() % 10);
	            pd.Weight = 65 + rnd.Next() % 20;
	        }
	        else
	        {
	            pd.Height = PlayerDescription.ConvertHeight(185 + rnd.Next() % 15);
	            pd.Weight = 60 + rnd.Next() % 10;
	        }
	    }

		/// <summary>
		/// The path is read before SetTextureName, and CreateTexture writes the texture under it.
		/// The model then loads it by that path and keeps it as Filename so RevertTexture can find
		/// and delete the file later.
		/// </summary>
		public void RefreshTexture()
	    {
	        string path = playerInstance.TextureName(false);
	        playerInstance.SetTextureName(false);
	        playerInstance.CreateTexture(0.5f, false, true);
	        model.Texture = TextureManager.Instance.GetTexture(path, true, 1f);
	        model.Texture.Filename = path;
	    }

	    public override void ProcessInput(float ms)
	    {
	        // One-time setup; player, pd and build must be set before CreateMenu reads them.
	        if (firstRun)
	        {
	            foreach (string p in TeamManager.Instance.TeamList[team].Players)
	            {
	                players.Add(p);
	            }

				// playerIdx is 0 here, so an empty roster makes the list indexer throw.
				player = players[playerIdx];
	            pd = PlayerDescriptionManager.Instance.List[player];
	            build = GuessBuild(pd);
				

	            CreateMenu();
	            firstRun = false;
	            
	        }

	        UpdateOptionIndex();
	        UpdateOptionIndexByKey();

	        if (SDL.LeftButton && _index != -1)
	        {
	            SDL.Clear(false, 300);

	            // Runs before every branch, default included, because RefreshTexture below always
	            // makes a new texture. It uses model and playerInstance, which only RenderPlayer
	            // creates, so a render must come before the first click.
	            RevertTexture();

	            switch (_index)
	            {

					
					// CreatePlayerInstance ends with UpdateBuild, so selecting a player also
					// re-rolls that player's height and weight within the guessed build.
					case 100:
					playerIdx--;
					player = players[playerIdx];
					pd = PlayerDescriptionManager.Instance.List[player];
					build = GuessBuild(pd);
					CreatePlayerInstance();
					break;

					case 101:
					playerIdx++;
					player = players[playerIdx];
					pd = PlayerDescriptionManager.Instance.List[player];
					build = GuessBuild(pd);
					CreatePlayerInstance();
					break;

	                // SkinColour moves in steps of 20 and is clamped to 0..100; for example 90 +
	                // 20 gives 100.
	                case 1:
	                    pd.SkinColour -= 20;
	                    if (pd.SkinColour < 0)
	                        pd.SkinColour = 0;
	                    break;

	                case 2:
	                    pd.SkinColour += 20;
	                    if (pd.SkinColour > 100)
	                        pd.SkinColour = 100;
	                    break;

	                // These attributes change by one with no clamp here; only the arrow flags in
	                // CreateMenu keep them in range.
	                case 3:
	                    pd.Hair--;
	                    break;

	                case 4:
	                    pd.Hair++;
	                    break;

	                case 5:
	                    pd.EyeColour--;
	                    break;

	                case 6:
	                    pd.EyeColour++;
	                    break;

	                case 7:
	                    pd.Eye--;
	                    break;

	                case 8:
	                    pd.Eye++;
	                    break;

	                case 9:
	                    pd.Brows--;
	                    break;

	                case 10:
	                    pd.Brows++;
	                    break;

	                case 11:
	                    pd.Mouth--;
	                    break;

	                case 12:
	                    pd.Mouth++;
	                    break;

	                case 13:
	                    pd.FacialHair--;
	                    break;

	                case 14:
	                    pd.FacialHair++;
	                    break;

	                case 15:
	                    pd.Face--;
	                    break;

	                case 16:
	                    pd.Face++;
	                    break;

	                // Any build change re-rolls height and weight through UpdateBuild.
	                case 17:
	                    build--;

	                    UpdateBuild();
	                    break;

	                case 18:
	                    build++;
	                    UpdateBuild();

	                    break;

	                // Skin comes from the skin list of the player's nationality, times 10. The
	                // others are picked by modulo, e.g. Face 0..3 and Eye 0..4.
	                case 99:
	                    Random rnd = new Random((int) DateTime.Now.Ticks);

	                    pd.SkinColour = RegionalDescriptionManager.Instance.list[pd.Nationality][0][0].Skins[
	                        rnd.Next() % RegionalDescriptionManager.Instance.list[pd.Nationality][0][0].Skins.Count] * 10;
	                    pd.Face = rnd.Next() % 4;
	                    pd.Eye = rnd.Next() % 5;
	                    pd.EyeColour = rnd.Next() % 5;
	                    pd.Hair = rnd.Next() % 4;
	                    pd.Brows = rnd.Next() % 5;
	                    pd.Mouth = rnd.Next() % 5;
	                    pd.FacialHair = rnd.Next() % 5;
	                    build = rnd.Next() % 3;
	                    UpdateBuild();
	                    break;

	                default:
	                    break;
	            }

	            // The menu is rebuilt so labels and arrow flags match the changed values.
	            RefreshTexture();
	            CreateMenu();
	        }

	        ProcessESC(false);
	    }

	    /// <summary>
	    /// Writes all player descriptions, including the edits made here, then leaves the screen.
	    /// </summary>
	    public void Next()
	    {
	        PlayerDescriptionManager.Instance.Save(Game.PlayerBDB);

	        ForceESC();
	    }

	    /// <summary>
	    /// Makes a bowler Player named after the current player. Parent gets this team as both
	    /// bowling and batting team before Instance links the player to Parent.
	    /// </summary>
	    void CreatePlayerInstance()
        {
            playerInstance = new Player();
            playerInstance.Name = player;
            playerInstance.role = Player.PlayerRole.Bowler;
            Parent.BowlingTeam = team;
            Parent.BattingTeam = Parent.BowlingTeam;

            playerInstance.Instance = Parent;

            UpdateBuild();
        }

        public void RenderPlayer(float ms)
	    {
	        OpenGL.Init3D(60, 1, 10000, false);


	        GL.Light(All.Light0, All.Ambient, TimeManager.Ambient.array);
	        // A fourth component of 1 makes Light0 a positional light rather than a directional
	        // one.
	        GL.Light(All.Light0, All.Position, new float[] { 50, 50, -50, 1 });
	        GL.Light(All.Light0, All.Diffuse, new float[] { 0.5f, 0.5f, 0.1f, 1.0f });

	        GL.ShadeModel(All.Smooth);
	        GL.Enable(All.ColorMaterial);
	        GL.Enable(All.Lighting);
	        GL.Enable(All.Light0);

	        Parent.LookAt(0, 50, 0, 0, 0, 0, 0, 0, 1);

	        // Lazy setup on the first render: the model, the Player and its first texture.
	        if (playerInstance == null)
	        {
	            model = ModelCache.FetchModel("bowler");
	            
				CreatePlayerInstance();
				RefreshTexture();
	        }

	        // WidthScale is applied to both X and Z, HeightScale to Y.
	        AnimatedModel.SetScale(pd.WidthScale, pd.HeightScale, pd.WidthScale);
	        model.Render3D(Parent, new Vector3D(0, (float) -Math.PI, this.angle), new Vector3D(-25, 0, -20), "pose", 0, false, false, false, true, false);

	        // Sways the model between -π/6 and π/6 radians. At 16 ms a frame it moves 0.16
	        // radians, so a full swing of about 1.05 takes roughly seven frames.
	        angle += dir * ms * 0.01f;

	        if (dir > 0 && angle > Math.PI / 6)
	            dir = -1;
	        else if (dir < 0 && angle < -Math.PI / 6)
	            dir = +1;

	        GL.Disable(All.ColorMaterial);
	        GL.Disable(All.Lighting);
	        GL.Disable(All.Light0);
	        OpenGL.Stop3D();
	    }
	    /// <summary>
	    /// Swing state: starts at the lower limit, moving upward.
	    /// </summary>
	    float angle = -(float) (Math.PI / 6);
	    int dir = 1;

	    /// <summary>
	    /// Busy is set while loading; descriptions load first, then teams in its callback, so
	    /// ForceESC runs only after both loads finish.
	    /// </summary>
	    public void Back()
	    {
	                
			Busy = true;
			PlayerDescriptionManager.lastWasCareer = true;
			PlayerDescriptionManager.Instance.Load(Game.PlayerBDB, () => {
				TeamManager.wasCareer = true;
				TeamManager.Instance.Load(Game.TeamBDB, () => {
				
					ForceESC();
	
				}, true);
				
			});
		
	    }

	    /// <summary>
	    /// Skips the frame while the state is invalid. Otherwise it draws the background and
	    /// header, with BACK and SAVE bound to Back and Next.
	    /// </summary>
	    public override void ProcessVisual(float ms, float ms2)
	    {
	        if (IsStateInvalid())
	        {
	            Parent.SkipRender();
	            return;
	        }

	        bool animatingOut = AnimatingOut;

	        BackgroundManager.Instance.Draw(this, true);

	        UIHeaderManager.Instance.ShowHeader("CUSTOMIZE PLAYER", true, "BACK", true, delegate {
	            Back();
	        }, "SAVE", true, delegate {
	            Next();
	        }, animatingOut);

	        // The 3D preview is drawn first so the menu, back button and cursor appear over it.
	        RenderPlayer(ms);
	        RenderBase(ms);
	        RenderBack(ms);
	        ShowBackButton();
	        RenderCursor();
	        ProcessTutorials();
	    }
	}
}
