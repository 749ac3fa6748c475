/*
 * Turns a ball's per-frame state (angles and their increments, velocity, position, previous
 * position, direction, animation name and frame) into a replay record, and moves it to and from a
 * binary stream. A record is built from a live Ball, read with Read, or duplicated with Copy.
 * Write and Read must keep the same field order, because the stream holds values only, with no
 * names or lengths. IsSame compares two records within a small tolerance.
 */
using System;
using System.IO;
using Cricket.Main.GameObject;
using Cricket.Utility;
using Cricket.Utility.Maths;
using SkiaSharp;

namespace Cricket.Main.GameObject
{
	[Serializable]
	public class BallReplay : GameObjectReplay
	{
		public Ball.BallState state;
		public float angleInc;
		public float angleInc2;
		public float angleInc3;
		public float angle;
		public float angle2;
		public float angle3;
		public Vector3D velocity;

		/// <summary>
		/// Returns true only when the state matches exactly, each angle and increment differs by at
		/// most 0.01, and velocity and position pass their own IsSame. For example, angle 1.000
		/// against 1.009 still matches, but against 1.02 it does not. The first mismatch returns at
		/// once.
		/// </summary>
		public bool IsSame(BallReplay r)
		{
			if (this.state != r.state)
			{
				return false;
			}

			if (Math.Abs(angleInc - r.angleInc) > 0.01f)
			{
				return false;
			}

			if (Math.Abs(angleInc2 - r.angleInc2) > 0.01f)
			{
				return false;
			}

			if (Math.Abs(angleInc3 - r.angleInc3) > 0.01f)
			{
				return false;
			}

			if (Math.Abs(angle - r.angle) > 0.01f)
			{
				return false;
			}

			if (Math.Abs(angle2 - r.angle2) > 0.01f)
			{
				return false;
			}

			if (Math.Abs(angle3 - r.angle3) > 0.01f)
			{
				return false;
			}

			if (Math.Abs(angle - r.angle) > 0.01f)
			{
				return false;
			}

			if (!velocity.IsSame(r.velocity))
			{
				return false;
			}

			if (!position.IsSame(r.Position))
			{
				return false;
			}

			return true;
		}

		public void Write(BinaryWriter rep)
		{
			// The enum is written as an int so Read can cast it back.
			rep.Write((int)state);
			rep.Write(angleInc);
			rep.Write(angleInc2);
			rep.Write(angleInc3);
			rep.Write(angle);
			rep.Write(angle2);
			rep.Write(angle3);
			rep.Write(velocity.X);
			rep.Write(velocity.Y);
			rep.Write(velocity.Z);
			rep.Write(position.X);
			rep.Write(position.Y);
			rep.Write(position.Z);
			// A missing direction is written as the single marker -999 instead of three floats, so
			// the record length varies; Read checks the first float for this marker.
			if (direction != null)
			{
				rep.Write(direction.X);
				rep.Write(direction.Y);
				rep.Write(direction.Z);
			}
			else
			{
				rep.Write(-999f);
			}

			// With no previous position, the current one is written in its place, so a record read
			// back has a previous position equal to its position.
			if (this.previousPosition != null)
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

			rep.Write(frame);
			// The name is padded with spaces to 64 characters because Read takes exactly 64
			// characters back.
			String padded = animation;
			while (padded.Length < 64)
			{
				padded = padded + " ";
			}

			rep.Write(padded.ToCharArray());
		}

		public static BallReplay Read(BinaryReader rep)
		{
			BallReplay replay = new BallReplay();
			replay.state = (Ball.BallState)rep.ReadInt32();
			replay.angleInc = rep.ReadSingle();
			replay.angleInc2 = rep.ReadSingle();
			replay.angleInc3 = rep.ReadSingle();
			replay.angle = rep.ReadSingle();
			replay.angle2 = rep.ReadSingle();
			replay.angle3 = rep.ReadSingle();
			replay.velocity = new Vector3D();
			replay.velocity.X = rep.ReadSingle();
			replay.velocity.Y = rep.ReadSingle();
			replay.velocity.Z = rep.ReadSingle();
			// The direction block is read only when Game.IVERSION is 3000 or more. When the first
			// float is the -999 marker, direction stays unset and the next float belongs to
			// position.
			if (Game.IVERSION > 2999)
			{
				float x = rep.ReadSingle();
				if ((int)x != -999)
				{
					replay.direction = new Vector3D();
					replay.direction.X = x;
					replay.direction.Y = rep.ReadSingle();
					replay.direction.Z = rep.ReadSingle();
				}
			}

			replay.position = new Vector3D();
			// The previous position is always allocated here, whereas the Ball constructor and
			// Copy can leave it null.
			replay.previousPosition = new Vector3D();
			replay.position.X = rep.ReadSingle();
			replay.position.Y = rep.ReadSingle();
			replay.position.Z = rep.ReadSingle();
			replay.previousPosition.X = rep.ReadSingle();
			replay.previousPosition.Y = rep.ReadSingle();
			replay.previousPosition.Z = rep.ReadSingle();
			replay.frame = rep.ReadInt32();
			var animationChars = new char[64];
			// Trim below strips the spaces Write added, along with any leading or trailing
			// whitespace in the name itself.
			animationChars = rep.ReadChars(64);
			replay.animation = "";
			for (int i = 0; i < 64; i++)
			{
				replay.animation = replay.animation + animationChars[i].ToString();
			}

			replay.animation = replay.animation.Trim();
			return replay;
		}

		public BallReplay()
		{
		}

		/// <summary>
		/// Takes vectors through their Copy method rather than holding the ball's own instances.
		/// </summary>
		public BallReplay(Ball obj)
		{
			this.previousPosition = obj.PreviousPosition != null ? obj.PreviousPosition.Copy() : null;
			this.position = obj.Position.Copy();
			this.animation = obj.Animation;
			this.frame = obj.Frame;
			this.state = obj.State;
			this.angleInc = obj.AngleInc;
			this.angleInc2 = obj.AngleInc2;
			this.angleInc3 = obj.AngleInc3;
			this.angle = obj.angle;
			this.angle2 = obj.angle2;
			this.angle3 = obj.angle3;
			this.velocity = obj.Velocity.Copy();
		}

		/// <summary>
		/// Unlike the Ball constructor, this also carries over direction, and keeps it null when
		/// the source has none.
		/// </summary>
		public override GameObjectReplay Copy()
		{
			BallReplay replay = new BallReplay();
			replay.position = position.Copy();
			replay.previousPosition = this.previousPosition != null ? this.previousPosition.Copy() : null;
			replay.animation = this.animation;
			replay.frame = this.frame;
			replay.angle = this.angle;
			replay.angle2 = this.angle2;
			replay.angle3 = this.angle3;
			replay.angleInc = this.angleInc;
			replay.angleInc2 = this.angleInc2;
			replay.angleInc3 = this.angleInc3;
			replay.velocity = this.velocity.Copy();
			replay.direction = this.direction != null ? this.direction.Copy() : null;
			replay.state = this.state;
			return replay;
		}
	}
}
