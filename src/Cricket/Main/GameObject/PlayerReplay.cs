/*
 * Records one player's state for a replay frame. The constructor taking a Player snapshots that
 * player, IsSame tells whether two snapshots differ, and Copy duplicates one. Write and Read move
 * a snapshot through a fixed binary layout, so both must keep the same field order and sizes.
 * HitDir and PrevFrame are not written, so after Read, HitDir is null and PrevFrame is 0.
 */
using System;
using Cricket.Main;
using Cricket.Utility.Maths;
using System.IO;

namespace Cricket.Main.GameObject
{
	[Serializable]
	public class PlayerReplay : GameObjectReplay
	{
		public PlayerReplay()
		{
		}

		public float DX
		{
			get;
			set;
		}

		public float DY
		{
			get;
			set;
		}

		public float DZ
		{
			get;
			set;
		}

		public Vector3D Dive
		{
			get;
			set;
		}

		public Vector3D AtDefense
		{
			get;
			set;
		}

		public Vector3D HitDir
		{
			get;
			set;
		}

		public string PrevAnimation
		{
			get;
			set;
		}

		public int PrevFrame
		{
			get;
			set;
		}

		public float TweenTime
		{
			get;
			set;
		}

        /// <summary>
        /// Only previous and current positions, animation, Dive, frame and the velocity components
        /// are compared, and animation must be non-null. Direction, AtDefense, HitDir,
        /// PrevAnimation, PrevFrame and TweenTime are ignored.
        /// </summary>
        public bool IsSame(PlayerReplay r)
		{
			// Previous positions count only when both sides have one.
			if (previousPosition != null && r.previousPosition != null)
			{
				if (!previousPosition.IsSame(r.previousPosition))
				{
					return false;
				}
			}
			if (!position.IsSame(r.position))
			{
				return false;
			}
			if (!animation.Equals(r.animation))
			{
				return false;
			}
			// The Dive check is one-sided: a Dive here with none in r differs, but no Dive here
			// with one in r passes.
			if (Dive != null && r.Dive != null)
			{
                if (!Dive.IsSame(r.Dive))
				{
					return false;
				}
			}
			if (Dive != null && r.Dive == null)
			{
				return false;
			}
			if (frame != r.frame)
			{
				return false;
			}
			// Velocity components match within 0.01, so 1.005 and 1.0 count as the same.
			if (Math.Abs(DX - r.DX) > 0.01f)
			{
				return false;
			}
			if (Math.Abs(DY - r.DY) > 0.01f)
			{
				return false;
			}
			if (Math.Abs(DZ - r.DZ) > 0.01f)
			{
				return false;
			}
			return true;
		}

		public PlayerReplay(Player obj)
		{
			// Vectors are copied so later changes to the player do not alter the snapshot;
			// TweenTime is not taken from the player and stays 0.
			previousPosition = obj.PreviousPosition != null ? obj.PreviousPosition.Copy() : null;
			position = obj.Position.Copy();
			animation = obj.Animation;
			PrevAnimation = obj.prevAnimation;
			PrevFrame = obj.prevFrame;
			frame = obj.Frame;
			DX = obj.Velocity != null ? obj.Velocity.X : 0f;
			DY = obj.Velocity != null ? obj.Velocity.Y : 0f;
			DZ = obj.Velocity != null ? obj.Velocity.Z : 0f;
			Direction = obj.catchDir != null ? obj.catchDir.Copy() : null;
			AtDefense = obj.atDefense != null ? obj.atDefense.Copy() : null;
			HitDir = obj.HitDir != null ? obj.HitDir.Copy() : null;
			Dive = obj.diveVector != null ? obj.diveVector.Copy() : null;
		}

		public override GameObjectReplay Copy()
		{
			PlayerReplay p = new PlayerReplay();
			p.position = position.Copy();
			p.previousPosition = previousPosition != null ? previousPosition.Copy() : null;
			p.animation = animation;
			p.frame = frame;
			p.DX = DX;
			p.DY = DY;
			p.DZ = DZ;
			p.Dive = Dive != null ? Dive.Copy() : null;
			p.Direction = Direction != null ? Direction.Copy() : null;
			p.AtDefense = AtDefense != null ? AtDefense.Copy() : null;
			p.HitDir = HitDir != null ? HitDir.Copy() : null;
			p.PrevFrame = PrevFrame;
			p.PrevAnimation = PrevAnimation;
			p.TweenTime = TweenTime;
			return p;
		}

