/*
 * Records a stumps object for replay, writes that record to a binary stream, reads it back, clones
 * it and compares two records. The constructor that takes a Stumps fills a record from the live
 * object. Write and the static Read must stay in lockstep, because the stream carries no field
 * tags. The layout is an int state, six floats for position and previous position, an int frame,
 * 64 animation characters, then eight vector lists, each prefixed by its count. Position, previous
 * position, frame and animation are held in the GameObjectReplay base; IsSame compares the state,
 * the animation and the eight lists.
 */
using System;
using Cricket.Utility.Maths;
using System.Collections.Generic;
using System.IO;
namespace Cricket.Main.GameObject
{
	[Serializable]
	public class StumpsReplay : GameObjectReplay 
	{
		/// <summary>
		/// Written to the stream as its integer value and cast back to the enum on Read.
		/// </summary>
		public Stumps.StumpState state;

		/// <summary>
		/// Each of the eight lists may be null. Write emits a count of 0 for both null and empty
		/// lists, and Read leaves a list null when its count is 0, so an empty list comes back as
		/// null after a round trip.
		/// </summary>
		public List<Vector3D> offset;
		public List<Vector3D> rotation;
		public List<Vector3D> rvelocity;
		public List<Vector3D> velocity;


		/// <summary>
		/// This second group is serialised after the first four lists in the order brotation,
		/// boffset, bvelocity, brvelocity. That order differs from the order the fields are
		/// declared in, and Read follows it.
		/// </summary>
		public List<Vector3D> brotation;
		public List<Vector3D> boffset;
		public List<Vector3D> bvelocity;
		public List<Vector3D> brvelocity;

