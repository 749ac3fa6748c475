/*
 * Kit-colour editor for international teams. It shows a swaying bowler model wearing the selected
 * team's kit beside menu rows whose arrows step each kit colour through TeamManager.PALETTE. Every
 * click first drops the current kit texture, then changes the shared teamInstance, then
 * regenerates the texture and rebuilds the menu so the arrow states match the new indices. SAVE
 * writes all teams with TeamManager.Save and leaves. BACK reloads them from the same store and
 * leaves only when that load finishes.
 */
using System;
using System.Collections.Generic;
using Cricket.Main;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Cricket.Utility.Maths;
using Utility.Graphics;
using Utility.Input;

namespace CricketHeroesAndroid.Main.States.UI.Menus {
	/// <summary>
	/// RenderPlayer creates model and playerInstance on the first frame, and the first ProcessInput
	/// call sets the team fields. Both must have run before a click is handled, since RevertTexture
	/// reads playerInstance and model.
	/// </summary>
	[Serializable]
	public class GameStateEditorKit : GameStateMenu {
		string player;
		string team;
		PlayerDescription pd;
		Player playerInstance;

		/// <summary>
		/// Index into teams, kept in range because the team arrows are disabled at either end.
		/// </summary>
		int teamIdx;
		Team teamInstance;

		public List<string> teams = new List<string>();
		Resources.Models.AnimatedModel model;

		/// <summary>
		/// Current sway angle in radians, starting at -30 degrees; dir, +1 or -1, is the direction
		/// it moves.
		/// </summary>
		float angle = -(float)Cricket.Main.GameObject.Weather.deg2rad(30.0f);
		int dir = 1;

		public GameStateEditorKit() {
			firstRun = true;
			shouldAnimate = false;
		}

