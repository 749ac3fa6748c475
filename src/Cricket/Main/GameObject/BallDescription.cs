/*
 * Holds a ball's sprite sheet name, radius and mass as a serializable object whose properties can
 * each be changed after construction.
 */
using System;
namespace Cricket.Main.GameObject
{
	[Serializable]
	public class BallDescription
	{
		private float radius;
		private float mass;
		private string spritesheet;

		/// <summary>
		/// Sets the defaults; the setters do no checking, so zero, negative or null values are
		/// stored unchanged.
		/// </summary>
		public BallDescription()
		{
			spritesheet = "ball";
			radius = 1.45f;
			mass = 5.125f;
		}

		public string Spritesheet
		{
			get
			{
				return spritesheet;
			}
			set { spritesheet = value; }
		}

		public float Radius
		{
			get
			{
				return radius;
			}
			set { radius = value; }
		}

		public float Mass
		{
			get
			{
				return mass;
			}
			set { mass = value; }
		}
	}
}