        public void Write(BinaryWriter rep)
        {

            rep.Write(position.X);
            rep.Write(position.Y);
            rep.Write(position.Z);

            // A missing previous position is written as the current one, so Read always produces a
            // non-null previousPosition.
            if (previousPosition != null)
            {

                rep.Write(previousPosition.X);
                rep.Write(previousPosition.Y);
                rep.Write(previousPosition.Z);

            }
            else
            {

                rep.Write(position.X);
                rep.Write(position.Y);
                rep.Write(position.Z);

            }

            // Each optional vector is written as an Int32 flag: 1 followed by three floats, or 0
            // alone. Read expects exactly 1 before reading the floats.
            if (Dive != null)
            {
                rep.Write(1);
                rep.Write(Dive.X);
                rep.Write(Dive.Y);
                rep.Write(Dive.Z);
            }
            else
            {
                rep.Write(0);
            }

            if (AtDefense != null)
            {
                rep.Write(1);
                rep.Write(AtDefense.X);
                rep.Write(AtDefense.Y);
                rep.Write(AtDefense.Z);
            }
            else
            {
                rep.Write(0);
            }

            if (Direction != null)
            {
                rep.Write(1);
                rep.Write(Direction.X);
                rep.Write(Direction.Y);
                rep.Write(Direction.Z);
            }
            else
            {
                rep.Write(0);
            }

            rep.Write(frame);

            rep.Write(DX);
            rep.Write(DY);
            rep.Write(DZ);

            // Names are padded with spaces to 64 chars because Read takes exactly 64; a longer
            // name is written whole and shifts every later field. Writer and reader must use the
            // same encoding, since ReadChars counts characters.
            string replayAnimation = animation;
            while (replayAnimation.Length < 64)
            {
                replayAnimation += " ";
            }
            rep.Write(replayAnimation.ToCharArray());

            // A null PrevAnimation is written as blanks, which Read turns back into null.
            replayAnimation = PrevAnimation ?? "";
            while (replayAnimation.Length < 64)
            {
                replayAnimation += " ";
            }
            rep.Write(replayAnimation.ToCharArray());

            rep.Write(TweenTime);
        }

        public static PlayerReplay Read(BinaryReader rep)
        {
            PlayerReplay ret = new PlayerReplay();
            ret.position = new Vector3D();
            ret.previousPosition = new Vector3D();
            ret.position.X = rep.ReadSingle();
            ret.position.Y = rep.ReadSingle();
            ret.position.Z = rep.ReadSingle();

            ret.previousPosition.X = rep.ReadSingle();
            ret.previousPosition.Y = rep.ReadSingle();
            ret.previousPosition.Z = rep.ReadSingle();

            int presentFlag = rep.ReadInt32();
            if (presentFlag == 1)
            {
                ret.Dive = new Vector3D();
                ret.Dive.X = rep.ReadSingle();
                ret.Dive.Y = rep.ReadSingle();
                ret.Dive.Z = rep.ReadSingle();
            }
            presentFlag = rep.ReadInt32();
            if (presentFlag == 1)
            {
                ret.AtDefense = new Vector3D();
                ret.AtDefense.X = rep.ReadSingle();
                ret.AtDefense.Y = rep.ReadSingle();
                ret.AtDefense.Z = rep.ReadSingle();
            }
            presentFlag = rep.ReadInt32();
            if (presentFlag == 1)
            {
                ret.Direction = new Vector3D();
                ret.Direction.X = rep.ReadSingle();
                ret.Direction.Y = rep.ReadSingle();
                ret.Direction.Z = rep.ReadSingle();
            }
            ret.frame = rep.ReadInt32();
            ret.DX = rep.ReadSingle();
            ret.DY = rep.ReadSingle();
            ret.DZ = rep.ReadSingle();

            char[] nameChars = new char[64];
            nameChars = rep.ReadChars(64);
            ret.animation = "";
            for (int a = 0; a < 64; a++)
            {
                ret.animation += nameChars[a].ToString();
            }
            // Trim removes the padding, and also any spaces the name itself began or ended with.
            ret.animation = ret.animation.Trim();

            nameChars = new char[64];
            nameChars = rep.ReadChars(64);
            ret.PrevAnimation = "";
            for (int a = 0; a < 64; a++)
            {
                ret.PrevAnimation += nameChars[a].ToString();
            }
            ret.PrevAnimation = ret.PrevAnimation.Trim();

            if (ret.PrevAnimation.Length == 0)
            {
                ret.PrevAnimation = null;
            }
            ret.TweenTime = rep.ReadSingle();

            return ret;
        }
	}
}