		/// <summary>
		/// Rebuilds the option list from scratch, and the ids must match the switch in
		/// ProcessInput. Ids 100 and 101 step the team, odd ids 1–17 move a colour back, even ids
		/// 2–18 move it forward, and 99 randomises the kit.
		/// </summary>
		public override void CreateMenu(bool onlyList = false) {
			_option = new List<MenuOption>();
			int basecy = 60;

			AddMultioptionButton(40, basecy, Utility.Graphics.OpenGL.INNER_WIDTH / 2 + 80, basecy + UICore.BUTTON_HEIGHT, 100, teamIdx > 0, 101, teamIdx < teams.Count - 1, "TEAM", team);
			basecy += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			// A colour's back arrow is enabled only above palette index 0, and its forward arrow
			// only below the last index. This is what keeps the PALETTE lookups in ProcessInput in
			// bounds.
			var cidx = TeamManager.GetColourIndex(teamInstance.Shirt);
			AddMultioptionButton(40, basecy, Utility.Graphics.OpenGL.INNER_WIDTH / 2 + 80, basecy + UICore.BUTTON_HEIGHT, 1, cidx > 0, 2, cidx < TeamManager.PALETTE.Length - 1, "SHIRT", "RGB(" + teamInstance.Shirt.ToString() + ")");
			basecy += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			cidx = TeamManager.GetColourIndex(teamInstance.Collar);
			AddMultioptionButton(40, basecy, Utility.Graphics.OpenGL.INNER_WIDTH / 2 + 80, basecy + UICore.BUTTON_HEIGHT, 3, cidx > 0, 4, cidx < TeamManager.PALETTE.Length - 1, "COLLAR", "RGB(" + teamInstance.Collar.ToString() + ")");
			basecy += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			cidx = TeamManager.GetColourIndex(teamInstance.ShoulderPatch);
			AddMultioptionButton(40, basecy, Utility.Graphics.OpenGL.INNER_WIDTH / 2 + 80, basecy + UICore.BUTTON_HEIGHT, 5, cidx > 0, 6, cidx < TeamManager.PALETTE.Length - 1, "SHOULDER", "RGB(" + teamInstance.ShoulderPatch.ToString() + ")");
			basecy += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			cidx = TeamManager.GetColourIndex(teamInstance.ShirtSleeve);
			AddMultioptionButton(40, basecy, Utility.Graphics.OpenGL.INNER_WIDTH / 2 + 80, basecy + UICore.BUTTON_HEIGHT, 7, cidx > 0, 8, cidx < TeamManager.PALETTE.Length - 1, "SLEEVE", "RGB(" + teamInstance.ShirtSleeve.ToString() + ")");
			basecy += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			cidx = TeamManager.GetColourIndex(teamInstance.ShirtStripe);
			AddMultioptionButton(40, basecy, Utility.Graphics.OpenGL.INNER_WIDTH / 2 + 80, basecy + UICore.BUTTON_HEIGHT, 9, cidx > 0, 10, cidx < TeamManager.PALETTE.Length - 1, "TOP STRIPES", "RGB(" + teamInstance.ShirtStripe.ToString() + ")");
			basecy += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			cidx = TeamManager.GetColourIndex(teamInstance.ShirtSide);
			AddMultioptionButton(40, basecy, Utility.Graphics.OpenGL.INNER_WIDTH / 2 + 80, basecy + UICore.BUTTON_HEIGHT, 11, cidx > 0, 12, cidx < TeamManager.PALETTE.Length - 1, "SIDES", "RGB(" + teamInstance.ShirtSide.ToString() + ")");
			basecy += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			cidx = TeamManager.GetColourIndex(teamInstance.Pants);
			AddMultioptionButton(40, basecy, Utility.Graphics.OpenGL.INNER_WIDTH / 2 + 80, basecy + UICore.BUTTON_HEIGHT, 13, cidx > 0, 14, cidx < TeamManager.PALETTE.Length - 1, "PANTS", "RGB(" + teamInstance.Pants.ToString() + ")");
			basecy += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			cidx = TeamManager.GetColourIndex(teamInstance.PantsStripe);
			AddMultioptionButton(40, basecy, Utility.Graphics.OpenGL.INNER_WIDTH / 2 + 80, basecy + UICore.BUTTON_HEIGHT, 15, cidx > 0, 16, cidx < TeamManager.PALETTE.Length - 1, "PANTS STRIPES", "RGB(" + teamInstance.PantsStripe.ToString() + ")");
			basecy += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			cidx = TeamManager.GetColourIndex(teamInstance.Helmet);
			AddMultioptionButton(40, basecy, Utility.Graphics.OpenGL.INNER_WIDTH / 2 + 80, basecy + UICore.BUTTON_HEIGHT, 17, cidx > 0, 18, cidx < TeamManager.PALETTE.Length - 1, "HELMET", "RGB(" + teamInstance.Helmet.ToString() + ")");
			basecy += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			_option.Add(new MenuOption(40, basecy, Utility.Graphics.OpenGL.INNER_WIDTH / 2 + 80, basecy + UICore.BUTTON_HEIGHT, "RANDOM", 99));
		}

		/// <summary>
		/// Removes the current kit texture from everywhere it is held: the texture object, the
		/// TextureManager entry, the file on disk if present, and the player's own record. Does
		/// nothing while the model has no texture.
		/// </summary>
		public void RevertTexture() {
			string name = playerInstance.TextureName(false);
			if (model.Texture != null) {
				model.Texture.Dispose();
				string filename = model.Texture.Filename;
				Resources.Textures.TextureManager.Instance.RemoveTexture(filename);
				if (System.IO.File.Exists(filename)) {
					System.IO.File.Delete(filename);
				}
				playerInstance.RemoveTexture(filename);
			}
		}

		/// <summary>
		/// The name is read before SetTextureName runs. It is stored on the new texture as Filename
		/// so that RevertTexture can later find and delete it.
		/// </summary>
		public void RefreshTexture() {
			string name = playerInstance.TextureName(false);
			playerInstance.SetTextureName(false);

			playerInstance.CreateTexture(0.5f, false);
			model.Texture = Resources.Textures.TextureManager.Instance.GetTexture(name, true, 1.0f);
			model.Texture.Filename = name;
		}

