/*
 * Models one raindrop that spawns at a random point above the field, falls under gravity with a
 * capped fall speed, and can be written to and restored from a binary stream. A shared static
 * random generator drives the spawn values in Init. Init acts only when given a GameInstance, so
 * the parameterless constructor, which passes null, leaves the drop unplaced with init false.
 */
using System;
using System.IO;
using Cricket.Utility.Maths;
using Utility.Graphics;
using OpenTK.Graphics.ES20;
using Cricket.Resources.Maths;

namespace Cricket.Main.GameObject
{
  [Serializable]
  public class Rain
  {
    private Vector3D position;
    private float length;
    private Vector3D velocity;
    private int index;
    public bool init;

    /// <summary>
    /// Writes seven floats and one int in the exact order Load reads them. The init flag is not
    /// written, so a loaded drop has init false.
    /// </summary>
    public void Save(BinaryWriter dat)
    {
      dat.Write(position.X);
      dat.Write(position.Y);
      dat.Write(position.Z);
      dat.Write(length);
      dat.Write(velocity.X);
      dat.Write(velocity.Y);
      dat.Write(velocity.Z);
      dat.Write(index);
    }

    public static Rain Load(BinaryReader dat)
    {
      var r = new Rain();
      r.position = new Vector3D(dat.ReadSingle(), dat.ReadSingle(), dat.ReadSingle());
      r.length = dat.ReadSingle();
      r.velocity = new Vector3D(dat.ReadSingle(), dat.ReadSingle(), dat.ReadSingle());
      r.index = dat.ReadInt32();
      return r;
    }

    private Vector3D p1 = new Vector3D();
    private Vector3D p2 = new Vector3D();

    public Rain()
    {
      this.Init(null);
    }

    public void Init(GameInstance Parent)
    {
      if (Parent == null)
        return;

      this.init = true;
      var x = Field.Instance(Parent).eX - Field.Instance(Parent).sX;
      var y = Field.Instance(Parent).eY - Field.Instance(Parent).sY;
      // X and Y fall within the field rectangle from sX/sY to eX/eY. The height is 200 plus a
      // random offset of up to 200.
      this.position = new Vector3D(Field.Instance(Parent).sX + (float)Rain.r.Next((int)x), Field.Instance(Parent).sY + (float)Rain.r.Next((int)y), 200f + (float)Rain.r.Next(200));
      this.length = 10 + Rain.r.Next(10);
      // Z speed is -2.455 times 0.5 plus 1.5 times a random fraction. For example, a fraction of
      // 0.5 gives -2.455 * 1.25 = -3.07, which the cap in Update later raises to -2.
      this.velocity = new Vector3D(0, 0, -2.455f * (0.5f + 1.5f * (float)Rain.r.NextDouble()));

      if (Parent != null && Pitch.Instance(Parent).Description != null && Pitch.Instance(Parent).Description.Wind != null)
        this.velocity = this.velocity.Add(Pitch.Instance(Parent).Description.Wind.Multiply(0.1f));

      // Picks one of four variants by taking the draw modulo 4.
      this.index = Rain.r.Next() % 4;
    }

    public Rain(Vector3D p, float l, Vector3D v)
    {
      this.position = p;
      this.length = l;
      this.velocity = v;
    }

    public Vector3D Position
    {
      get
      {
        return this.position;
      }
      set
      {
        this.position = value;
      }
    }

    public Vector3D Velocity
    {
      get
      {
        return this.velocity;
      }
      set
      {
        this.velocity = value;
      }
    }

    public float Length
    {
      get
      {
        return this.length;
      }
      set
      {
        this.length = value;
      }
    }

    public bool IsTouchingGround
    {
      get
      {
        return (double) this.position.Z <= 0.0;
      }
    }

    public void Update(float ms)
    {
      this.position = this.position.Add(this.velocity.Multiply(ms));
      this.velocity = this.velocity.Add(Cricket.Main.Physics.Physics.ApplyGravity(0.00982f).Multiply(ms));
      // Update moves the drop with the old velocity before clamping, so a Z velocity below -2 is
      // used for one step and only then raised to -2.
      if ((double) this.velocity.Z >= -2.0)
        return;
      this.velocity.Z = -2f;
    }

    private void Project(float x, float y, float z, float cx, float cy, float cz, Vector3D p)
    {
      p.X = x;
      p.Y = y;
      p.Z = z;
    }

    public void Render()
    {
      var tail = this.velocity.Normalize().Multiply(length);
      var end = this.position.Add(tail);
    }

    private static MersenneTwister r = global::Cricket.Resources.Maths.Random.Rand;
  }
}