		/// <summary>
		/// Returns false on the first difference in state, animation or any vector, and true
		/// otherwise. A pair of lists is compared only when both are non-null, and a pair of
		/// entries only when both entries are non-null, so a null on either side counts as a match.
		/// Each loop walks this record's indices, so extra entries in a longer list on r are not
		/// visited. Example: offset with 2 entries here and 3 on r compares only the 2 shared
		/// entries. Position, previous position and frame are not compared.
		/// </summary>
		public bool IsSame(StumpsReplay r)
		{
			if(state != r.state)
			{
				return false;
			}
			if(this.animation != r.Animation)
			{
				return false;
			}

			if(this.offset != null && r.offset!=null)
			{
				for(int i=0; i< this.offset.Count;i++)
				{
					// With i already bounded by this list's count, this test fires only when r's
					// list is shorter than this one.
					if(i >= this.offset.Count || i >= r.offset.Count)
					{
						return false;
					}
					else if(this.offset [i] != null && r.offset [i] != null){
						if(!this.offset [i].IsSame (r.offset [i])) {
							return false;
						}
					}
				}
			}
			if(this.rotation != null && r.rotation != null)
			{
				for(int i=0; i< this.rotation.Count;i++)
				{
					if(i >= this.rotation.Count || i >= r.rotation.Count)
					{
						return false;
					}
					else if(this.rotation [i] != null && r.rotation [i] != null) {
						if(this.rotation [i].IsSame (r.rotation [i]) == false)
						{
							return false;
						}
					}

				}
			}
			if(this.rvelocity != null && r.rvelocity != null)
			{
				for(int i=0; i< this.rvelocity.Count;i++)
				{
					if(i >= this.rvelocity.Count || i >= r.rvelocity.Count)
					{
						return false;
					}
					else if(this.rvelocity [i] != null && i < r.rvelocity.Count && r.rvelocity [i] != null) {
						if(this.rvelocity [i].IsSame (r.rvelocity [i]) == false)
						{
							return false;
						}
					}

				}
			}
			if(this.velocity != null && r.velocity != null)
			{

				for(int i=0; i< this.velocity.Count;i++)
				{
					if(i >= this.velocity.Count || i >= r.velocity.Count)
					{
						return false;
					}
					else if(this.velocity [i] != null && r.velocity [i] != null) {
						if(this.velocity [i].IsSame (r.velocity [i]) == false)
						{
							return false;
						}
					}

				}
			}
			if(this.brotation != null && r.brotation != null)
			{
				for(int i=0; i< this.brotation.Count;i++)
				{
					if(i >= this.brotation.Count || i >= r.brotation.Count)
					{
						return false;
					}
					else if(this.brotation [i] != null && r.brotation [i] != null) {
						if(this.brotation [i].IsSame (r.brotation [i]) == false)
						{
							return false;
						}
					}
				}
			}

			if(this.boffset != null && r.boffset!=null)
			{
				for(int i=0; i< this.boffset.Count;i++)
				{
					if(i >= this.boffset.Count || i >= r.boffset.Count)
					{
						return false;
					}
					else if(this.boffset [i] != null && r.boffset [i] != null) {
						if(this.boffset [i].IsSame (r.boffset [i]) == false)
						{
							return false;
						}
					}
				}
			}
			if(this.bvelocity != null && r.bvelocity != null)
			{
				for(int i=0; i< this.bvelocity.Count;i++)
				{
					if(i >= this.bvelocity.Count || i >= r.bvelocity.Count)
					{
						return false;
					}
					else if(this.bvelocity [i] != null && r.bvelocity [i] != null) {
						if(this.bvelocity [i].IsSame (r.bvelocity [i]) == false)
						{
							return false;
						}
					}
				}
			}
			if(this.brvelocity != null && r.brvelocity != null)
			{
				for(int i=0; i< this.brvelocity.Count;i++)
				{
					if(i >= this.brvelocity.Count || i >= r.brvelocity.Count)
					{
						return false;
					}
					else if(this.brvelocity [i] != null && r.brvelocity [i] != null) {
						if(this.brvelocity [i].IsSame (r.brvelocity [i]) == false)
						{
							return false;
						}
					}
				}
			}

			return true;
		}
		/// <summary>
		/// Consumes exactly the fields Write emits, in the same order. A truncated stream makes
		/// BinaryReader throw partway through.
		/// </summary>
		public static StumpsReplay Read(BinaryReader rep)
		{
			StumpsReplay ret = new StumpsReplay ();
			// The integer is cast to the enum with no range check, so any int value is accepted.
			ret.state = (Stumps.StumpState)rep.ReadInt32 ();
			ret.position = new Vector3D ();
			ret.previousPosition = new Vector3D ();
			ret.position = new Vector3D ();
			ret.previousPosition = new Vector3D ();
			// previousPosition is always filled here, even when the source record had none,
			// because Write puts position in its place.
			ret.position.X = rep.ReadSingle ();
			ret.position.Y = rep.ReadSingle ();
			ret.position.Z = rep.ReadSingle ();
			ret.previousPosition.X = rep.ReadSingle ();
			ret.previousPosition.Y = rep.ReadSingle ();
			ret.previousPosition.Z = rep.ReadSingle ();
			ret.frame = rep.ReadInt32 ();
			// Exactly 64 characters are consumed to match the padding in Write, and trailing
			// spaces are trimmed below. ReadChars returns its own array, which replaces the one
			// allocated just above.
			char[] animationChars = new char[64];
			animationChars = rep.ReadChars (64);
			ret.animation = "";
			for (int i = 0; i < 64; i++) {
				ret.animation += animationChars [i].ToString ();
			}
			// Trim also strips leading whitespace, so " bowl" written out is read back as "bowl".
			ret.animation = ret.animation.Trim ();
			// Each list block is an int count followed by that many X, Y, Z float triples. For
			// example, a count of 2 is followed by 6 floats. When the count is zero or negative,
			// the list stays null and no vectors are read for it.
			int count = rep.ReadInt32();
			if (count > 0)
			{
				ret.offset = new List<Vector3D> ();
			}
			for (int i = 0; i < count; i++) 
			{
				Vector3D vector = new Vector3D ();
				vector.X = rep.ReadSingle ();
				vector.Y = rep.ReadSingle ();
				vector.Z = rep.ReadSingle ();
				ret.offset.Add (vector);
			}
			count = rep.ReadInt32 ();
			if (count > 0)
			{
				ret.rotation = new List<Vector3D> ();
			}
			for(int i=0;i<count;i++)
			{
				Vector3D vector = new Vector3D ();
				vector.X = rep.ReadSingle ();
				vector.Y = rep.ReadSingle ();
				vector.Z = rep.ReadSingle ();
				ret.rotation.Add (vector);
			}
			count = rep.ReadInt32 ();
			if (count > 0)
			{
				ret.rvelocity = new List<Vector3D> ();
			}
			for(int i=0;i<count;i++)
			{
				Vector3D vector = new Vector3D ();
				vector.X = rep.ReadSingle ();
				vector.Y = rep.ReadSingle ();
				vector.Z = rep.ReadSingle ();
				ret.rvelocity.Add (vector);
			}
			count = rep.ReadInt32();
			if (count > 0)
			{
				ret.velocity = new List<Vector3D> ();
			}
			for(int i=0;i<count;i++)
			{
				Vector3D vector = new Vector3D ();
				vector.X = rep.ReadSingle ();
				vector.Y = rep.ReadSingle ();
				vector.Z = rep.ReadSingle ();
				ret.velocity.Add (vector);
			}
			// The second group starts here, in the same brotation, boffset, bvelocity, brvelocity
			// order that Write uses.
			count = rep.ReadInt32 ();
			if (count > 0)
			{
				ret.brotation = new List<Vector3D> ();
			}
			for(int i=0;i<count;i++)
			{
				Vector3D vector = new Vector3D ();
				vector.X = rep.ReadSingle ();
				vector.Y = rep.ReadSingle ();
				vector.Z = rep.ReadSingle ();
				ret.brotation.Add (vector);
			}
			count = rep.ReadInt32 ();
			if (count > 0)
			{
				ret.boffset = new List<Vector3D> ();
			}
			for(int i=0;i<count;i++)
			{
				Vector3D vector = new Vector3D ();
				vector.X = rep.ReadSingle ();
				vector.Y = rep.ReadSingle ();
				vector.Z = rep.ReadSingle ();
				ret.boffset.Add (vector);
			}
			count = rep.ReadInt32 ();
			if (count > 0)
			{
				ret.bvelocity = new List<Vector3D> ();
			}
			for(int i=0;i<count;i++)
			{
				Vector3D vector = new Vector3D ();
				vector.X = rep.ReadSingle ();
				vector.Y = rep.ReadSingle ();
				vector.Z = rep.ReadSingle ();
				ret.bvelocity.Add (vector);
			}
			count = rep.ReadInt32 ();
			if (count > 0)
			{
				ret.brvelocity = new List<Vector3D> ();
			}
			for(int i=0;i<count;i++)
			{
				Vector3D vector = new Vector3D ();
				vector.X = rep.ReadSingle ();
				vector.Y = rep.ReadSingle ();
				vector.Z = rep.ReadSingle ();
				ret.brvelocity.Add (vector);
			}
			return ret;
		}
		/// <summary>
		/// Produces the layout Read expects. Any change to the fields or their order here must be
		/// mirrored in Read, or every later field is read from the wrong offset.
		/// </summary>
		public void Write(BinaryWriter rep)
		{
			rep.Write ((int)state);
			rep.Write (position.X);
			rep.Write (position.Y);
			rep.Write (position.Z);
			// A null previous position is replaced by position, so the stream always holds six
			// floats at this point.
			if (previousPosition != null) {
				rep.Write (previousPosition.X);
				rep.Write (previousPosition.Y);
				rep.Write (previousPosition.Z);
			} else {
				rep.Write (position.X);
				rep.Write (position.Y);
				rep.Write (position.Z);
			}
			rep.Write (frame);
			// A name shorter than 64 characters is right-padded with spaces. For example, "bowl"
			// becomes "bowl" followed by 60 spaces. Read always takes exactly 64 characters, so a
			// name must fit in 64 for the fields after it to line up.
			string padded = this.animation;
			while (padded.Length < 64) {
				padded = padded + " ";
			}
			rep.Write (padded.ToCharArray ());
			// Lists are written in a fixed order: offset, rotation, rvelocity, velocity, then
			// brotation, boffset, bvelocity, brvelocity.
			if (offset != null) {
				rep.Write (offset.Count);
				for (int i = 0; i < offset.Count; i++) {
					rep.Write (offset [i].X);
					rep.Write (offset [i].Y);
					rep.Write (offset [i].Z);
				}
			} else {
				// A null list writes a count of 0, the same bytes as an empty list.
				rep.Write (0);
			}
			if (rotation != null) {
				rep.Write (rotation.Count);
				for (int i = 0; i < rotation.Count; i++) {
					rep.Write (rotation [i].X);
					rep.Write (rotation [i].Y);
					rep.Write (rotation [i].Z);
				}
			} else {
				rep.Write (0);
			}
			if (rvelocity != null) {
				rep.Write (rvelocity.Count);
				for (int i = 0; i < rvelocity.Count; i++) {
					rep.Write (rvelocity [i].X);
					rep.Write (rvelocity [i].Y);
					rep.Write (rvelocity [i].Z);
				}
			} else {
				rep.Write (0);
			}
			if (velocity != null) {
				rep.Write (velocity.Count);
				for (int i = 0; i < velocity.Count; i++) {
					rep.Write (velocity [i].X);
					rep.Write (velocity [i].Y);
					rep.Write (velocity [i].Z);
				}
			} else {
				rep.Write (0);
			}
			if (brotation != null) {
				rep.Write (brotation.Count);
				for (int i = 0; i < brotation.Count; i++) {
					rep.Write (brotation [i].X);
					rep.Write (brotation [i].Y);
					rep.Write (brotation [i].Z);
				}
			} else {
				rep.Write (0);
			}
			if (boffset != null) {
				rep.Write (boffset.Count);
				for (int i = 0; i < boffset.Count; i++) {
					rep.Write (boffset [i].X);
					rep.Write (boffset [i].Y);
					rep.Write (boffset [i].Z);
				}
			} else {
				rep.Write (0);
			}
			if (bvelocity != null) {
				rep.Write (bvelocity.Count);
				for (int i = 0; i < bvelocity.Count; i++) {
					rep.Write (bvelocity [i].X);
					rep.Write (bvelocity [i].Y);
					rep.Write (bvelocity [i].Z);
				}
			} else {
				rep.Write (0);
			}
			if (brvelocity != null) {
				rep.Write (brvelocity.Count);
				for (int i = 0; i < brvelocity.Count; i++) {
					rep.Write (brvelocity [i].X);
					rep.Write (brvelocity [i].Y);
					rep.Write (brvelocity [i].Z);
				}
			} else {
				rep.Write (0);
			}
		}

