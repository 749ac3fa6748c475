/*
 * Runs the career equipment shop: a pull-out picks a category, and the items of that category that
 * cost money are shown as a three-column grid of tiles, dearest first. Each tile draws a spinning
 * 3D model of the item. `mode` is the equipment type and selects the items, the OBJ model, the
 * header label and the flavour word. `CreateMenu` rebuilds `valid` and the tiles. `ProcessInput`
 * turns a first tap into a selection and a second tap on the same tile into `Buy`. `ProcessVisual`
 * renders the tiles with lighting inside a 3D pass and shows the balance in the player's regional
 * currency.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using OpenTK.Graphics.ES11;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using Resources.Sprites;
using Resources.Models;
using Resources.Textures;
using Cricket.Resources.Strings;
using Cricket.Utility.Maths;
using Utility.Graphics;
using Utility.Input;
using CricketHeroesAndroid;

namespace Cricket.Main
{
	[Serializable]
	public class GameStateShop : GameStateMenu
	{
		/// <summary>
		/// Keys of the purchasable items of the current `mode`, sorted by cost from highest to
		/// lowest; tile positions and `selected` index into it.
		/// </summary>
		private List<string> valid;
		private int start;
		/// <summary>
		/// Equipment type as an int: 0 bats, 1 pads, 2 gloves, 3 helmets, as the header labels
		/// read. It also indexes `FLAVOUR_TEXT` and the player's equipped items.
		/// </summary>
		private int mode;
		/// <summary>Index of the first tile drawn, whose row the tiles are scrolled up to; -1 draws from the top.</summary>
		private int StartOption = -1;
		/// <summary>
		/// One model shared by every tile; it is loaded by the first `RenderItem` call and cleared
		/// when the category changes, so the next call loads the new type's OBJ.
		/// </summary>
		private AnimatedModel model;
		private string[] FLAVOUR_TEXT = new string[4] { "power", "speed", "timing", "protection" };

		public int eIdx = -1;
		public int lIdx = -1;
		/// <summary>
		/// Position in `valid` of the highlighted tile, or -1; tiles carry index 10 plus this
		/// position.
		/// </summary>
		public int selected = -1;

		/// <summary>
		/// Career player cached on first draw for the balance line.
		/// </summary>
		public PlayerDescription pd = null;

		public GameStateShop(int _mode = 0) : base()
		{
			ReverseRender = true;

			mode = _mode;

			enterAnimate = false;
			// Makes the first `ProcessInput` call build the menu and return without handling
			// input.
			firstRun = true;

			this.tutorialIndex = new List<int>() { -1 };
			this.tutorialText = new List<string>() { "Tap once on an item to select it. Tap it again to buy it." };
		}

		/// <summary>
		/// Picks the item's texture, loads the shared model on first use, and draws it in 3D at a
		/// position derived from the tile's top-left corner, turned by the tile's `Angle`.
		/// </summary>
		public void RenderItem(MenuTile tile, EquipmentDescription ed)
		{
			float dx = 0;
			float dy = 0;
			float dz = 0;

			string tex = null;

			if (ed.Type == EquipmentDescription.EQUIPMENT_TYPE.bat)
			{
				string bname = null;

				if (ed.Name.IndexOf("Gonn") != -1) bname = "gm";
				else if (ed.Name.IndexOf("Kouk") != -1) bname = "kb";
				else if (ed.Name.IndexOf("Poma") != -1) bname = "pm";
				else if (ed.Name.IndexOf("Adedas") != -1) bname = "ad";
				else if (ed.Name.IndexOf("Mongeese") != -1) bname = "";
				else if (ed.Name.IndexOf("Selox") != -1) bname = "sx";
				else if (ed.Name.IndexOf("Groy") != -1) bname = "gn";
				else if (ed.Name.IndexOf("Sloz") != -1) bname = "";
				else if (ed.Name.IndexOf("Honts") != -1) bname = "";
				else if (ed.Name.IndexOf("Albean") != -1) bname = "";
				else if (ed.Name.IndexOf("Mesori") != -1) bname = "";
				else bname = "gm";

				// Bat textures combine a brand code with twice the modifier truncated. For
				// example, a name containing "Kouk" with modifier 1.5 gives "bat_kb3.png", and
				// brands mapped to "" give "bat_3.png".
				tex = "bat_" + bname + ((int)(ed.Modifier * 2)).ToString() + ".png";
			}
			else if (ed.Type == EquipmentDescription.EQUIPMENT_TYPE.helmet)
			{
				tex = "helmet_test.png";
			}
			else if (ed.Type == EquipmentDescription.EQUIPMENT_TYPE.pad)
			{
				tex = "pad_test.png";
			}
			else if (ed.Type == EquipmentDescription.EQUIPMENT_TYPE.gloves)
			{
				tex = "glove_test.png";
			}

			if (model == null)
			{
				IsoModel im = new IsoModel();

				string file = null;

				if (ed.Type == EquipmentDescription.EQUIPMENT_TYPE.bat)
				{
					file = "bat.obj";
				}
				else if (ed.Type == EquipmentDescription.EQUIPMENT_TYPE.helmet)
				{
					file = "helmet.obj";
				}
				else if (ed.Type == EquipmentDescription.EQUIPMENT_TYPE.pad)
				{
					file = "pads.obj";
				}
				else if (ed.Type == EquipmentDescription.EQUIPMENT_TYPE.gloves)
				{
					file = "gloves.obj";
				}

				im.LoadOBJ("models" + Game.PATH_SEPARATOR + "misc" + Game.PATH_SEPARATOR + file, "");

				im.Texture = TextureManager.Instance.GetTexture("models" + Game.PATH_SEPARATOR + tex, true);
				// The mesh is triangulated, shrunk to a tenth and centred once here, so later
				// calls only swap the texture.
				im = im.Triangulate(0.001f);
				im.Scale(0.1f, 0.1f, 0.1f);
				im.Fix();
				im.Center();

				model = new AnimatedModel(im);
			}

			dz = (float)Math.PI;

			if (ed.Type == EquipmentDescription.EQUIPMENT_TYPE.bat)
			{
				dy += tile.Angle;
			}
			else if (ed.Type == EquipmentDescription.EQUIPMENT_TYPE.helmet)
			{
				dy += tile.Angle;
			}
			else if (ed.Type == EquipmentDescription.EQUIPMENT_TYPE.pad)
			{
				dy += tile.Angle;
			}
			else if (ed.Type == EquipmentDescription.EQUIPMENT_TYPE.gloves)
			{
				dy += tile.Angle;
			}

			// Maps screen space to world space: a tile at the screen centre gets x = 13 and one at
			// the left edge x = -34.5. y runs from 22 at the top to -38 at the bottom, and depth
			// is fixed at -50.
			float cx1 = ((((float)tile.X1 / (float)OpenGL.INNER_WIDTH) - 0.5f) * 95.0f) + 13.0f;
			float cy1 = (-(float)((float)tile.Y1 / (float)OpenGL.INNER_HEIGHT) * 60.0f) + 22.0f;

			Vector3D p = new Vector3D(cx1, cy1, -50);
			// Set on every call because all tiles share one model but may need different textures.
			model.Texture = TextureManager.Instance.GetTexture("models" + Game.PATH_SEPARATOR + tex, true);
			model.Render3D(Parent, new Vector3D(dx, dy, dz), p, "base", 0, false, false, false, true, false);
		}

		public override void CreateMenu(bool onlyList = false)
		{
			_pullout = new List<MenuOption>();
			pulloutFromLeft = false;

			int i = 0;

			// Pull-out entries carry indices 1 to 5; `ProcessInput` maps 1–4 to modes 0–3, and 5
			// opens the money exchange.
			_pullout.Add(new MenuOption(0, i, UICore.BUTTON_WIDTH, i + UICore.BUTTON_HEIGHT, "BATS", (int)1)); i += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			_pullout.Add(new MenuOption(0, i, UICore.BUTTON_WIDTH, i + UICore.BUTTON_HEIGHT, "PADS", (int)2)); i += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			_pullout.Add(new MenuOption(0, i, UICore.BUTTON_WIDTH, i + UICore.BUTTON_HEIGHT, "GLOVES", (int)3)); i += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			_pullout.Add(new MenuOption(0, i, UICore.BUTTON_WIDTH, i + UICore.BUTTON_HEIGHT, "HELMETS", (int)4)); i += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;
			_pullout.Add(new MenuOption(0, i, UICore.BUTTON_WIDTH, i + UICore.BUTTON_HEIGHT, "EXCHANGE", (int)5)); i += UICore.BUTTON_HEIGHT + UICore.BUTTON_PADDING;

			_option = new List<MenuOption>();

			i = 0;

			valid = new List<string>();

			// Any exception while scanning the catalogue is swallowed, leaving `valid` with
			// whatever was gathered before it.
			try
			{
				foreach (EquipmentDescription.EQUIPMENT_TYPE t in EquipmentDescriptionManager.Instance.List.Keys)
				{
					if (this.mode == (int)t)
					{
						foreach (string s in EquipmentDescriptionManager.Instance.List[t].Keys)
						{
							if (EquipmentDescriptionManager.Instance.List[t][s].Cost > 0)
							{
								valid.Add(s);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{

			}

			// Exchange sort on cost, descending, so the dearest item takes the first tile.
			for (int ti = 0; ti < valid.Count; ti++)
				for (int tj = ti + 1; tj < valid.Count; tj++)
					if (EquipmentDescriptionManager.Instance.List[(EquipmentDescription.EQUIPMENT_TYPE)this.mode][valid[tj]].Cost > EquipmentDescriptionManager.Instance.List[(EquipmentDescription.EQUIPMENT_TYPE)this.mode][valid[ti]].Cost)
					{
						string tmp = valid[tj];
						valid[tj] = valid[ti];
						valid[ti] = tmp;
					}

			int x1 = 10;
			int y1 = 310;

			int w = (int)(OpenGL.INNER_WIDTH * 0.4f);
			int w2 = OpenGL.INNER_WIDTH - w;

			PlayerDescription pd = PlayerDescriptionManager.Instance.List[Parent.FindCareerPlayer()];

			// Three tiles per row and column share the screen with 10-pixel gaps; for an 800-wide
			// screen each tile is 236 wide, at x = 35, 281 and 527.
			int wid = (OpenGL.INNER_WIDTH - 90) / 3;
			int hei = (OpenGL.INNER_HEIGHT - 80) / 3;

			int ox = 35;
			int oy = 60;

			int h = 30;

			int money = pd.Money;

			int j = 0;

			for (int tui = 0; tui < valid.Count; tui++)
			{
				EquipmentDescription ed = EquipmentDescriptionManager.Instance.List[(EquipmentDescription.EQUIPMENT_TYPE)this.mode][valid[tui]];

				int cost = ed.Cost;

				// Gain is each modifier times 25 as a percentage. For example, equipped 1.0 gives
				// 25 and a tile at 1.4 gives 35, so it shows "+10% power" in the bats mode, or "NO
				// GAIN" when equal.
				int qqp = (int)((EquipmentDescriptionManager.Instance.List[(EquipmentDescription.EQUIPMENT_TYPE)this.mode][pd.Equipment[mode]].Modifier * 0.25f) * 100.0f);

				int qqq = (int)((ed.Modifier * 0.25f) * 100.0f);

				int delta = (qqq - qqp);

				// Price shown is the cost scaled by the nationality's rate (entry 1), prefixed
				// with its symbol (entry 0).
				string mds = RegionalDescriptionManager.Instance.currency[pd.Nationality][0] + Strings.FormatMoney((int)(ed.Cost * (float)RegionalDescriptionManager.Instance.currency[pd.Nationality][1]));

				// Tile index is 10 plus its position in `valid`; the last argument is set when the
				// cost exceeds the player's money.
				MenuTile mo = new MenuTile(ox, oy, ox + wid, oy + hei, ed.Name, (delta == 0 ? "NO GAIN" : ((delta > 0 ? "+" : "") + delta + "% " + FLAVOUR_TEXT[(int)this.mode])) + "||" + mds, 10 + tui, cost > money);
				mo.forceFont = Theme.DefaultFont75;
				mo.selected = (tui == selected);
				// `mo` and `ed` are declared inside the loop body, so each closure draws its own
				// tile and item.
				mo.render = () => this.RenderItem(mo, ed);
				_option.Add(mo);

				ox += wid + 10;

				j++;
				if (j == 3)
				{
					ox = 35;
					oy += hei + 10;
					j = 0;
				}
			}
		}

		public override void ProcessInput(float ms)
		{
			if (firstRun)
			{
				firstRun = false;
				CreateMenu();
				return;
			}

			UpdateOptionIndex();
			UpdateListIndex();

			ProcessESC(true);

			if ((SDL.LeftButton) && (_index != -1))
			{
				SDL.Clear();

				if (_index < 5)
				{
					// Mode is computed before the animation starts because `_index` may change
					// before the callback runs.
					int tmp = _index - 1;
					AnimateOutPullout(() =>
					{
						model = null;
						mode = tmp;
						StartOption = -1;
						CreateMenu();
					});
					return;
				}
				else if (_index == 5)
				{
					// The exchange screen needs the online account details, so it is pushed only
					// after a response without errors; otherwise a toast is shown.
					MainActivity.Instance.GameSparkGetAccountDetails((GameSparks.Api.Responses.AccountDetailsResponse response) =>
					{
						if (response.HasErrors)
						{
							Game.AddToast("Could not fetch your account details", MainActivity.Emoji("fail"));
							return;
						}

						AnimateOutPullout(() =>
						{
							this.Parent.AddState(new GameStateMoneyExchange(response));
						});
					});
					return;
				}
				else if (_index >= 10)
				{
					int index = _index - 10;

					// First tap on a tile selects it; a second tap on the same tile buys it.
					if (index != selected)
					{
						selected = _index - 10;
					}
					else
					{
						Buy();
						selected = -1;
					}

					CreateMenu();
				}
			}
		}

		/// <summary>
		/// Groups digits in threes from the right, walking the string backwards, so 1234567 becomes
		/// "1,234,567".
		/// </summary>
		public string Split(int value)
		{
			string str = value + "";
			string a = "";
			int j = 0;
			for (int i = str.Length - 1; i >= 0; i--)
			{
				if ((j > 0) && (((j % 3) == 0)))
					a = "," + a;

				a = str[i] + "" + a;
				j++;
			}

			return a;
		}

		/// <summary>
		/// Adds the selected item to the career player and deducts its base cost. For bats (mode 0)
		/// it also stores the bat texture. The player is then flagged for refresh, the selection
		/// cleared and the tiles rebuilt.
		/// </summary>
		public void Buy()
		{
			PlayerDescription pd = PlayerDescriptionManager.Instance.List[Parent.FindCareerPlayer()];

			pd.AddEquipment(valid[selected], (EquipmentDescription.EQUIPMENT_TYPE)mode);
			pd.Money -= EquipmentDescriptionManager.Instance.List[(EquipmentDescription.EQUIPMENT_TYPE)mode][valid[selected]].Cost;
			if (mode == 0) pd.Bat = EquipmentDescriptionManager.Instance.List[(EquipmentDescription.EQUIPMENT_TYPE)mode][valid[selected]].texture;

			pd.Refresh = true;

			selected = -1;
			CreateMenu();
		}

		/// <summary>
		/// Called by the header's Menu/Hide button to slide the category pull-out in or out.
		/// </summary>
		public void ToggleMenu()
		{
			if (showPullout)
				AnimateOutPullout();
			else
				AnimateInPullout();
		}

		public override void ProcessVisual(float ms, float ms2)
		{
			if (IsStateInvalid())
			{
				Parent.SkipRender();
				return;
			}
			else if ((Parent.State.Count > 0) && (Parent.PeekIntoState.GetType() != typeof(GameStateShop)))
			{
				UICore.ShowProgress(0, 1, "Doing some plumbing", Parent.Index == -1 || Parent.Child.Count > 0, false, false, true);
				return;
			}

            BackgroundManager.Instance.Draw(this);

			if (this.pd == null) pd = PlayerDescriptionManager.Instance.List[Parent.FindCareerPlayer()];

			string bPullout = "BATS";

			if (mode == 1) bPullout = "PADS";
			else if (mode == 2) bPullout = "GLOVES";
			else if (mode == 3) bPullout = "HELMETS";

			OpenGL.Color3(1.0f, 1.0f, 0.0f);

			if (valid.Count == 0)
			{
				string str = "There are no items to show.";
				UICore.ShowMessage(str, Color.White, false, true);
			}

			OpenGL.SetColour(Color.White);
			RenderBase(ms);

			OpenGL.Init3D();
			GL.Light(All.Light0, All.Ambient, TimeManager.Ambient.array);
			GL.Light(All.Light0, All.Position, new float[] { 50.0f, 50.0f, -50.0f, 1.0f });
			GL.Light(All.Light0, All.Diffuse, new float[] { 0.5f, 0.5f, 0.1f, 1.0f });
			GL.ShadeModel(All.Smooth);
			GL.Enable(All.ColorMaterial);
			GL.Enable(All.Lighting);
			GL.Enable(All.Light0);

			int offset = 0;
			// Scrolls by shifting every tile up by the distance from the first tile to
			// `StartOption`, so that tile's row is drawn where the first row sits. The shift is
			// undone after drawing, so stored positions stay as `CreateMenu` laid them out.
			if (StartOption != -1)
				offset = _option[StartOption].Y1 - _option[0].Y1;

			for (int i = Math.Max(0, StartOption); i < _option.Count; i++)
			{
				_option[i].Y1 -= offset;
				_option[i].Y2 -= offset;

				if (_option[i].Inside)
				{
					(_option[i] as MenuTile).render();
					// The selected tile turns by ms/50 per frame, about 0.32 at 16 ms, which makes
					// its model spin.
					if (_option[i].Index == 10 + selected) (_option[i] as MenuTile).Angle += ms / 50.0f;
				}

				_option[i].Y1 += offset;
				_option[i].Y2 += offset;
			}

			// Disable stuff
			GL.Disable(All.ColorMaterial);
			GL.Disable(All.Lighting);
			GL.Disable(All.Light0);
			OpenGL.Stop3D();

			if (showPullout)
				RenderPullout(ms);

			RenderBack(ms);
			// Balance uses the same currency symbol and rate as the tile prices, formatted with
			// `Split`.
			string balance = RegionalDescriptionManager.Instance.currency[pd.Nationality][0] + Split((int)(pd.Money * (float)RegionalDescriptionManager.Instance.currency[pd.Nationality][1]));

			UIHeaderManager.Instance.ShowHeader(bPullout + " - " + balance, true, "BACK", true, () => ForceESC(), (showPullout ? "Hide" : "Menu"), true, () => this.ToggleMenu());

			ShowBackButton();
			RenderCursor();
			RenderBack(ms);
			ProcessFadeIn();
			ProcessTutorials();
		}
	}
}