		/// <summary>
		/// The team list is built lazily on the first input frame, when TeamManager is loaded.
		/// teams[teamIdx] throws if there are no international teams.
		/// </summary>
		public override void ProcessInput(float ms) {
			// teamInstance is first set here, and CreateMenu reads it, so the menu cannot be built
			// before this point.
			if (firstRun) {
				foreach(var x in TeamManager.Instance.TeamList.Keys) {
					if (TeamManager.Instance.TeamList[x].Type == Team.TeamType.International) {
						teams.Add(x);
					}
				}

				team = teams[teamIdx];
				teamInstance = TeamManager.Instance.TeamList[team];
				// The preview always uses the team's first player, whose description pd supplies
				// the model scale.
				player = teamInstance.Players[0];

				pd = PlayerDescriptionManager.Instance.List[player];

				CreateMenu();

				firstRun = false;
			}

			UpdateOptionIndex();
			UpdateOptionIndexByKey();

			if (SDL.LeftButton && _index != -1) {
				SDL.Clear(false, 300);
				// The old texture goes before the switch for every selected id, including ids the
				// switch does not handle.
				RevertTexture();
				switch(_index) {
					// A team step updates team, teamInstance, player and pd together and builds a
					// new preview Player; the model itself is kept.
					case 100:
						teamIdx--;
						team = teams[teamIdx];
						teamInstance = TeamManager.Instance.TeamList[team];
						player = teamInstance.Players[0];

						pd = PlayerDescriptionManager.Instance.List[player];
						CreatePlayerInstance();
						break;
					case 101:
						teamIdx++;
						team = teams[teamIdx];
						teamInstance = TeamManager.Instance.TeamList[team];
						player = teamInstance.Players[0];

						pd = PlayerDescriptionManager.Instance.List[player];
						CreatePlayerInstance();
						break;
					// Each colour step moves one palette entry from the colour's current index;
					// the disabled arrows keep idx inside PALETTE.
					case 1:
						var idx = TeamManager.GetColourIndex(teamInstance.Shirt);
						idx--;
						teamInstance.Shirt = TeamManager.PALETTE[idx];
						break;
					case 2:
						idx = TeamManager.GetColourIndex(teamInstance.Shirt);
						idx++;
						teamInstance.Shirt = TeamManager.PALETTE[idx];
						break;
					case 3:
						idx = TeamManager.GetColourIndex(teamInstance.Collar);
						idx--;
						teamInstance.Collar = TeamManager.PALETTE[idx];
						break;
					case 4:
						idx = TeamManager.GetColourIndex(teamInstance.Collar);
						idx++;
						teamInstance.Collar = TeamManager.PALETTE[idx];
						break;
					case 5:
						idx = TeamManager.GetColourIndex(teamInstance.ShoulderPatch);
						idx--;
						teamInstance.ShoulderPatch = TeamManager.PALETTE[idx];
						break;
					case 6:
						idx = TeamManager.GetColourIndex(teamInstance.ShoulderPatch);
						idx++;
						teamInstance.ShoulderPatch = TeamManager.PALETTE[idx];
						break;
					case 7:
						idx = TeamManager.GetColourIndex(teamInstance.ShirtSleeve);
						idx--;
						teamInstance.ShirtSleeve = TeamManager.PALETTE[idx];
						break;
					case 8:
						idx = TeamManager.GetColourIndex(teamInstance.ShirtSleeve);
						idx++;
						teamInstance.ShirtSleeve = TeamManager.PALETTE[idx];
						break;
					case 9:
						idx = TeamManager.GetColourIndex(teamInstance.ShirtStripe);
						idx--;
						teamInstance.ShirtStripe = TeamManager.PALETTE[idx];
						break;
					case 10:
						idx = TeamManager.GetColourIndex(teamInstance.ShirtStripe);
						idx++;
						teamInstance.ShirtStripe = TeamManager.PALETTE[idx];
						break;
					case 11:
						idx = TeamManager.GetColourIndex(teamInstance.ShirtSide);
						idx--;
						teamInstance.ShirtSide = TeamManager.PALETTE[idx];
						break;
					case 12:
						idx = TeamManager.GetColourIndex(teamInstance.ShirtSide);
						idx++;
						teamInstance.ShirtSide = TeamManager.PALETTE[idx];
						break;
					case 13:
						idx = TeamManager.GetColourIndex(teamInstance.Pants);
						idx--;
						teamInstance.Pants = TeamManager.PALETTE[idx];
						break;
					case 14:
						idx = TeamManager.GetColourIndex(teamInstance.Pants);
						idx++;
						teamInstance.Pants = TeamManager.PALETTE[idx];
						break;
					case 15:
						idx = TeamManager.GetColourIndex(teamInstance.PantsStripe);
						idx--;
						teamInstance.PantsStripe = TeamManager.PALETTE[idx];
						break;
					case 16:
						idx = TeamManager.GetColourIndex(teamInstance.PantsStripe);
						idx++;
						teamInstance.PantsStripe = TeamManager.PALETTE[idx];
						break;
					case 17:
						idx = TeamManager.GetColourIndex(teamInstance.Helmet);
						idx--;
						teamInstance.Helmet = TeamManager.PALETTE[idx];
						break;
					case 18:
						idx = TeamManager.GetColourIndex(teamInstance.Helmet);
						idx++;
						teamInstance.Helmet = TeamManager.PALETTE[idx];
						break;
					case 99:
						var rnd = new Random((int)DateTime.Now.Ticks);

						// NextDouble is in [0,1), so > 0.49 holds about 51% of the time, > 0.6
						// about 40% and > 0.75 about 25%.
						var contrastCollar = rnd.NextDouble() > 0.49f;
						var contrastShoulderPatch = rnd.NextDouble() > 0.6f;
						var contrastSleeve = rnd.NextDouble() > 0.49f;
						var contrastStripe = rnd.NextDouble() > 0.49f;
						var contrastSide = rnd.NextDouble() > 0.75f;
						// Contrasting sides switch off contrasting sleeves, and a contrasting
						// shoulder patch forces a contrasting collar. The collar therefore
						// contrasts about 71% of the time (0.51 + 0.49 × 0.4) and the sleeve about
						// 38% (0.51 × 0.75).
						if (contrastSide) {
							contrastSleeve = false;
						}
						if (contrastShoulderPatch) {
							contrastCollar = true;
						}
						var unusedRoll = rnd.NextDouble() > 0.49f;

						// Next() is non-negative, so the modulo lands in 0..Length-1.
						teamInstance.C1 = TeamManager.PALETTE[rnd.Next() % TeamManager.PALETTE.Length];

						// Each part gets either the base colour C1 or its one contrast colour.
						// Shirt, pants and helmet always take C1, and the pants stripes follow the
						// shirt stripes.
						var contrast = Colour.GetContrast(teamInstance.C1, false);
						teamInstance.Collar = contrastCollar ? contrast : teamInstance.C1;
						teamInstance.ShoulderPatch = contrastShoulderPatch ? contrast : teamInstance.C1;
						teamInstance.ShirtSleeve = contrastSleeve ? contrast : teamInstance.C1;
						teamInstance.ShirtStripe = contrastStripe ? contrast : teamInstance.C1;
						teamInstance.ShirtSide = contrastSide ? contrast : teamInstance.C1;
						teamInstance.Pants = teamInstance.C1;
						teamInstance.Shirt = teamInstance.C1;
						teamInstance.PantsStripe = contrastStripe ? contrast : teamInstance.C1;
						teamInstance.Helmet = teamInstance.C1;
						break;
				}

				// Runs after every click, so the texture shows the new kit and the arrow flags
				// reflect the new indices.
				RefreshTexture();
				CreateMenu();
			}

			ProcessESC();
		}

