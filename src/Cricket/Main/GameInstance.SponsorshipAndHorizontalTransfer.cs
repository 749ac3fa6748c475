/*
 * Offers the career player sponsorships and transfers between teams, then removes duplicate names
 * from team rosters. OfferSponsorship walks every sponsorship description and can raise at most
 * one cash dialog and one equipment dialog. Each dialog is a modal that removes itself once _done
 * is set. OfferHorizontalTransfer compares each player's original stats with per-team averages and
 * moves players by cloning them into the team they leave. It can defer the career player's choice
 * to a modal and then applies the pending roster changes. CleanTeamStructures runs after these
 * moves because the pending lists are replayed and can add a name twice.
 */
using System;
using System.Collections.Generic;

using Cricket.Main.GameObject;

namespace Cricket.Main
{
	public partial class GameInstance
	{
		/// <summary>
		/// Picks the rating by sponsor type: Timing for batting, Skill for bowling, and the larger
		/// of the two otherwise, each divided by 100. A rating in [MinSkill, MaxSkill) that passes
		/// the count-based roll can produce a cash offer. A rating in [0.8·MinSkill, MaxSkill) that
		/// fails that test can produce an equipment offer. Each candidate is added to the player's
		/// lists first and removed again if no dialog is shown for it. Showing an equipment dialog
		/// ends the whole call.
		/// </summary>
		public void OfferSponsorship()
		{
			// foundCashOffer limits this call to one cash dialog, and foundEquipmentOffer to one equipment dialog.
			bool foundCashOffer = false;
			bool foundEquipmentOffer = false;
			// find career player
			string player = FindCareerPlayer();

			// Throws if the career player's name is missing from the manager.
			PlayerDescription playerDescription = PlayerDescriptionManager.Instance.List[player];
			foreach (string key in SponsorshipDescriptionManager.Instance.List.Keys)
			{
				// check if already sponsored
				int found = -1;
				// Linear search by Name, so a sponsor the player already holds is never offered
				// again.
				for (int j = 0; j < this.careerSponsorship.Count; j++)
				{
					if (this.careerSponsorship[j].Name == key)
					{
						found = j;
						break;
					}
				}
				if (found == -1)
				{
					float rating = 0.0f;
					if (SponsorshipDescriptionManager.Instance.List[key].Type == SponsorshipDescription.SponsorshipType.Batting)
					{
						rating = playerDescription.Timing / 100.0f;
					}
					else if (SponsorshipDescriptionManager.Instance.List[key].Type == SponsorshipDescription.SponsorshipType.Bowling)
					{
						rating = playerDescription.Skill / 100.0f;
					}
					else
					{
						rating = Math.Max(playerDescription.Timing, playerDescription.Skill) / 100.0f;
					}

					SponsorshipDescription description = SponsorshipDescriptionManager.Instance.List[key];
					float minSkill = description.MinSkill;
					float maxSkill = description.MaxSkill;
					// The roll 1 − count/4 gets smaller as sponsorships pile up: with 0 held it is
					// 1, with 2 held it is 0.5, and with 4 or more no cash offer is possible. Kept
					// offers add to the count during this loop, so later sponsors are less likely
					// to offer.
					if (rating >= minSkill && rating < maxSkill && r.NextDouble() < 1.0f - (this.careerSponsorship.Count / 4.0f))
					{
						Resources.Maths.MersenneTwister twister = Resources.Maths.Random.Rand;

						// Position of the rating inside the sponsor's band, from 0 up to just
						// under 1. For example, MinSkill 0.4, MaxSkill 0.8 and rating 0.6 give alpha
						// 0.5.
						float alpha = (rating - minSkill) / (maxSkill - minSkill);
						// Duration is interpolated across the band: MinDuration 6, MaxDuration 12
						// and alpha 0.5 give 9 months.
						int duration = (int)(description.MinDuration + (description.MaxDuration - description.MinDuration) * alpha);
						// The wage never drops below half of Amount: Amount 1000 with alpha 0.3
						// gives 500, and with alpha 0.8 gives 800.
						int wage = (int)(description.Amount * Math.Max(0.5f, alpha));
						// Added before the roll so the dialog's handlers can find it. The else
						// branch below takes it back out when no dialog is shown, including every
						// cash qualifier after the first dialog.
						this.careerSponsorship.Add(new CareerSponsorship()
						{
							Amount = wage,
							Duration = duration,
							Name = key,
							Start = new DateTime(calendarYear, calendarMonth, calendarDay)
						});

						if (twister.NextDouble() < alpha && !foundCashOffer)
						{
							foundCashOffer = true;
							this._done = false;
							// The quoted total is wage × duration times the nationality's currency
							// factor (element 1), prefixed by its element 0.
							GameStateDialog state = new GameStateDialog("NOTICE!", key + " would like to offer you a " + duration + " month sponsorship for a total of " + RegionalDescriptionManager.Instance.currency[playerDescription.Nationality][0] + Split((int)(wage * duration * (float)RegionalDescriptionManager.Instance.currency[playerDescription.Nationality][1])) + ". Do you accept?", new GameStateDialog.ProcessFunction(ProcessSponsor), new GameStateDialog.ProcessFunction(ProcessNone), false);
							state.Parent = this;

							state.fadedIn = true;
							global::Utility.Input.SDL.Clear();
							// modal is declared null first so the lambda can capture the variable
							// and remove its own registration later.
							Action modal = null;
							modal = Game.AddModal(() =>
							{
								// Each modal tick draws the dialog until _done is set. It then
								// removes the modal, pops the dialog only if it is still on top of
								// the state stack, and resets _done for the next dialog.
								if (this._done)
								{
									Game.RemoveModal(modal);
									if (this.State.Peek() == state)
										this.State.Pop();
									this._done = false;
									return;
								}
								global::Utility.Graphics.OpenGL.Init2D();
								if (!quickSim) global::Utility.Graphics.OpenGL.Clear();
								state.ProcessInput(1.0f); state.ProcessVisual(1.0f, 1.0f);
								if (this.Index == -1 && this.Child.Count == 0)
									global::Utility.Graphics.OpenGL.Update();
								global::Utility.Input.SDL.Update();
								global::Utility.Graphics.OpenGL.Stop2D();
							}, true);
						}
						else
						{
							this.careerSponsorship.RemoveAt(this.careerSponsorship.Count - 1);
						}
					}
					else if (rating >= minSkill * 0.8f && rating < maxSkill)
					{
						// it's a bat/pad/something else..
						int type = (int)(rnd.NextDouble() * 7);
						// amount falls between half the stat and the full stat, scaled to 0..1.
						// For example, Skill 60 gives 0.3 to 0.6. A bowling-based value under 0.1
						// is rerolled from Timing instead.
						float amount = 0.0f;
						if (playerDescription.BattingForm > playerDescription.BowlingForm)
						{
							amount = ((playerDescription.Timing / 100.0f) * 0.5f) + (float)rnd.NextDouble() * (playerDescription.Timing / 100.0f * 0.5f);
						}
						else
						{
							amount = ((playerDescription.Skill / 100.0f) * 0.5f) + (float)rnd.NextDouble() * (playerDescription.Skill / 100.0f * 0.5f);
							if (amount < 0.1f)
							{
								amount = ((playerDescription.Timing / 100.0f) * 0.5f) + (float)rnd.NextDouble() * (playerDescription.Timing / 100.0f * 0.5f);
							}
						}
						// Types 0–3 are the worn gear (bat, pads, gloves, helmet) and get a 0.3
						// bonus. The cap then keeps amount at 1.0 or below.
						if (type < 4)
							amount += 0.3f;
						amount = Math.Min(amount, 1.0f);
						// The tier index is (int)(amount × 3): 0.7 gives 2 and "Private
						// Collection", and only an amount of exactly 1.0 reaches index 3.
						string[] types = { "Special Edition", "Limit Edition", "Private Collection", "OAK" };
						EquipmentDescription eq = new EquipmentDescription();
						// Only the bat and spa messages read "a …". The rest use plural or mass
						// nouns with no article.
						string aPref = "a ";
						string append = "";
						switch (type)
						{
							case 0:
								eq.Type = EquipmentDescription.EQUIPMENT_TYPE.bat;
								eq.Name = description.Name + " " + types[(int)(amount * (types.Length - 1))] + " Bat";
								// The shown bonus is a quarter of amount as a whole percent:
								// amount 0.8 shows "+20%".
								append = " (+" + ((int)(amount * 0.25f * 100)) + "%)";
								break;
							case 1:
								eq.Type = EquipmentDescription.EQUIPMENT_TYPE.pad;
								eq.Name = description.Name + " " + types[(int)(amount * (types.Length - 1))] + " Pads";
								aPref = "";
								append = " (+" + ((int)(amount * 0.25f * 100)) + "%)";
								break;
							case 2:	
								eq.Type = EquipmentDescription.EQUIPMENT_TYPE.gloves;
								eq.Name = description.Name + " " + types[(int)(amount * (types.Length - 1))] + " Gloves";
								aPref = "";
								append = " (+" + ((int)(amount * 0.25f * 100)) + "%)";
								break;
							case 3:
								eq.Type = EquipmentDescription.EQUIPMENT_TYPE.helmet;
								eq.Name = description.Name + " " + types[(int)(amount * (types.Length - 1))] + " Helmet";
								aPref = "";
								append = " (+" + ((int)(amount * 0.25f * 100)) + "%)";
								break;
							case 4:
								eq.Type = EquipmentDescription.EQUIPMENT_TYPE.spa;
								eq.Name = description.Name + " " + types[(int)(amount * (types.Length - 1))] + " Spa Treatment";
								break;
							case 5:
								eq.Type = EquipmentDescription.EQUIPMENT_TYPE.biokineticist;
								eq.Name = description.Name + " " + types[(int)(amount * (types.Length - 1))] + " Biokinetics Sessions";
								aPref = "";
								break;
							case 6:
								eq.Type = EquipmentDescription.EQUIPMENT_TYPE.training;
								eq.Name = description.Name + " " + types[(int)(amount * (types.Length - 1))] + " Training Sessions";
								aPref = "";
								break;
						}
						eq.Modifier = amount;
						eq.Cost = -1;
						// The item is registered by type, then by name. The equipment file is
						// saved only when the name is new, and the entry stays registered even if
						// the offer is not shown or is declined.
						if (!EquipmentDescriptionManager.Instance.List.ContainsKey(eq.Type))
						{
							EquipmentDescriptionManager.Instance.List.Add(eq.Type, new Dictionary<string, EquipmentDescription>());
						}
						if (!EquipmentDescriptionManager.Instance.List[eq.Type].ContainsKey(eq.Name))
						{
							EquipmentDescriptionManager.Instance.List[eq.Type].Add(eq.Name, eq);
							EquipmentDescriptionManager.Instance.Save("equipment.bdb");
						}
						playerDescription.Equipment.Add(eq.Name);
						// In this branch rating can be below MinSkill, which makes alpha negative.
						// The roll below then never passes, and the item is removed.
						float alpha = (rating - minSkill) / (maxSkill - minSkill);

						if (rnd.NextDouble() < alpha && !foundEquipmentOffer)
						{
							foundEquipmentOffer = true;
							this._done = false;
							GameStateDialog state = new GameStateDialog("NOTICE!", key + " would like to offer you " + aPref + eq.Name + append, new GameStateDialog.ProcessFunction(ProcessSponsorEquipment), new GameStateDialog.ProcessFunction(ProcessNoneEquipment), false);
							state.Parent = this;


							state.fadedIn = true;
							global::Utility.Input.SDL.Clear();
							Action modal = null;
							modal = Game.AddModal(() =>
							{
								if (this._done)
								{
									Game.RemoveModal(modal);
									if (this.State.Peek() == state)
										this.State.Pop();
									this._done = false;
									return;
								}
								global::Utility.Graphics.OpenGL.Init2D();
								if (!quickSim) global::Utility.Graphics.OpenGL.Clear();
								state.ProcessInput(1.0f); state.ProcessVisual(1.0f, 1.0f);
								if (this.Index == -1 && this.Child.Count == 0)
									global::Utility.Graphics.OpenGL.Update();
								global::Utility.Input.SDL.Update();
								global::Utility.Graphics.OpenGL.Stop2D();
							}, true);
							// Returning here stops the scan, so no later sponsor is checked after
							// an equipment dialog appears.
							return;
						}
						playerDescription.Equipment.RemoveAt(playerDescription.Equipment.Count - 1);
					}
				}
			}
		}
		/// <summary>
		/// Works in four stages. It gets the career team's top-six bowling and batting averages
		/// (0..1), records the same averages per team (0..100), builds up to three offers for each
		/// eligible player, and moves players by leaving a regenerated clone in the old team. Other
		/// players move at once to a random offering team. The career player's move waits for the
		/// GameStateOffer modal, which applies the pending changes and calls callback.
		/// </summary>
		public void OfferHorizontalTransfer(Action callback)
		{
			Resources.Maths.MersenneTwister rand = Resources.Maths.Random.Rand;
			// find career player
			string player = FindCareerPlayer();

			PlayerDescription prefetchedDescription = PlayerDescriptionManager.Instance.List[player];
			List<PlayerDescription> toAdd = new List<PlayerDescription>();
			Dictionary<string, List<string>> toMove = new Dictionary<string, List<string>>();
			Dictionary<string, float[]> offers = new Dictionary<string, float[]>();

			float[] myOldValues = null;

			#region Old Teams
			// Keys are copied into an array because the non-career path adds clones to the player
			// list while this loop runs.
			string[] players = new string[PlayerDescriptionManager.Instance.List.Keys.Count];
			PlayerDescriptionManager.Instance.List.Keys.CopyTo(players, 0);

			Dictionary<string, float[]> teamAverages = new Dictionary<string, float[]>();

			string myTeam = FindPlayerTeam();
			List<int> bowlers = new List<int>();
			List<int> batters = new List<int>();
			// Only players with an original stat above 39 count toward a team's bowling or batting
			// strength.
			for (int j = 0; j < TeamManager.Instance.TeamList[myTeam].Squad.Count; j++)
			{
				if (PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[myTeam].Squad[j]].OriginalSkill > 39)
				{
					bowlers.Add(j);
				}
				if (PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[myTeam].Squad[j]].OriginalTiming > 39)
				{
					batters.Add(j);
				}
			}
			// Exchange sort, descending, over squad indexes, so the cap below keeps the six
			// strongest.
			for (int a = 0; a < bowlers.Count; a++)
			{
				for (int b = a + 1; b < bowlers.Count; b++)
				{
					if (PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[myTeam].Squad[bowlers[b]]].OriginalSkill > PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[myTeam].Squad[bowlers[a]]].OriginalSkill)
					{
						int tmp = bowlers[a];
						bowlers[a] = bowlers[b];
						bowlers[b] = tmp;
					}
				}
			}
			for (int a = 0; a < batters.Count; a++)
			{
				for (int b = a + 1; b < batters.Count; b++)
				{
					if (PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[myTeam].Squad[batters[b]]].OriginalTiming > PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[myTeam].Squad[batters[a]]].OriginalTiming)
					{
						int tmp = batters[a];
						batters[a] = batters[b];
						batters[b] = tmp;
					}
				}
			}
			while (bowlers.Count > 6)
			{
				bowlers.RemoveAt(6);
			}
			while (batters.Count > 6)
			{
				batters.RemoveAt(6);
			}
			float battingAverage = 0;
			float bowlingAverage = 0;
			for (int x = 0; x < bowlers.Count; x++)
			{
				bowlingAverage += PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[myTeam].Squad[bowlers[x]]].OriginalSkill;
			}
			for (int x = 0; x < batters.Count; x++)
			{
				battingAverage += PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[myTeam].Squad[batters[x]]].OriginalTiming;
			}
			// The player's own team averages are scaled to 0..1. teamAverages below keeps the 0..100
			// scale.
			bowlingAverage /= (float)(bowlers.Count);
			battingAverage /= (float)(batters.Count);

			bowlingAverage /= 100.0f;
			battingAverage /= 100.0f;
			// Layout is {bowling, batting, mean of the two, salary at the current team}, the same
			// as each offer entry.
			myOldValues = new float[] { bowlingAverage, battingAverage, (bowlingAverage + battingAverage) / 2.0f, prefetchedDescription.Salary(myTeam) };
			foreach (string teamName in TeamManager.Instance.TeamList.Keys)
			{
				List<int> teamBowlers = new List<int>();
				List<int> teamBatters = new List<int>();
				for (int j = 0; j < TeamManager.Instance.TeamList[teamName].Squad.Count; j++)
				{
					if (PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[teamName].Squad[j]].OriginalSkill > 39)
					{
						teamBowlers.Add(j);
					}
					if (PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[teamName].Squad[j]].OriginalTiming > 39)
					{
						teamBatters.Add(j);
					}
				}
				for (int a = 0; a < teamBowlers.Count; a++)
				{
					for (int b = a + 1; b < teamBowlers.Count; b++)
					{
						if (PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[teamName].Squad[teamBowlers[b]]].OriginalSkill > PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[teamName].Squad[teamBowlers[a]]].OriginalSkill)
						{
							int tmp = teamBowlers[a];
							teamBowlers[a] = teamBowlers[b];
							teamBowlers[b] = tmp;
						}
					}
				}
				for (int a = 0; a < teamBatters.Count; a++)
				{
					for (int b = a + 1; b < teamBatters.Count; b++)
					{
						if (PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[teamName].Squad[teamBatters[b]]].OriginalTiming > PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[teamName].Squad[teamBatters[a]]].OriginalTiming)
						{
							int tmp = teamBatters[a];
							teamBatters[a] = teamBatters[b];
							teamBatters[b] = tmp;
						}
					}
				}
				while (teamBowlers.Count > 6)
				{
					teamBowlers.RemoveAt(6);
				}
				while (teamBatters.Count > 6)
				{
					teamBatters.RemoveAt(6);
				}
				float teamBattingAverage = 0;
				float teamBowlingAverage = 0;
				for (int x = 0; x < teamBowlers.Count; x++)
				{
					teamBowlingAverage += PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[teamName].Squad[teamBowlers[x]]].OriginalSkill;
				}
				for (int x = 0; x < teamBatters.Count; x++)
				{
					teamBattingAverage += PlayerDescriptionManager.Instance.List[TeamManager.Instance.TeamList[teamName].Squad[teamBatters[x]]].OriginalTiming;
				}
				// A team with no qualifying players keeps an average of 0, so any player with a
				// positive original stat beats it.
				if (teamBowlers.Count > 0)
					teamBowlingAverage /= (float)(teamBowlers.Count);
				if (teamBatters.Count > 0)

					teamBattingAverage /= (float)(teamBatters.Count);
				teamAverages.Add(teamName, new float[] { teamBowlingAverage, teamBattingAverage });
			}
			#endregion
			foreach (string playerName in players)
			{
				bool isPlayer;
				string currentTeam;

				if (PlayerDescriptionManager.Instance.List.ContainsKey(playerName))
				{
					isPlayer = player == playerName;

					currentTeam = TeamManager.Instance.FindTeam(playerName);

					// Players with no team, or on a team whose name contains "net_", get no
					// offers.
					if (currentTeam != null && currentTeam.IndexOf("net_") == -1)
					{
						// Offers are rebuilt for each player. prefetchedDescription is reused here
						// for the player being checked.
						offers = new Dictionary<string, float[]>();
						prefetchedDescription = PlayerDescriptionManager.Instance.List[playerName];

						#region New Teams
						foreach (string teamName in TeamManager.Instance.TeamList.Keys)
						{
							if (teamName != currentTeam && TeamManager.Instance.TeamList[teamName].Type != Team.TeamType.International)
							{
								float teamBowlingAverage = teamAverages[teamName][0];
								float teamBattingAverage = teamAverages[teamName][1];

								// A team is only interested if the player beats its batting or its
								// bowling average.
								if (prefetchedDescription.OriginalTiming > teamBattingAverage || prefetchedDescription.OriginalSkill > teamBowlingAverage)
								{
									// The chance is Popularity divided by the team's mean average
									// in 0..1, then halved. Popularity 0.3 against averages 50 and
									// 70 gives 0.3 / 0.6 / 2 = 0.25.
									if (rand.NextDouble() < (prefetchedDescription.Popularity / ((teamBowlingAverage / 100.0f + teamBattingAverage / 100.0f) / 2.0f)) / 2.0f)
									{
										offers.Add(teamName, new float[] { teamBowlingAverage, teamBattingAverage, (teamBowlingAverage + teamBattingAverage) / 2.0f, prefetchedDescription.Salary(teamName) });
									}
								}
							}
						}
						#endregion
						if (offers.Count > 0)
						{
							NOPLn(playerName + " : " + TeamManager.Instance.FindTeam(playerName));
							List<string> names = new List<string>();
							List<int> offerOrder = new List<int>();
							foreach (string s in offers.Keys)
							{
								offerOrder.Add(offerOrder.Count);
								names.Add(s);
							}
							// Sorts offer indexes by mean average (element 2), strongest team
							// first. The list is then cut to four, and the top three go to the
							// dialog.
							for (int a = 0; a < offerOrder.Count; a++)
							{
								for (int b = a + 1; b < offerOrder.Count; b++)
								{
									if (offers[names[offerOrder[b]]][2] > offers[names[offerOrder[a]]][2])
									{
										int tmp = offerOrder[a];
										offerOrder[a] = offerOrder[b];
										offerOrder[b] = tmp;
									}
								}
							}
							int cutoff = 4;
							while (offerOrder.Count > cutoff)
							{
								offerOrder.RemoveAt(cutoff);
							}
							Dictionary<string, float[]> passState = new Dictionary<string, float[]>();
							for (int x = 0; x < Math.Min(3, offerOrder.Count); x++)
							{
								passState.Add(names[offerOrder[x]], offers[names[offerOrder[x]]]);
							}

							GameStateOffer state = new GameStateOffer(passState, myOldValues);
							state.Parent = this;

							if (isPlayer)
							{
								// Chained callbacks: the current state swipes in, the offer state
								// swipes out, and only then is the waiting modal registered.
								State.Peek().ModalSwipeIn(() =>
								{
									state.ModalSwipeOut(() =>
									{
										Action modal = null;
										modal = Game.AddModal(() =>
										{
											// The modal keeps drawing until the dialog sets
											// Action, and it treats any value other than -1 as
											// finished.
											if (state.Action != -1)
											{
												// Action 1 means a team was accepted. The player is
												// copied by serializing and deserializing, and the
												// regenerated clone takes the vacated place under
												// its own Name. The real player joins
												// state.Selected.
												if (state.Action == 1)
												{
													string serial = Resources.Marshalling.Marshal.Serialize(PlayerDescriptionManager.Instance.List[playerName]);
													PlayerDescription clone = (PlayerDescription)Resources.Marshalling.Marshal.Deserialize(serial, "PlayerDescription");
													clone.Regenerate(playerName);
													TeamManager.Instance.TeamList[currentTeam].Players.Remove(playerName);
													TeamManager.Instance.TeamList[currentTeam].Squad.Remove(playerName);
													toAdd.Add(clone);
													if (!toMove.ContainsKey(currentTeam))
														toMove.Add(currentTeam, new List<string>());
													if (!toMove.ContainsKey(state.Selected))
														toMove.Add(state.Selected, new List<string>());
													// These moves are queued in toMove. They take effect
													// in the replay below together with every move
													// queued by other players earlier in the loop.
													toMove[currentTeam].Add(clone.Name);
													toMove[state.Selected].Add(playerName);
													PlayerDescriptionManager.Instance.List[playerName].Popularity *= 0.9f;
													PlayerDescriptionManager.Instance.List[playerName].History.Add(state.Selected);
													PlayerDescriptionManager.Instance.List[playerName].Relationship = new Dictionary<string, int>();
												}
												// toAdd and toMove are never cleared, so every
												// earlier entry is replayed. The ContainsKey check
												// stops clones being added twice, and
												// CleanTeamStructures removes the duplicate roster
												// names the replay creates.
												foreach (PlayerDescription pd in toAdd)
												{
													if (!PlayerDescriptionManager.Instance.List.ContainsKey(pd.Name))
														PlayerDescriptionManager.Instance.List.Add(pd.Name, pd);
												}
												foreach (string s in toMove.Keys)
												{
													foreach (string p in toMove[s])
													{
														TeamManager.Instance.TeamList[s].Players.Add(p);
														TeamManager.Instance.TeamList[s].Squad.Add(p);
													}

												}
												// Replaced with a new dictionary after players
												// change team.
												cachedPlayerTeamList = new Dictionary<string, string>();
												CleanTeamStructures();
												if (state.Action == 1)
												{
													if (isPlayer)
													{
														global::Utility.Input.SDL.Clear();

														Game.AddToast("Welcome, kid! We've heard good things about you..", null, null, "texture://./textures/coach_happy.png");
													}
												}
												// Runs only after the dialog resolves. The modal
												// then removes itself and pops the offer state if it
												// is still on top.
												callback();
												Game.RemoveModal(modal);
												if (State.Peek() == state)
													State.Pop();
												return;
											}
											global::Utility.Graphics.OpenGL.Init2D();
											if (!quickSim) global::Utility.Graphics.OpenGL.Clear();
											try
											{
												state.ProcessInput(1.0f); state.ProcessVisual(1.0f, 1.0f);
											}
											catch (Exception e) { NOPLn(e.StackTrace); }
											if (Index == -1 && Child.Count == 0)
												global::Utility.Graphics.OpenGL.Update();
											global::Utility.Input.SDL.Update();
											global::Utility.Graphics.OpenGL.Stop2D();
										}, false);
									}, "swipe");
								}, "swipe");
							}
							else
							{
								// Other players always accept, and they choose from all offering
								// teams, not just the three strongest.
								state.Action = 1;
								// Sign random
								List<string> offerTeams = new List<string>();
								foreach (string s in offers.Keys)
								{
									offerTeams.Add(s);
								}
								// Same transfer as the accepted dialog path, except Relationship
								// is not reset. The pending lists are replayed at once, so the
								// changes take effect during the loop.
								state.Selected = offerTeams[rand.Next() % offerTeams.Count];
								{
									string serial = Resources.Marshalling.Marshal.Serialize(PlayerDescriptionManager.Instance.List[playerName]);
									PlayerDescription clone = (PlayerDescription)Resources.Marshalling.Marshal.Deserialize(serial, "PlayerDescription");
									clone.Regenerate(playerName);
									TeamManager.Instance.TeamList[currentTeam].Players.Remove(playerName);
									TeamManager.Instance.TeamList[currentTeam].Squad.Remove(playerName);
									toAdd.Add(clone);
									if (!toMove.ContainsKey(currentTeam))
										toMove.Add(currentTeam, new List<string>());
									if (!toMove.ContainsKey(state.Selected))
										toMove.Add(state.Selected, new List<string>());
									toMove[currentTeam].Add(clone.Name);
									toMove[state.Selected].Add(playerName);
									PlayerDescriptionManager.Instance.List[playerName].Popularity *= 0.9f;
									PlayerDescriptionManager.Instance.List[playerName].History.Add(state.Selected);
									foreach (PlayerDescription pd in toAdd)
									{
										if (!PlayerDescriptionManager.Instance.List.ContainsKey(pd.Name))
											PlayerDescriptionManager.Instance.List.Add(pd.Name, pd);
									}
									foreach (string s in toMove.Keys)
									{
										foreach (string p in toMove[s])
										{
											TeamManager.Instance.TeamList[s].Players.Add(p);
											TeamManager.Instance.TeamList[s].Squad.Add(p);
										}
									}
								}
							}
						}
					}
				}
			}
			// Reached as soon as the loop ends, whether or not a career-player modal is still
			// waiting.
			callback();
			CleanTeamStructures();
		}
		/// <summary>
		/// A deterministic value built from the career player's name: each character multiplies the
		/// running value modulo 32767. "Ab" gives 65, then 65 × 98 = 6370. An empty name gives 1.
		/// </summary>
		public int GetSeed
		{
			get
			{
				string p =  FindCareerPlayer();
				int seed = 1;
				for(int x=0;x<p.Length;x++)
				{
					// The running value stays below 32767 and a char below 65536, so the int
					// product stays under int.MaxValue. A product divisible by 32767 leaves 0 for
					// the rest of the loop.
					seed = (seed * p[x] % (short.MaxValue));
				}
				return seed;
			}
		}
		/// <summary>
		/// Keeps the first occurrence of each name in every team's Players and Squad lists and
		/// removes later copies. The two lists are cleaned independently.
		/// </summary>
		public void CleanTeamStructures()
		{
			// clean up any duplicates
			foreach (string key in TeamManager.Instance.TeamList.Keys)
			{
				Team t = TeamManager.Instance.TeamList[key];
				// Walking backwards means RemoveAt(r) only shifts entries already checked. The
				// inner loop compares against earlier entries only, so the first copy is kept.
				for (int r = t.Players.Count - 1; r >= 0; r--)
					for (int s = 0; s < r; s++)
						if (t.Players[r] == t.Players[s])
						{
							t.Players.RemoveAt(r);
							break;
						}
				for (int r = t.Squad.Count - 1; r >= 0; r--)
					for (int s = 0; s < r; s++)
						if (t.Squad[r] == t.Squad[s])
						{
							t.Squad.RemoveAt(r);
							break;
						}
			}
		}
	}
}
