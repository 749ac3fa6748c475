/*
 * Models a set of three stumps and two bails that scatter when their animation becomes "broken".
 * Each piece keeps its own lists: offset, rotation, velocity and spin for the stumps, and the
 * "b"-prefixed lists for the bails. A null list means "not built yet", and Render fills it with
 * the resting layout. The Animation setter gives the pieces velocities and spins taken from the
 * ball. Render then moves them a step each frame, draws the cached "stump" and "bail" models, and
 * stores the stump matrices that GetBoundingBox reads. AddReplay records snapshots and the
 * SetReplay overloads restore deep copies. Two text formats, comma-separated and line-based, save
 * and reload the state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using Cricket.Resources.Maths;
using Cricket.Utility.Maths;
using Cricket.Main.Physics;
using Cricket.Utility;
using Utility.Input;

namespace Cricket.Main.GameObject
{
	[Serializable]
	public class Stumps : GameObject
	{
		public enum PlayerRole
		{
			Fielder, Keeper, Batsman, Bowler
		}

		/// <summary>
		/// Only the State setter also runs SwitchAnimation. Deserialize and the SetReplay overloads
		/// assign this field directly, so animation and frame stay as they are.
		/// </summary>
		protected StumpState state;
		/// <summary>
		/// Scales the stump mesh along Z in the constructor, where the default is 10. It also lifts
		/// the bails' starting Z to abt.Z + h. The cached stump model keeps the value h had when
		/// the model was first built.
		/// </summary>
		protected int h = 10;
		/// <summary>
		/// Spaces the stumps along X: stump i rests at abt.X + border * i. It is also the
		/// half-width of each stump's X window in the hit test of the Animation setter.
		/// </summary>
		protected float border = 2.75f;
		/// <summary>
		/// Three floats that Reset zeroes in place and that both comma-format methods write and
		/// read as the last three values.
		/// </summary>
		private float[] dir = new float[3];
		/// <summary>
		/// The per-stump lists are indexed 0 to 2 in X order. Render reads indexes 0 to 2 of offset
		/// and rotation. Once velocity or spin is set, velocity needs at least as many entries as
		/// rvelocity.
		/// </summary>
		public List<Vector3D> offset;
		public List<Vector3D> rotation;
		public List<Vector3D> rvelocity;
		public List<Vector3D> velocity;
		/// <summary>
		/// The bail lists are indexed 0 and 1. Render draws both bails, so brotation and boffset
		/// need two entries once they are non-null.
		/// </summary>
		public List<Vector3D> brotation;
		public List<Vector3D> boffset;
		public List<Vector3D> bvelocity;
		public List<Vector3D> brvelocity;
		/// <summary>
		/// Holds the X and Y velocity that Render copies into a stump's velocity once that stump
		/// has tipped to ±π/2 about X. The Animation setter sets it for a "broken" hit and zeroes
		/// it for any other value in 3D mode.
		/// </summary>
		public Vector3D cv = new Vector3D();
		/// <summary>
		/// Holds one 16-float matrix per stump, copied from Render3D. It stays empty until the
		/// first 3D Render, and GetBoundingBox and the ground check in Render read it.
		/// </summary>
		public List<float[]> matrix = new List<float[]>();
		[NonSerialized]
		public GameInstance Instance;

		/// <summary>
		/// Reads the format written by Serialize(): h, border and state, then eight counted lists
		/// in a fixed order, then the three dir values. Each list entry is either the single token
		/// "A" or three floats. An "A" token only moves the cursor and adds nothing, so the rebuilt
		/// list has fewer items than its count. Invalid numbers or too few tokens raise exceptions
		/// from the parsers or the array.
		/// </summary>
		public void Deserialize(string data)
		{
			// Serialize formats every float with the invariant culture, so no number holds a comma
			// and a plain comma split gives whole values.
			string[] tokens = data.Split(',');
			// This single cursor runs through every field. The reads must follow Serialize's order
			// exactly.
			int next = 0;
			h = int.Parse(tokens[next++]);
			border = float.Parse(tokens[next++], CultureInfo.InvariantCulture);
			state = (StumpState)int.Parse(tokens[next++]);
			// Reset() clears every list first, so a count of zero leaves it null; only a positive
			// count creates it.
			Reset();
			int listCount = int.Parse(tokens[next++]);
			if (listCount > 0)
			{
				offset = new List<Vector3D>();
			}
			for (int i = 0; i < listCount; i++)
			{
				if (tokens[next] == "A")
				{
					next++;
				}
				else
				{
					// C# evaluates the arguments from left to right, so the three next++ reads
					// take X, Y and Z in the order they were written.
					offset.Add(new Vector3D(float.Parse(tokens[next++], CultureInfo.InvariantCulture), float.Parse(tokens[next++], CultureInfo.InvariantCulture), float.Parse(tokens[next++], CultureInfo.InvariantCulture)));
				}
			}
			listCount = int.Parse(tokens[next++]);
			if (listCount > 0)
			{
				rotation =  new List<Vector3D>();
			}
			for (int i = 0; i < listCount; i++)
			{
				if (tokens[next] == "A")
				{
					next++;
				}
				else
				{
					rotation.Add(new Vector3D(float.Parse(tokens[next++], CultureInfo.InvariantCulture), float.Parse(tokens[next++], CultureInfo.InvariantCulture), float.Parse(tokens[next++], CultureInfo.InvariantCulture)));
				}
			}
			listCount = int.Parse(tokens[next++]);
			if (listCount > 0)
			{
				rvelocity =  new List<Vector3D>();
			}
			for (int i = 0; i < listCount; i++)
			{
				if (tokens[next] == "A")
				{
					next++;
				}
				else
				{
					rvelocity.Add(new Vector3D(float.Parse(tokens[next++], CultureInfo.InvariantCulture), float.Parse(tokens[next++], CultureInfo.InvariantCulture), float.Parse(tokens[next++], CultureInfo.InvariantCulture)));
				}
			}
			listCount = int.Parse(tokens[next++]);
			if (listCount > 0)
			{
				velocity =  new List<Vector3D>();
			}
			for (int i = 0; i < listCount; i++)
			{
				if (tokens[next] == "A")
				{
					next++;
				}
				else
				{
					velocity.Add(new Vector3D(float.Parse(tokens[next++], CultureInfo.InvariantCulture), float.Parse(tokens[next++], CultureInfo.InvariantCulture), float.Parse(tokens[next++], CultureInfo.InvariantCulture)));
				}
			}
			listCount = int.Parse(tokens[next++]);
			if (listCount > 0)
			{
				brotation =  new List<Vector3D>();
			}
			for (int i = 0; i < listCount; i++)
			{
				if (tokens[next] == "A")
				{
					next++;
				}
				else
				{
					brotation.Add(new Vector3D(float.Parse(tokens[next++], CultureInfo.InvariantCulture), float.Parse(tokens[next++], CultureInfo.InvariantCulture), float.Parse(tokens[next++], CultureInfo.InvariantCulture)));
				}
			}
			listCount = int.Parse(tokens[next++]);
			if (listCount > 0)
			{
				boffset =  new List<Vector3D>();
			}
			for (int i = 0; i < listCount; i++)
			{
				if (tokens[next] == "A")
				{
					next++;
				}
				else
				{
					boffset.Add(new Vector3D(float.Parse(tokens[next++], CultureInfo.InvariantCulture), float.Parse(tokens[next++], CultureInfo.InvariantCulture), float.Parse(tokens[next++], CultureInfo.InvariantCulture)));
				}
			}
			listCount = int.Parse(tokens[next++]);
			if (listCount > 0)
			{
				bvelocity =  new List<Vector3D>();
			}
			for (int i = 0; i < listCount; i++)
			{
				if (tokens[next] == "A")
				{
					next++;
				}
				else
				{
					bvelocity.Add(new Vector3D(float.Parse(tokens[next++], CultureInfo.InvariantCulture), float.Parse(tokens[next++], CultureInfo.InvariantCulture), float.Parse(tokens[next++], CultureInfo.InvariantCulture)));
				}
			}
			listCount = int.Parse(tokens[next++]);
			if (listCount > 0)
			{
				brvelocity =  new List<Vector3D>();
			}
			for (int i = 0; i < listCount; i++)
			{
				if (tokens[next] == "A")
				{
					next++;
				}
				else
				{
					brvelocity.Add(new Vector3D(float.Parse(tokens[next++], CultureInfo.InvariantCulture), float.Parse(tokens[next++], CultureInfo.InvariantCulture), float.Parse(tokens[next++], CultureInfo.InvariantCulture)));
				}
			}
			// These are the last three tokens. Serialize adds no trailing comma, so Split leaves
			// no empty token after them.
			dir = new float[] {float.Parse(tokens[next++], CultureInfo.InvariantCulture), float.Parse(tokens[next++], CultureInfo.InvariantCulture), float.Parse(tokens[next++], CultureInfo.InvariantCulture)};
		}

		/// <summary>
		/// Builds the comma format that Deserialize(string) reads. Example: with every list null
		/// and dir zeroed, the result is "10,2.75,0" followed by eleven ",0" parts (eight empty
		/// list counts and three dir zeros).
		/// </summary>
		public string Serialize()
		{
			string data = "";
			data += h.ToString() + "," + border.ToString(CultureInfo.InvariantCulture) + "," + ((int)state).ToString() + ",";
			// A null list is written with a count of 0. Deserialize leaves a list null when its
			// count is 0, so a null list and an empty list both read back as null.
			data += (offset!=null?offset.Count:0).ToString() + ",";
			for (int i = 0; offset != null && i < offset.Count; i++)
			{
				// A null element becomes "A", and every element ends with a comma, so the next
				// count always follows a separator.
				data += (offset[i] != null ? offset[i].X.ToString(CultureInfo.InvariantCulture) + "," + offset[i].Y.ToString(CultureInfo.InvariantCulture) + "," + offset[i].Z.ToString(CultureInfo.InvariantCulture) : "A") + ",";
			}
			data += (rotation != null ? rotation.Count : 0).ToString() + ",";
			for (int i = 0; rotation != null && i < rotation.Count; i++)
			{
				data += (rotation[i] != null ? rotation[i].X.ToString(CultureInfo.InvariantCulture) + "," + rotation[i].Y.ToString(CultureInfo.InvariantCulture) + "," + rotation[i].Z.ToString(CultureInfo.InvariantCulture) : "A") + ",";
			}
			data += (rvelocity != null ? rvelocity.Count : 0).ToString() + ",";
			for (int i = 0; rvelocity != null && i < rvelocity.Count; i++)
			{
				data += (rvelocity[i] != null ? rvelocity[i].X.ToString(CultureInfo.InvariantCulture) + "," + rvelocity[i].Y.ToString(CultureInfo.InvariantCulture) + "," + rvelocity[i].Z.ToString(CultureInfo.InvariantCulture) : "A") + ",";
			}
			data += (velocity != null ? velocity.Count : 0).ToString() + ",";
			for (int i = 0; velocity != null && i < velocity.Count; i++)
			{
				data += (velocity[i] != null ? velocity[i].X.ToString(CultureInfo.InvariantCulture) + "," + velocity[i].Y.ToString(CultureInfo.InvariantCulture) + "," + velocity[i].Z.ToString(CultureInfo.InvariantCulture) : "A") + ",";
			}
			data += (brotation != null ? brotation.Count : 0).ToString() + ",";
			for (int i = 0; brotation != null && i < brotation.Count; i++)
			{
				data += (brotation[i]!=null?brotation[i].X.ToString(CultureInfo.InvariantCulture) + "," + brotation[i].Y.ToString(CultureInfo.InvariantCulture) + "," + brotation[i].Z.ToString(CultureInfo.InvariantCulture):"A") + ",";
			}
			data += (boffset != null ? boffset.Count : 0).ToString() + ",";
			for (int i = 0; boffset != null && i < boffset.Count; i++)
			{
				data += (boffset[i] != null ? boffset[i].X.ToString(CultureInfo.InvariantCulture) + "," + boffset[i].Y.ToString(CultureInfo.InvariantCulture) + "," + boffset[i].Z.ToString(CultureInfo.InvariantCulture) : "A") + ",";
			}
			data += (bvelocity != null ? bvelocity.Count : 0).ToString() + ",";
			for (int i = 0; bvelocity != null && i < bvelocity.Count; i++)
			{
				data += (bvelocity[i] != null ? bvelocity[i].X.ToString(CultureInfo.InvariantCulture) + "," + bvelocity[i].Y.ToString(CultureInfo.InvariantCulture) + "," + bvelocity[i].Z.ToString(CultureInfo.InvariantCulture) : "A") + ",";
			}
			data += (brvelocity != null ? brvelocity.Count : 0).ToString() + ",";
			for (int i = 0; brvelocity != null && i < brvelocity.Count; i++)
			{
				data += (brvelocity[i] != null ? brvelocity[i].X.ToString(CultureInfo.InvariantCulture) + "," + brvelocity[i].Y.ToString(CultureInfo.InvariantCulture) + "," + brvelocity[i].Z.ToString(CultureInfo.InvariantCulture) : "A") + ",";
			}
			data += dir[0].ToString(CultureInfo.InvariantCulture) + "," + dir[1].ToString(CultureInfo.InvariantCulture) + "," + dir[2].ToString(CultureInfo.InvariantCulture);
			return data;
		}

		/// <summary>
		/// Restores the recorded frame at or before a fractional index. The index is truncated,
		/// lowered to the last valid slot, then moved back past null placeholders to the nearest
		/// real snapshot. Only that snapshot is applied. With no records and an index of 0 or more,
		/// the range guard makes the call do nothing.
		/// </summary>
		public void SetReplay(float index)
		{
			int t = (int)index;
			// Example: with 5 records and index 7.6, t starts at 7 and drops to 4. With index 2.3,
			// t stays 2.
			for (; t > 0 && t > replay.Count - 1; t--)
			{
			}
			float u = 1 - (index - t);
			int tp = (t < replay.Count - 1) ? (t + 1) : t;
			// AddReplay stores null for unchanged ticks, so this walks back to the snapshot those
			// ticks repeat. The first record AddReplay stores is never null, so index 0 stops the
			// walk.
			for (; t > 0 && replay[t] == null; t--)
			{
			}
			for (; tp > t && replay[tp] == null; tp--)
			{
			}
			if (t >= 0 && tp >= 0 && t <= replay.Count - 1 && tp <= replay.Count - 1)
			{
				// Each vector and list is copied so that later motion in Render does not change
				// the stored snapshot. Snapshots never restore matrix, cv or dir, so those keep
				// their live values.
				previousPosition = (replay[t].PreviousPosition != null) ? replay[t].PreviousPosition.Copy() : null;
				abt = replay[t].Position.Copy();
				animation = replay[t].Animation;
				frame = replay[t].Frame;
				state = (replay[t] as StumpsReplay).state;
				// A null list in the snapshot sets the field to null, and the next Render rebuilds
				// the resting layout from the restored abt.
				if ((replay[t] as StumpsReplay).offset != null)
				{
					offset = new List<Vector3D>();
					for (int i = 0; i < (replay[t] as StumpsReplay).offset.Count; i++)
					{
						offset.Add((replay[t] as StumpsReplay).offset[i].Copy());
					}
				}
				else
				{
					offset = null;
				}
				if ((replay[t] as StumpsReplay).rotation != null)
				{
					rotation = new List<Vector3D>();
					for (int i = 0; i < (replay[t] as StumpsReplay).rotation.Count; i++)
					{
						rotation.Add((replay[t] as StumpsReplay).rotation[i].Copy());
					}
				}
				else
				{
					rotation = null;
				}
				if ((replay[t] as StumpsReplay).rvelocity != null)
				{
					rvelocity = new List<Vector3D>();
					for (int i = 0; i < (replay[t] as StumpsReplay).rvelocity.Count; i++)
					{
						rvelocity.Add((replay[t] as StumpsReplay).rvelocity[i].Copy());
					}
				}
				else
				{
					rvelocity = null;
				}
				if ((replay[t] as StumpsReplay).velocity != null)
				{
					velocity = new List<Vector3D>();
					for (int i = 0; i < (replay[t] as StumpsReplay).velocity.Count; i++)
					{
						velocity.Add((replay[t] as StumpsReplay).velocity[i].Copy());
					}
				}
				else
				{
					velocity = null;
				}
				if ((replay[t] as StumpsReplay).brotation != null)
				{
					brotation = new List<Vector3D>();
					for (int i = 0; i < (replay[t] as StumpsReplay).brotation.Count; i++)
					{
						brotation.Add((replay[t] as StumpsReplay).brotation[i].Copy());
					}
				}
				else
				{
					brotation = null;
				}
				if ((replay[t] as StumpsReplay).boffset != null)
				{
					boffset = new List<Vector3D>();
					for (int i = 0; i < (replay[t] as StumpsReplay).boffset.Count; i++)
					{
						boffset.Add((replay[t] as StumpsReplay).boffset[i].Copy());
					}
				}
				else
				{
					boffset = null;
				}
				if ((replay[t] as StumpsReplay).bvelocity != null)
				{
					bvelocity = new List<Vector3D>();
					for (int i = 0; i < (replay[t] as StumpsReplay).bvelocity.Count; i++)
					{
						bvelocity.Add((replay[t] as StumpsReplay).bvelocity[i].Copy());
					}
				}
				else
				{
					bvelocity = null;
				}
				if ((replay[t] as StumpsReplay).brvelocity != null)
				{
					brvelocity = new List<Vector3D>();
					for (int i = 0; i < (replay[t] as StumpsReplay).brvelocity.Count; i++)
					{
						brvelocity.Add((replay[t] as StumpsReplay).brvelocity[i].Copy());
					}
				}
				else
				{
					brvelocity = null;
				}
			}
		}

		/// <summary>
		/// Restores exactly the record at index, with no clamping and no skipping of nulls. Unlike
		/// the float overload, it needs the index to hold a real snapshot, not one of AddReplay's
		/// null placeholders.
		/// </summary>
		public override void SetReplay(int index)
		{
			previousPosition = (replay[index].PreviousPosition != null) ? replay[index].PreviousPosition.Copy() : null;
			abt = replay[index].Position.Copy();
			animation = replay[index].Animation;
			frame = replay[index].Frame;
			state = (replay[index] as StumpsReplay).state;
			if ((replay[index] as StumpsReplay).offset != null)
			{
				offset = new List<Vector3D>();
				for (int i = 0; i < (replay[index] as StumpsReplay).offset.Count; i++)
				{
					offset.Add((replay[index] as StumpsReplay).offset[i].Copy());
				}
			}
			else
			{
				offset = null;
			}
			if ((replay[index] as StumpsReplay).rotation != null)
			{
				rotation = new List<Vector3D>();
				for (int i = 0; i < (replay[index] as StumpsReplay).rotation.Count; i++)
				{
					rotation.Add((replay[index] as StumpsReplay).rotation[i].Copy());
				}
			}
			else
			{
				rotation = null;
			}
			if ((replay[index] as StumpsReplay).rvelocity != null)
			{
				rvelocity = new List<Vector3D>();
				for (int i = 0; i < (replay[index] as StumpsReplay).rvelocity.Count; i++)
				{
					rvelocity.Add((replay[index] as StumpsReplay).rvelocity[i].Copy());
				}
			}
			else
			{
				rvelocity = null;
			}
			if ((replay[index] as StumpsReplay).velocity != null)
			{
				velocity = new List<Vector3D>();
				for (int i = 0; i < (replay[index] as StumpsReplay).velocity.Count; i++)
				{
					velocity.Add((replay[index] as StumpsReplay).velocity[i].Copy());
				}
			}
			else
			{
				velocity = null;
			}
			if ((replay[index] as StumpsReplay).brotation != null)
			{
				brotation = new List<Vector3D>();
				for (int i = 0; i < (replay[index] as StumpsReplay).brotation.Count; i++)
				{
					brotation.Add((replay[index] as StumpsReplay).brotation[i].Copy());
				}
			}
			else
			{
				brotation = null;
			}
			if ((replay[index] as StumpsReplay).boffset != null)
			{
				boffset = new List<Vector3D>();
				for (int i = 0; i < (replay[index] as StumpsReplay).boffset.Count; i++)
				{
					boffset.Add((replay[index] as StumpsReplay).boffset[i].Copy());
				}
			}
			else
			{
				boffset = null;
			}
			if ((replay[index] as StumpsReplay).bvelocity != null)
			{
				bvelocity = new List < Vector3D>();
				for (int i = 0; i < (replay[index] as StumpsReplay).bvelocity.Count; i++)
				{
					bvelocity.Add((replay[index] as StumpsReplay).bvelocity[i].Copy());
				}
			}
			else
			{
				bvelocity = null;
			}
			if ((replay[index] as StumpsReplay).brvelocity != null)
			{
				brvelocity = new List < Vector3D>();
				for (int i = 0; i < (replay[index] as StumpsReplay).brvelocity.Count; i++)
				{
					brvelocity.Add((replay[index] as StumpsReplay).brvelocity[i].Copy());
				}
			}
			else
			{
				brvelocity = null;
			}
		}

		/// <summary>
		/// Restores from a record passed in. The record has to be a StumpsReplay, because each `as`
		/// cast gives null for any other type.
		/// </summary>
		public override void SetReplay(GameObjectReplay r)
		{
			previousPosition = (r.PreviousPosition != null) ? r.PreviousPosition.Copy() : null;
			abt = r.Position.Copy();
			animation = r.Animation;
			frame = r.Frame;
			state = (r as StumpsReplay).state;
			if ((r as StumpsReplay).offset != null)
			{
				offset = new List<Vector3D>();
				for (int i = 0; i < (r as StumpsReplay).offset.Count; i++)
				{
					offset.Add((r as StumpsReplay).offset[i].Copy());
				}
			}
			else
			{
				offset = null;
			}
			if ((r as StumpsReplay).rotation != null)
			{
				rotation = new List<Vector3D>();
				for (int i = 0; i < (r as StumpsReplay).rotation.Count; i++)
				{
					rotation.Add((r as StumpsReplay).rotation[i].Copy());
				}
			}
			else
			{
				rotation = null;
			}
			if ((r as StumpsReplay).rvelocity != null)
			{
				rvelocity = new List<Vector3D>();
				for (int i = 0; i < (r as StumpsReplay).rvelocity.Count; i++)
				{
					rvelocity.Add((r as StumpsReplay).rvelocity[i].Copy());
				}
			}
			else
			{
				rvelocity = null;
			}
			if ((r as StumpsReplay).velocity != null)
			{
				velocity = new List<Vector3D>();
				for (int i = 0; i < (r as StumpsReplay).velocity.Count; i++)
				{
					velocity.Add((r as StumpsReplay).velocity[i].Copy());
				}
			}
			else
			{
				velocity = null;
			}
			if ((r as StumpsReplay).brotation != null)
			{
				brotation = new List<Vector3D>();
				for (int i = 0; i < (r as StumpsReplay).brotation.Count; i++)
				{
					brotation.Add((r as StumpsReplay).brotation[i].Copy());
				}
			}
			else
			{
				brotation = null;
			}
			if ((r as StumpsReplay).boffset != null)
			{
				boffset = new List<Vector3D>();
				for (int i = 0; i < (r as StumpsReplay).boffset.Count; i++)
				{
					boffset.Add((r as StumpsReplay).boffset[i].Copy());
				}
			}
			else
			{
				boffset = null;
			}
			if ((r as StumpsReplay).bvelocity != null)
			{
				bvelocity = new List < Vector3D>();
				for (int i = 0; i < (r as StumpsReplay).bvelocity.Count; i++)
				{
					bvelocity.Add((r as StumpsReplay).bvelocity[i].Copy());
				}
			}
			else
			{
				bvelocity = null;
			}
			if ((r as StumpsReplay).brvelocity != null)
			{
				brvelocity = new List < Vector3D>();
				for (int i = 0; i < (r as StumpsReplay).brvelocity.Count; i++)
				{
					brvelocity.Add((r as StumpsReplay).brvelocity[i].Copy());
				}
			}
			else
			{
				brvelocity = null;
			}
		}

		/// <summary>
		/// When GameObjectReplay.DoUpdate is set, appends one entry per call. The entry is a new
		/// snapshot, or null when the state matches the latest real snapshot, so the list still
		/// grows by exactly one.
		/// </summary>
		public override void AddReplay()
		{
			if (GameObjectReplay.DoUpdate)
			{
				StumpsReplay rep = new StumpsReplay(this);
				if (replay.Count == 0)
				{
					replay.Add(rep);
				}
				else
				{
					bool added = true;
					// Walks back to the newest non-null record and compares only with it. Example:
					// with [A, null, null] and rep equal to A, the loop passes the two nulls,
					// finds A equal, and keeps added true, so null is appended.
					for (int i = replay.Count - 1; i >= 0; i--)
					{
						if (replay[i] != null && !rep.IsSame(replay[i] as StumpsReplay))
						{
							added = false;
							break;
						}
						if (replay[i] != null)
						{
							break;
						}
					}
					if (!added)
					{
						replay.Add(rep);
					}
					else
					{
						replay.Add(null);
					}
				}
			}
		}

		/// <summary>
		/// Writes three lines: abt as "X,Y,Z" in the invariant culture, then the animation name,
		/// then the frame number. Deserialize(StringReader) reads them back in the same order.
		/// </summary>
		public void Serialize(System.Text.StringBuilder dat)
		{
			dat.AppendLine(abt.X.ToString(CultureInfo.InvariantCulture) + "," + abt.Y.ToString(CultureInfo.InvariantCulture) + "," + abt.Z.ToString(CultureInfo.InvariantCulture));
			dat.AppendLine(animation);
			dat.AppendLine(frame.ToString() + "");
		}

		/// <summary>
		/// Writes into the existing abt instead of replacing it, then sets animation and frame from
		/// the next two lines. The animation field is set directly, so no hit sound or scatter
		/// runs.
		/// </summary>
		public void Deserialize(StringReader dat)
		{
			string[] coords = dat.ReadLine().Split(',');
			abt.X = float.Parse(coords[0], CultureInfo.InvariantCulture);
			abt.Y = float.Parse(coords[1], CultureInfo.InvariantCulture);
			abt.Z = float.Parse(coords[2], CultureInfo.InvariantCulture);
			animation = dat.ReadLine();
			frame = int.Parse(dat.ReadLine());
		}

		/// <summary>
		/// Adds the stump and bail textures; made on the GL thread, they get their GL name.
		/// </summary>
		public static void AddTextures()
		{
			global::Resources.Textures.TextureManager.Instance.AddTexture("textures\\stump_texture.bmp", new global::Resources.Textures.TextureDescription(), 1f);
			global::Resources.Textures.TextureManager.Instance.AddTexture("textures\\bail_texture.png", new global::Resources.Textures.TextureDescription(), 1f);
		}

		/// <summary>
		/// Builds two box meshes from six quads each, one for a stump and one for a bail. The stump
		/// mesh is wrapped into a cylinder and scaled to 1.5 × 1.5 × h. The bail mesh is scaled to
		/// 3.5 × 1 × 0.5 and turned by π about Y. Each mesh goes into ModelCache only when that
		/// name is absent, so every later instance shares the first meshes built. The lists end
		/// null so that the first Render lays out the resting positions.
		/// </summary>
		public Stumps()
		{
			id = "Stumps";
			sheet = "stumps";
			sprite = "stumps";
			animation = "base";
			frame = 0;
			replay = new List<GameObjectReplay>();
			List<IsoModel> meshes = new List<IsoModel>();
			AddTextures();
			for (int i = 0; i < 2; i++)
			{
				IsoModel mesh = new IsoModel();
				if (i == 0)
				{
					mesh.Texture = global::Resources.Textures.TextureManager.Instance.GetTexture("textures\\stump_texture.bmp", true, 1f);
				}
				else
				{
					mesh.Texture = global::Resources.Textures.TextureManager.Instance.GetTexture("textures\\bail_texture.png", true, 1f);
				}
				if (i == 0)
				{
					// The top and bottom quads give all four corners the UV (0, 0). The four side
					// quads map pixel strips 0–44, 44–88, 88–132 and 132–164 of the stump texture.
					mesh.AddQuad(0.000001f, new Vector3D(-1, -1, 1), new Vector3D(1, -1, 1), new Vector3D(1, 1, 1), new Vector3D(-1, 1, 1),
						new Vector2D(0, 0), new Vector2D(0, 0), new Vector2D(0, 0), new Vector2D(0, 0), 4);
					mesh.AddQuad(0.000001f, new Vector3D(-1, -1, 0), new Vector3D(1, -1, 0), new Vector3D(1, 1, 0), new Vector3D(-1, 1, 0),
						new Vector2D(0, 0), new Vector2D(0, 0), new Vector2D(0, 0), new Vector2D(0, 0), 4);
					mesh.AddQuad(0.000001f, new Vector3D(-1, 1, 0), new Vector3D(1, 1, 0), new Vector3D(1, 1, 1), new Vector3D(-1, 1, 1),
						new Vector2D(0, 0), new Vector2D(44, 0), new Vector2D(44, 256), new Vector2D(0, 256), 4);
					mesh.AddQuad(0.000001f, new Vector3D(-1, -1, 0), new Vector3D(1, -1, 0), new Vector3D(1, -1, 1), new Vector3D(-1, -1, 1),
						new Vector2D(44, 0), new Vector2D(88, 0), new Vector2D(88, 256), new Vector2D(44, 256), 4);
					mesh.AddQuad(0.000001f, new Vector3D(-1, -1, 0), new Vector3D(-1, 1, 0), new Vector3D(-1, 1, 1), new Vector3D(-1, -1, 1),
						new Vector2D(88, 0), new Vector2D(132, 0), new Vector2D(132, 256), new Vector2D(88, 256), 4);
					mesh.AddQuad(0.000001f, new Vector3D(1, -1, 0), new Vector3D(1, 1, 0), new Vector3D(1, 1, 1), new Vector3D(1, -1, 1),
						new Vector2D(132, 0), new Vector2D(164, 0), new Vector2D(164, 256), new Vector2D(132, 256), 4);
					// Converts pixel UVs to the 0..1 range by dividing both axes by 256. Example:
					// 44 becomes 0.171875, 164 becomes 0.640625 and 256 becomes 1.
					for (int j = 0; j < mesh.TexCoord.Count; j++)
					{
						for (int k = 0; k < mesh.TexCoord[j].Length; k++)
						{
							mesh.TexCoord[j][k].X = mesh.TexCoord[j][k].X / 256f;
							mesh.TexCoord[j][k].Y = mesh.TexCoord[j][k].Y / 256f;
						}
					}
				}
				else
				{
					mesh.AddQuad(0.000001f, new Vector3D(-1, -1, 1), new Vector3D(1, -1, 1), new Vector3D(1, 1, 1), new Vector3D(-1, 1, 1),
						new Vector2D(0, 0), new Vector2D(0, 1), new Vector2D(1, 1), new Vector2D(1, 0), 4);
					mesh.AddQuad(0.000001f, new Vector3D(-1, -1, 0), new Vector3D(1, -1, 0), new Vector3D(1, 1, 0), new Vector3D(-1, 1, 0),
						new Vector2D(0, 0), new Vector2D(0, 1), new Vector2D(1, 1), new Vector2D(1, 0), 4);
					mesh.AddQuad(0.000001f, new Vector3D(-1, 1, 0), new Vector3D(1, 1, 0), new Vector3D(1, 1, 1), new Vector3D(-1, 1, 1),
						new Vector2D(0, 0), new Vector2D(0, 1), new Vector2D(1, 1), new Vector2D(1, 0), 4);
					mesh.AddQuad(0.000001f, new Vector3D(-1, -1, 0), new Vector3D(1, -1, 0), new Vector3D(1, -1, 1), new Vector3D(-1, -1, 1),
						new Vector2D(0, 0), new Vector2D(0, 1), new Vector2D(1, 1), new Vector2D(1, 0), 4);
					mesh.AddQuad(0.000001f, new Vector3D(-1, -1, 0), new Vector3D(-1, 1, 0), new Vector3D(-1, 1, 1), new Vector3D(-1, -1, 1),
						new Vector2D(0, 0), new Vector2D(0, 1), new Vector2D(1, 1), new Vector2D(1, 0), 4);
					mesh.AddQuad(0.000001f, new Vector3D(1, -1, 0), new Vector3D(1, 1, 0), new Vector3D(1, 1, 1), new Vector3D(1, -1, 1),
						new Vector2D(0, 0), new Vector2D(0, 1), new Vector2D(1, 1), new Vector2D(1, 0), 4);
				}
				mesh = mesh.Triangulate(0.000001f);
				if (i == 0)
				{
					mesh.Cylinderize(0.0001f, 2, 1.0f);
				}
				mesh.Normalize(false);
				mesh.Center(null);
				mesh.Ground(null);
				for (int j = 0; j < mesh.Vertex.Count; j++)
				{
					if (i == 0)
					{
						// The scaling happens inside the per-vertex loop. Ground runs after each
						// vertex, so its final call sees the fully scaled mesh.
						mesh.Vertex[j] = mesh.Vertex[j].Multiply(new Vector3D(1.5f, 1.5f, h));
						mesh.Ground(null);
					}
					else
					{
						mesh.Vertex[j] = mesh.Vertex[j].Multiply(new Vector3D(3.5f, 1, 0.5f));
						mesh.Rotation = new Vector3D(0, (float)Math.PI, 0);
						mesh.Ground(null);
					}
				}
				meshes.Add(mesh);
			}
			// Turns 3D on for the whole program. Render and the scatter in the Animation setter
			// only act when this is set.
			OptionsManager.Instance.Use3D = true;
			if (global::Resources.Models.ModelCache.FetchModel("stump") == null)
			{				
				global::Resources.Models.AnimatedModel am = new global::Resources.Models.AnimatedModel(meshes[0], true);
				am.cullFaces = false;
				// The stump model keeps a Z scale of 1, and the bail model gets 0.125.
				am.scaleZ = 1;
				am.Prepare(true, false, false);
				global::Resources.Models.ModelCache.AddModel("stump", am);
			}
			if (global::Resources.Models.ModelCache.FetchModel("bail") == null)
			{				
				global::Resources.Models.AnimatedModel am = new global::Resources.Models.AnimatedModel(meshes[1], true);
				am.cullFaces = false;
				am.scaleZ = 0.125f;
				am.Prepare(true, false, false);
				global::Resources.Models.ModelCache.AddModel("bail", am);
			}
			rotation = null;
			rvelocity = null;
			offset = null;
			velocity = null;
			boffset = null;
			bvelocity = null;
		}

		/// <summary>
		/// Setting the state also runs SwitchAnimation, which maps Default to "base" and Hit to
		/// "hit" and resets frame to 0.
		/// </summary>
		public StumpState State
		{
			get
			{
				return state;
			}
			set
			{
				state = value;
				SwitchAnimation();
			}
		}


		/// <summary>
		/// Zeroes dir in place and clears all eight lists, so the next Render rebuilds the resting
		/// layout from abt. Nothing here changes matrix, cv, animation or state.
		/// </summary>
		public void Reset()
		{
			for (int i = 0;  i < 3; i++)
			{
				dir[i] = 0;
			}
			rotation = null;
			rvelocity = null;
			offset = null;
			velocity = null;
			boffset = null;
			bvelocity = null;
			brvelocity = null;
			brotation = null;
		}

		/// <summary>
		/// GetBoundingBox refills and returns this same array, so a caller that keeps the result
		/// sees it change on the next call.
		/// </summary>
		public Vector3D[] bounds = new Vector3D[2];

		/// <summary>
		/// Setting "broken" while another animation is current plays a hit sound. In 3D mode,
		/// "broken" then builds any missing lists and gives every stump in the ball's X window a
		/// spin and drift, and gives the bails it carries a hop. Any other value only zeroes cv and
		/// keeps the lists.
		/// </summary>
		public override string Animation
		{
			get
			{
				return base.Animation;
			}
			set
			{
				if (Animation != "broken" && value.CompareTo("broken") == 0)
				{
					// The volume is the ball's Velocity.Length() / 5, so a length of 10 gives 2.
					// The clip suffix is 1 + Next() % count, so with 3 resources it is 1, 2 or 3.
					SDL.PlaySound("hit_stumps_0" + ((1 + Cricket.Resources.Maths.Random.Rand.Next() % SDL.GetCountOfResources("hit_stumps_0"))).ToString(), Ball.Instance(GameInstance.ActiveInstance).Velocity.Length() / 5f, 0, -1, 1f);
				}
				base.Animation = value;
				if (OptionsManager.Instance.Use3D)
				{
					if (value.CompareTo("broken") == 0)
					{
						Vector3D dim = Ball.Instance(GameInstance.ActiveInstance)._Model.GetDimensions();
						Vector3D ballPosition = Ball.Instance(GameInstance.ActiveInstance).Position.Copy();
							// Resting layout example: with abt.X = 0 and border = 2.75, the stumps
							// stand at X 0, 2.75 and 5.5. The bails sit at X 1 and 4.75 (2 +
							// 2.75), at height abt.Z + h.
							if (offset == null)
							{
								if (offset == null)
								{
									offset = new List<Vector3D>();
									for (int i = 0; i < 3; i++)
									{
										offset.Add(new Vector3D(abt.X + border * i, abt.Y, abt.Z));
									}
								}
								if (boffset == null)
								{
									boffset = new List<Vector3D>();
									for (int i = 0; i < 2; i++)
									{
										boffset.Add(new Vector3D(abt.X + (1 + i) + border * i, abt.Y, abt.Z + h));
									}
								}
							}
							if (rotation == null)
							{
								rotation = new List<Vector3D>();
								float r = 0f;
								for (int i = 0; i < 3; i++)
								{
									rotation.Add(new Vector3D(r, 0f, 0f));
								}
							}
							if (brotation == null)
							{
								brotation = new List<Vector3D>();
								// Both branches give 60, so every bail starts tilted by 60/360 · π
								// = π/6 ≈ 0.524 rad about X.
								float r = ((abt.Y > 0) ? 60 : 60) / 360f * (float)Math.PI;
								for (int i = 0; i < 2; i++)
								{
									brotation.Add(new Vector3D(r, 0f, 0f));
								}
							}
							for (int i = 0; i < 3; i++)
							{
								// A stump counts as hit when the ball's X lies within ±border of
								// it, or beyond the outer stump on its side. Example: with stumps
								// at 0, 2.75 and 5.5, a ball at X 3 hits stumps 1 and 2, and a
								// ball at X -1 hits stump 0 only.
								if ((ballPosition.X >= offset[i].X - border && ballPosition.X <= offset[i].X + border) || (i == 0 && ballPosition.X <= offset[0].X) || (i == 2 && ballPosition.X >= offset[2].X))
								{
									Vector3D o = offset[i];
									float vx = o.X - ballPosition.X;
									float vy = System.Math.Sign(Ball.Instance(GameInstance.ActiveInstance).Velocity.Y) * System.Math.Abs(o.Y - ballPosition.Y);
									vx = Ball.Instance(GameInstance.ActiveInstance).Velocity.X;
									vy = Ball.Instance(GameInstance.ActiveInstance).Velocity.Y;
									// Raises each nonzero component to a magnitude of at least 0.2
									// and keeps its sign, so -0.05 becomes -0.2. A zero component
									// stays zero.
									if (vx < 0)
									{
										vx = -Math.Max(Math.Abs(vx), 0.2f);
									}
									if (vx > 0)
									{
										vx = Math.Max(Math.Abs(vx), 0.2f);
									}
									if (vy < 0)
									{
										vy = -Math.Max(Math.Abs(vy), 0.2f);
									}
									if (vy > 0)
									{
										vy = Math.Max(Math.Abs(vy), 0.2f);
									}
									if (rotation == null)
									{
										rotation = new List<Vector3D>();
									}
									// Pads each list with zero vectors until index i exists,
									// because a list may be null or shorter than three entries
									// here.
									while (rotation.Count <= i)
									{
										rotation.Add(new Vector3D(0, 0, 0));
									}
									if (rvelocity == null)
									{
										rvelocity = new List<Vector3D>();
									}
									while (rvelocity.Count <= i)
									{
										rvelocity.Add(new Vector3D(0, 0, 0));
									}
									if (rotation[i].Z < -Math.PI / 2)
									{
										rotation[i].Z = (float)(-Math.PI / 2);
									}
									if (rotation[i].Z > Math.PI / 2)
									{
										rotation[i].Z = (float)(Math.PI / 2);
									}
									// Example: with ball velocity (3, 4, 0) and a Length() of 5,
									// rvelocity X is -4·0.01·5/1.5 ≈ -0.133 and Z is 0.1. cv
									// becomes (3·0.33·5/16, 4·0.33·5/16) ≈ (0.309, 0.413).
									rvelocity[i].X = -vy * 0.01f * Ball.Instance(GameInstance.ActiveInstance).Velocity.Length() / 1.5f;
									rvelocity[i].Z = vx * 0.01f * Ball.Instance(GameInstance.ActiveInstance).Velocity.Length() / 1.5f;
									cv.X = vx * 0.33f * Ball.Instance(GameInstance.ActiveInstance).Velocity.Length() / 16f;
									cv.Y = vy * 0.33f * Ball.Instance(GameInstance.ActiveInstance).Velocity.Length() / 16f;
									if (velocity == null)
									{
										velocity = new List<Vector3D>();
									}
									while (velocity.Count <= i)
									{
										velocity.Add(new Vector3D(0, 0, 0));
									}
									if (bvelocity == null)
									{
										bvelocity = new List<Vector3D>();
									}
									// Pads bvelocity and brvelocity to three entries. Render reads
									// only the first two.
									while (bvelocity.Count <= 2)
									{
										bvelocity.Add(new Vector3D(0, 0, 0));
									}
									if (brvelocity == null)
									{
										brvelocity = new List<Vector3D>();
									}
									while (brvelocity.Count <= 2)
									{
										brvelocity.Add(new Vector3D(0, 0, 0));
									}
									// Stump 0 carries bail 0 and stump 2 carries bail 1. The
									// middle stump carries both bails.
									List<int> bailIndices = new List<int>();
									if (i == 0 || i == 1)
									{
										bailIndices.Add(0);
									}
									if (i == 1 || i == 2)
									{
										bailIndices.Add(1);
									}
									for (int j = 0; j < bailIndices.Count; j++)
									{
										// Each carried bail drifts at cv's X and Y and gets a Z
										// hop of 0.1. With the example above, its spin becomes
										// (3·0.025·5/4, 4·0.025·5/4) = (0.09375, 0.125).
										bvelocity[bailIndices[j]].X = vx * 0.33f * Ball.Instance(GameInstance.ActiveInstance).Velocity.Length() / 16f;
										bvelocity[bailIndices[j]].Y = vy * 0.33f * Ball.Instance(GameInstance.ActiveInstance).Velocity.Length() / 16f;
										bvelocity[bailIndices[j]].Z = 0.1f;
										brvelocity[bailIndices[j]].X = vx * 0.025f * Ball.Instance(GameInstance.ActiveInstance).Velocity.Length() / 4f;
										brvelocity[bailIndices[j]].Y = vy * 0.025f * Ball.Instance(GameInstance.ActiveInstance).Velocity.Length() / 4f;
									}
								}
							}
					}
					else
					{
						cv.X = 0;
						cv.Y = 0;
						cv.Z = 0;
					}
				}
			}
		}

		/// <summary>
		/// Writes the animation field directly, bypassing the Animation setter, so no sound or
		/// scatter runs. An int cast outside the two states leaves animation as it is but still
		/// resets frame.
		/// </summary>
		private void SwitchAnimation()
		{
			switch (state)
			{
				case StumpState.Default:
					animation = "base";
					break;
				case StumpState.Hit:
					animation = "hit";
					break;
			}
			frame = 0;
		}

		/// <summary>
		/// Does nothing. All movement of stumps and bails happens in Render, scaled by ratio.
		/// </summary>
		public override void Update(float ratio, bool constrain = false)
		{
		}

		/// <summary>
		/// Joins the stump model's boxes under each stored matrix into one box. It starts from
		/// inverted extremes so that the first box sets them. Bails are not included. Before the
		/// first 3D Render, matrix is empty and the result stays at MaxValue/MinValue.
		/// </summary>
		public Vector3D[] GetBoundingBox()
		{
				bounds[0] = new Vector3D(float.MaxValue, float.MaxValue, float.MaxValue);
				bounds[1] = new Vector3D(float.MinValue, float.MinValue, float.MinValue);
				global::Resources.Models.AnimatedModel a = global::Resources.Models.ModelCache.FetchModel("stump");
				for (int i = 0; i < 3; i++)
				{
					if (i < matrix.Count)
					{
						Vector3D[] v = a.GetBoundingBox("base", 0, matrix[i]);
						if (v[0].X < bounds[0].X)
						{
							bounds[0].X = v[0].X;
						}
						if (v[0].Y < bounds[0].Y)
						{
							bounds[0].Y = v[0].Y;
						}
						if (v[0].Z < bounds[0].Z)
						{
							bounds[0].Z = v[0].Z;
						}
						if (v[1].X > bounds[1].X)
						{
							bounds[1].X = v[1].X;
						}
						if (v[1].Y > bounds[1].Y)
						{
							bounds[1].Y = v[1].Y;
						}
						if (v[1].Z > bounds[1].Z)
						{
							bounds[1].Z = v[1].Z;
						}
					}
				}
			return bounds;
		}

		/// <summary>
		/// Only drops the GameInstance reference that Render passes to Render3D.
		/// </summary>
		public void Dispose()
		{
			Instance = null;
		}

		public enum StumpState
		{
			Default, Hit
		}

		/// <summary>
		/// Matches any animation name that contains "brok", which includes "broken".
		/// </summary>
		public bool IsBroken()
		{
			return Animation.IndexOf("brok") != -1;
		}

		/// <summary>
		/// In 3D mode, it first builds any missing lists, then moves the pieces a step: bails under
		/// gravity with a bounce, stumps by drift and spin with halving, and bail spins wrapped. It
		/// then draws the pieces. It must run before GetBoundingBox can give a real box.
		/// </summary>
		public override void Render(float ratio)
		{
				if (OptionsManager.Instance.Use3D)
				{
					if (offset == null)
					{
						offset = new List<Vector3D>();
						for (int i = 0; i < 3; i++)
						{
							offset.Add(new Vector3D(abt.X + border * i, abt.Y, abt.Z));
						}
					}
					if (boffset == null)
					{
						boffset = new List<Vector3D>();
						for (int i = 0; i < 2; i++)
						{
							boffset.Add(new Vector3D(abt.X + (1 + i) + border * i, abt.Y, abt.Z + h));
						}
					}
					if (rotation == null)
					{
						rotation = new List<Vector3D>();
						float r = 0f;
						for (int i = 0; i < 3; i++)
						{
							rotation.Add(new Vector3D(r, 0f, 0f));
						}
					}
					if (brotation == null)
					{
						brotation = new List<Vector3D>();
						float r = ((abt.Y > 0) ? 60 : 60) / 360f * (float)Math.PI;
						for (int i = 0; i < 2; i++)
						{
							brotation.Add(new Vector3D(r, 0f, 0f));
						}
					}
					// Example: a velocity of (0.2, 0, 0) with a ratio of 1.5 moves the stump by
					// 0.3 along X this frame.
					if (velocity != null)
					{
						for (int i = 0; i < 3; i++)
						{
							if (i < velocity.Count)
							{
								offset[i] = offset[i].Add(velocity[i].Multiply(ratio));
							}
						}
					}
					if (bvelocity != null)
					{
						for (int i = 0; i < 2; i++)
						{
							if (i < bvelocity.Count)
							{
								boffset[i] = boffset[i].Add(bvelocity[i].Multiply(ratio));
								// A bail that falls below 0.1 is set on the ground. Its Z velocity
								// is reversed at half strength, its X and Y velocity drop to 75%,
								// and its spin is reversed at a quarter. Example: a Z velocity of
								// -0.4 becomes 0.2.
								if (boffset[i].Z < 0.1f)
								{
									boffset[i].Z = 0;
									bvelocity[i].Z *= -0.5f;
									bvelocity[i].X *= 0.75f;
									bvelocity[i].Y *= 0.75f;
									brvelocity[i] = brvelocity[i].Multiply(-0.25f);
								}
								// Gravity is added only while the bail is above the ground, scaled
								// by ratio.
								if (boffset[i].Z > 0)
								{
									bvelocity[i] = bvelocity[i].Add(Physics.Physics.ApplyGravity(0.00982f).Multiply(ratio));
								}
							}
						}
					}
					if(rvelocity!=null)
					{
						for(int i = 0; i < 3; i++)
						{
							if(i<rvelocity.Count)
							{
								rotation[i] = rotation[i].Add(rvelocity[i].Multiply(ratio));
								// A stump that has tipped to ±π/2 takes cv as its X and Y
								// velocity. The velocity list needs an entry at every index that
								// rvelocity has.
								if (rotation[i].X <= -Math.PI / 2 || rotation[i].X > Math.PI / 2)
								{
									velocity[i].X = cv.X;
									velocity[i].Y = cv.Y;
								}
								// This reads this stump's box from the previous frame's matrix. A stump
								// below the ground has its tipping spin halved.
								if (i < matrix.Count)
								{
									Vector3D[] v = global::Resources.Models.ModelCache.FetchModel("stump").GetBoundingBox("base", 0, matrix[i]);
									if(v[0].Z<0f || v[1].Z<0f)
									{
										rvelocity[i].X *= 0.5f;
									}
								}
								// Clamps the tilt to ±π/2. As floats, these clamped values lie
								// just past the double bounds, so the check above copies cv again
								// every later frame.
								if (rotation[i].X < -Math.PI / 2)
								{
									rotation[i].X = (float)(-Math.PI / 2);
								}
								if (rotation[i].X > Math.PI / 2)
								{
									rotation[i].X = (float)(Math.PI / 2);
								}
								// Wraps Y and Z into [-2π, 2π]. X needs no wrap because it is
								// clamped.
								while (rotation[i].Y < -Math.PI * 2)
								{
									rotation[i].Y += (float)Math.PI * 2;
								}
								while (rotation[i].Z < -Math.PI * 2)
								{
									rotation[i].Z += (float)Math.PI * 2;
								}
								while (rotation[i].Y > Math.PI * 2)
								{
									rotation[i].Y -= (float)Math.PI * 2;
								}
								while (rotation[i].Z > Math.PI * 2)
								{
									rotation[i].Z -= (float)Math.PI * 2;
								}
								// Halves both each frame, whatever the ratio. A tipped stump gets
								// cv again and halves it, so it then drifts by cv/2 · ratio per
								// frame. A spin of 0.1 becomes 0.05, then 0.025.
								rvelocity[i] = rvelocity[i].Multiply(0.5f);
								velocity[i] = velocity[i].Multiply(0.5f);
							}
						}
					}
					// The bails have no tilt clamp, so all three axes are wrapped into [-2π, 2π].
					if (brvelocity != null)
					{
						for (int i = 0; i < 2; i++)
						{
							if (i < brvelocity.Count)
							{
								brotation[i] = brotation[i].Add(brvelocity[i].Multiply(ratio));
								while (brotation[i].X < -Math.PI * 2)
								{
									brotation[i].X += (float)Math.PI * 2;
								}
								while (brotation[i].Y < -Math.PI * 2)
								{
									brotation[i].Y += (float)Math.PI * 2;
								}
								while (brotation[i].Z < -Math.PI * 2)
								{
									brotation[i].Z += (float)Math.PI * 2;
								}
								while (brotation[i].X > Math.PI * 2)
								{
									brotation[i].X -= (float)Math.PI * 2;
								}
								while (brotation[i].Y > Math.PI * 2)
								{
									brotation[i].Y -= (float)Math.PI * 2;
								}
								while (brotation[i].Z > Math.PI * 2)
								{
									brotation[i].Z -= (float)Math.PI * 2;
								}
							}
						}
					}
					global::Resources.Models.AnimatedModel a = global::Resources.Models.ModelCache.FetchModel("stump");
					// The three matrices are allocated on first use. Later frames overwrite them
					// in place.
					if (matrix.Count == 0)
					{
						for (int i = 0; i < 3; i++)
						{
							matrix.Add(new float[16]);
						}
					}
					for (int i = 0; i < 3; i++)
					{
						// A null result keeps the previous frame's matrix for that stump.
						float[] m = a.Render3D(Instance, rotation[i], offset[i], "base", 0, false, false, false, true, false);
						if (m != null)
						{
							for (int r = 0; r < 16; r++)
							{
								matrix[i][r] = m[r];
							}
						}
					}
					a = global::Resources.Models.ModelCache.FetchModel("bail");
					for (int i = 0; i < 2; i++)
					{
						// The bail matrices are not kept, so GetBoundingBox covers only the
						// stumps.
						a.Render3D(Instance, brotation[i], boffset[i], "base", 0, false, false, false, true, false);
					}
				}
		}
	}
}