		/// <summary>
		/// SAVE writes every team to Game.TeamBDB, then leaves the screen at once.
		/// </summary>
		public void Next() {
			TeamManager.Instance.Save(Cricket.Main.Game.TeamBDB);
			ForceESC();
		}

		/// <summary>
		/// Builds the preview as a bowler named after the current player. Both of Parent's team
		/// fields point at the edited team before the player is attached to Parent.
		/// </summary>
		private void CreatePlayerInstance() {
			playerInstance = new Player();
			playerInstance.Name = player;
			playerInstance.role = Player.PlayerRole.Bowler;

			Parent.BowlingTeam = team;
			Parent.BattingTeam = Parent.BowlingTeam;
			playerInstance.Instance = Parent;
		}

		public void RenderPlayer(float ms) {
			Utility.Graphics.OpenGL.Init3D(60.0f, 1.0f, 10000.0f, false);

			// Light0 takes its ambient colour from TimeManager plus a fixed position and diffuse.
			// ColorMaterial lets vertex colours act as the material colour.
			OpenTK.Graphics.ES11.GL.Light(OpenTK.Graphics.ES11.All.Light0, OpenTK.Graphics.ES11.All.Ambient, TimeManager.Ambient.array);
			OpenTK.Graphics.ES11.GL.Light(OpenTK.Graphics.ES11.All.Light0, OpenTK.Graphics.ES11.All.Position, new float[] { 50.0f, 50.0f, -50.0f, 1.0f });
			OpenTK.Graphics.ES11.GL.Light(OpenTK.Graphics.ES11.All.Light0, OpenTK.Graphics.ES11.All.Diffuse, new float[] { 0.5f, 0.5f, 0.1f, 1.0f });
			OpenTK.Graphics.ES11.GL.ShadeModel(OpenTK.Graphics.ES11.All.Smooth);

			OpenTK.Graphics.ES11.GL.Enable(OpenTK.Graphics.ES11.All.ColorMaterial);
			OpenTK.Graphics.ES11.GL.Enable(OpenTK.Graphics.ES11.All.Lighting);
			OpenTK.Graphics.ES11.GL.Enable(OpenTK.Graphics.ES11.All.Light0);

			Parent.LookAt(0.0f, 50.0f, 0.0f, 0.0f, 0, 0.0f, 0.0f, 0, 1);

			// The first render fetches the model, builds the preview Player and generates its
			// texture.
			if (playerInstance == null) {
				model = Resources.Models.ModelCache.FetchModel("bowler");
				CreatePlayerInstance();
				RefreshTexture();
			}

			// The model is scaled by the player's width and height scales, with width used for
			// both horizontal axes.
			Resources.Models.AnimatedModel.SetScale(pd.WidthScale, pd.HeightScale, pd.WidthScale);
			model.Render3D(Parent, new Vector3D(0.0f, -(float)Math.PI, angle), new Vector3D(-25.0f, 0.0f, -20.0f), "pose", 0.0f, false, false, false, true, false);
			// The angle moves by ms × 0.01 radians per call and turns back once it passes ±30
			// degrees (about ±0.524 rad), so it can overshoot by one step. At ms 16 each step is
			// 0.16 rad, and a full sweep takes about seven calls.
			angle += dir * ms * 0.01f;
			if (dir > 0 && angle > Weather.deg2rad(30.0f)) {
				dir = -1;
			}
			else if (dir < 0 && angle < -Weather.deg2rad(30.0f)) {
				dir = 1;
			}

			// Lighting is switched off and 3D mode stopped, so the menu drawn afterwards in the
			// frame is not lit.
			OpenTK.Graphics.ES11.GL.Disable(OpenTK.Graphics.ES11.All.ColorMaterial);
			OpenTK.Graphics.ES11.GL.Disable(OpenTK.Graphics.ES11.All.Lighting);
			OpenTK.Graphics.ES11.GL.Disable(OpenTK.Graphics.ES11.All.Light0);
			Utility.Graphics.OpenGL.Stop3D();
		}

		/// <summary>
		/// BACK marks the state busy, sets TeamManager.wasCareer and reloads teams from
		/// Game.TeamBDB. The screen leaves only inside the load callback.
		/// </summary>
		public void Back() {
			Busy = true;

			TeamManager.wasCareer = true;
			TeamManager.Instance.Load(Cricket.Main.Game.TeamBDB, () => { ForceESC(); });
		}

		/// <summary>
		/// Draws the background first, then the 3D player, then the menu, header and cursor over
		/// it. An invalid state skips the frame entirely.
		/// </summary>
		public override void ProcessVisual(float ms, float ms2) {
			if (IsStateInvalid()) {
				Parent.SkipRender();
				return;
			}

			BackgroundManager.Instance.Draw(this, true);

			RenderPlayer(ms);

			RenderBase(ms);

			UIHeaderManager.Instance.ShowHeader("CUSTOMIZE KIT", true, "BACK", true, () => { Back(); }, "SAVE", true, () => { Next(); }, AnimatingOut);

			RenderBack(ms);

			ShowBackButton();

			RenderCursor();

			ProcessTutorials();
		}
	}
}
