/*
 * Simulates a burst of droplets stored as parallel lists, with one entry per droplet in each of
 * position, prevPosition, velocity, life and rand. The counted constructor fills the lists. Update
 * moves every droplet under gravity and removes finished ones from all five lists at once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Cricket.Utility.Maths;
using Cricket.Resources.Maths;

namespace Cricket.Main.GameObject
{
  [Serializable]
  public class Splash : GameObject
  {
    public List<Vector3D> position;
    public List<Vector3D> prevPosition;
    protected List<Vector3D> velocity;
    protected global::Utility.Graphics.Colour colour;
    protected List<float> rand;
    protected List<float> life;

    public Splash()
    {
      this.rand = new List<float>();
      this.life = new List<float>();
      this.colour = new global::Utility.Graphics.Colour(0.5f, 0.5f, 0.9f, 0.75f);
    }

    public global::Utility.Graphics.Colour Colour
    {
      get{ return this.colour;}
      set{ this.colour = value;}
    }
    
    public Splash(int count, Vector3D p, float speed, float mod, int lmod = 6)
    {
      this.rand = new List<float>();
      this.colour = new global::Utility.Graphics.Colour(0.5f, 0.5f, 0.9f, 0.75f);

      this.prevPosition = new List<Vector3D>();
      this.position = new List<Vector3D>();
      this.velocity = new List<Vector3D>();
      this.life = new List<float>();

      for (int i = 0; i < count; i++)
      {
        this.position.Add(p.Copy());
        this.position[i].Z = 0;
        this.prevPosition.Add(this.position[i].Copy());
        this.rand.Add(0.75f + (float)r.NextDouble() * 0.25f);
        var angleX = (float)(r.NextDouble() * System.Math.PI * 2.0);
        var angleY = (float)(r.NextDouble() * System.Math.PI * 2.0);

        // The horizontal direction mixes two independent angles and is normalized to length speed.
        // The upward Z part is set after normalizing, so it adds to that length.
        var v = new Vector3D((float)System.Math.Cos(angleX), (float)System.Math.Sin(angleY), 0.0f).Normalize().Multiply(speed);
        v.Z = (0.5f + (float)r.NextDouble() * 1.0f) * speed;
        this.velocity.Add(v);

        // With the default lmod of 6 and a non-negative draw, life lies between 10 and just under
        // 16. Update counts it down by ratio.
        this.life.Add(10f + (float)r.Next() % (float)lmod);
      }
    }

    public bool IsDead
    {
      // The parameterless constructor leaves position null, so such a splash counts as dead at
      // once.
      get { return this.position == null || this.position.Count == 0; }
    }

    public override void Update(float ratio, bool constrain = false)
    {
      // Walks backward so that RemoveAt does not shift droplets still to be visited.
      for (int i = this.position.Count - 1; i >= 0; i--)
      {
        this.velocity[i] = this.velocity[i].Add(Cricket.Main.Physics.Physics.ApplyGravity(0.00982f).Multiply(ratio));
        this.prevPosition[i] = this.position[i].Copy();
        this.position[i] = this.position[i].Add(this.velocity[i].Multiply(ratio));
        this.life[i] -= ratio;


        // A droplet ends when it is at or below Z 0 while moving down, or when its life runs out.
        // Requiring downward motion keeps a droplet that is still rising from being removed at Z
        // 0.
        if ((this.position[i].Z <= 0 && this.velocity[i].Z < 0) || this.life[i] <= 0)
        {
          this.position.RemoveAt(i);
          this.prevPosition.RemoveAt(i);
          this.velocity.RemoveAt(i);
          this.life.RemoveAt(i);
          this.rand.RemoveAt(i);
        }
      }
    }

    public override void Render(float ratio)
    {

    }

    private static MersenneTwister r = global::Cricket.Resources.Maths.Random.Rand;
  }
}
