/*
 * Simulates a burst of particles held in parallel lists, where index a in position, prevPosition,
 * velocity, rand and rand2 describes the same particle, so every removal must touch all five lists
 * together. The counted constructor starts every particle at one point with a random direction in
 * the X/Y plane. Update then moves each particle, raises its Y velocity and decays its rand value
 * until the particle expires. IsDead turns true once none remain, and Render draws nothing.
 */
using System;
using System.Collections.Generic;
using Cricket.Resources.Maths;
using Cricket.Utility.Maths;
using OpenTK.Graphics.ES11;
using Utility.Graphics;

namespace Cricket.Main.GameObject
{
	[Serializable]
	public class Particle : Cricket.Main.GameObject.GameObject
	{
        public Particle() : base()
		{
            rand = new List<float>();
			colour = new Colour(0.5f, 0.5f, 0.9f, 0.75f);
		}

        public Colour Colour
		{
			get
			{
				return colour;
			}
			set
			{
				colour = value;
			}
		}

        public Particle(int count, Vector3D p, float speed, float decay, float size) : base()
		{
            rand = new List<float>();
            rand2 = new List<float>();
			colour = new Colour(0.5f, 0.5f, 0.9f, 0.75f);

			prevPosition = new List<Vector3D>();
			position = new List<Vector3D>();
			velocity = new List<Vector3D>();

			this.decay = decay;
			this.size = size;

			for (int a = 0; a < count; a++)
			{
				position.Add(p.Copy());
				prevPosition.Add(p.Copy());

				// rand starts between 0.75 and 1 and is the lifetime value that Update tests; with
				// decay 0.9, a start of 0.75 falls to 0.01 or below after 41 updates.
				rand.Add(0.75f + ((float)r.NextDouble() * 0.25f));
				rand2.Add(1 + (float)r.NextDouble());

				float angle = (float)(r.NextDouble() * Math.PI * 2);
				Vector3D v = new Vector3D((float)Math.Cos(angle) * speed, (float)Math.Sin(angle) * speed, speed);
				velocity.Add(v);
			}
		}

		public bool IsDead
		{
			get
			{
				// The parameterless constructor leaves position null, so such a particle counts as
				// dead.
				return position == null || position.Count == 0;
			}
		}

		[NonSerialized]
		private static MersenneTwister r = Cricket.Resources.Maths.Random.Rand;

        protected List<Vector3D> position, prevPosition, velocity;
        protected Colour colour;
        protected List<float> rand, rand2;
        protected float decay, size;

		public override void Update(float ratio, bool constrain = false)
		{
			// The loop runs backwards so RemoveAt does not shift the indices still to be visited.
			for (int a = position.Count - 1; a >= 0; a--)
			{
				if (velocity[a].Y < 2)
				{
					velocity[a] = velocity[a].Add(new Vector3D(0, 0.1f, 0));
				}

				prevPosition[a] = position[a].Copy();
				position[a] = position[a].Add(velocity[a].Multiply(ratio));
				rand[a] *= decay;
				rand2[a] *= decay;

				if (rand[a] <= 0.01f)
				{
					position.RemoveAt(a);
					velocity.RemoveAt(a);
					prevPosition.RemoveAt(a);
					rand.RemoveAt(a);
					rand2.RemoveAt(a);
				}
			}
		}

		public override void Render(float ratio)
		{
		}
	}
}