		/// <summary>
		/// Used by Read and Copy, which set every field themselves after construction.
		/// </summary>
		public StumpsReplay()
		{
		}

		/// <summary>
		/// Builds new lists and passes each vector through its Copy method, so later additions or
		/// removals on the stumps' own lists do not change this record's lists. A null list on the
		/// stumps stays null here.
		/// </summary>
		public StumpsReplay(Stumps obj)
			: base()
		{
			// A missing previous position is kept as null here; Write later emits position in its
			// place.
			if (obj.PreviousPosition != null) {
				this.previousPosition = obj.PreviousPosition.Copy ();
			} else {
				this.previousPosition = null;
			}
			this.position = obj.Position.Copy ();
			this.animation = obj.Animation;
			this.frame = obj.Frame;
			this.state = obj.State;
			if (obj.offset != null) {
				offset = new List<Vector3D> ();
				for (int i = 0; i < obj.offset.Count; i++) {
					offset.Add (obj.offset [i].Copy ());
				}
			}
			if (obj.rotation != null) {
				rotation = new List<Vector3D> ();
				for (int i = 0; i < obj.rotation.Count; i++) {
					rotation.Add (obj.rotation [i].Copy ());
				}
			}
			if (obj.rvelocity != null) {
				rvelocity = new List<Vector3D> ();
				for (int i = 0; i < obj.rvelocity.Count; i++) {
					rvelocity.Add (obj.rvelocity [i].Copy ());
				}
			}
			if (obj.velocity != null) {
				velocity = new List<Vector3D> ();
				for (int i = 0; i < obj.velocity.Count; i++) {
					velocity.Add (obj.velocity [i].Copy ());
				}
			}
			if (obj.brotation != null) {
				brotation = new List<Vector3D> ();
				for (int i = 0; i < obj.brotation.Count; i++) {
					brotation.Add (obj.brotation [i].Copy ());
				}
			}
			if (obj.boffset != null) {
				boffset = new List<Vector3D> ();
				for (int i = 0; i < obj.boffset.Count; i++) {
					boffset.Add (obj.boffset [i].Copy ());
				}
			}
			if (obj.bvelocity != null) {
				bvelocity = new List<Vector3D> ();
				for (int i = 0; i < obj.bvelocity.Count; i++) {
					bvelocity.Add (obj.bvelocity [i].Copy ());
				}
			}
			if (obj.brvelocity != null) {
				brvelocity = new List<Vector3D> ();
				for (int i = 0; i < obj.brvelocity.Count; i++) {
					brvelocity.Add (obj.brvelocity [i].Copy ());
				}
			}
		}
		/// <summary>
		/// Builds a new record with its own lists for each non-null list and each element passed
		/// through Copy. Null lists and a null previous position stay null, while position is
		/// copied unconditionally.
		/// </summary>
		public override GameObjectReplay Copy()
		{
			StumpsReplay ret = new StumpsReplay ();
			ret.position = position.Copy ();
			if (previousPosition != null) {
				ret.previousPosition = previousPosition.Copy ();
			} else {
				ret.previousPosition = null;
			}
			ret.animation = this.animation;
			ret.frame = this.frame;
			ret.state = this.state;
			if (offset != null) {
				ret.offset = new List<Vector3D> ();
				for (int i = 0; i < offset.Count; i++) {
					ret.offset.Add (offset [i].Copy ());
				}
			}
			if (rotation != null) {
				ret.rotation = new List<Vector3D> ();
				for (int i = 0; i < rotation.Count; i++) {
					ret.rotation.Add (rotation [i].Copy ());
				}
			}
			if (rvelocity != null) {
				ret.rvelocity = new List<Vector3D> ();
				for (int i = 0; i < rvelocity.Count; i++) {
					ret.rvelocity.Add (rvelocity [i].Copy ());
				}
			}
			if (velocity != null) {
				ret.velocity = new List<Vector3D> ();
				for (int i = 0; i < velocity.Count; i++) {
					ret.velocity.Add (velocity [i].Copy ());
				}
			}
			if (brotation != null) {
				ret.brotation = new List<Vector3D> ();
				for (int i = 0; i < brotation.Count; i++) {
					ret.brotation.Add (brotation [i].Copy ());
				}
			}
			if (boffset != null) {
				ret.boffset = new List<Vector3D> ();
				for (int i = 0; i < boffset.Count; i++) {
					ret.boffset.Add (boffset [i].Copy ());
				}
			}
			if (bvelocity != null) {
				ret.bvelocity = new List<Vector3D> ();
				for (int i = 0; i < bvelocity.Count; i++) {
					ret.bvelocity.Add (bvelocity [i].Copy ());
				}
			}
			if (brvelocity != null) {
				ret.brvelocity = new List<Vector3D> ();
				for (int i = 0; i < brvelocity.Count; i++) {
					ret.brvelocity.Add (brvelocity [i].Copy ());
				}
			}

			return ret;
		}
	}
}
