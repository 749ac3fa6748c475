/*
 * Holds one serializable camera setup. Height1 and From1 can blend linearly, by Time, from their
 * stored value toward a zoom target.
 */
using System;
using Cricket.Utility.Maths;

namespace Cricket.Main.GameObject.Config
{
  [Serializable]
  public class CameraConfig
  {
    public enum CameraZoomSpeed
    {
      Linear,
      Quadratic
    }

    private float height1;
    private float from1;

    public string Name;
    public float Time;
    public CameraZoomSpeed Speed;

    public float Height1
    {
      get 
      {
        // ZoomToHeightFrom keeps its float.MinValue sentinel unless a zoom is set. For example,
        // height1 10, target 30 and Time 0.25 give 10*0.75 + 30*0.25 = 15.
        if(this.ZoomToHeightFrom > float.MinValue)
          return this.height1 * (1.0f - this.Time) + this.ZoomToHeightFrom * this.Time;
        return this.height1;
      }
      set { this.height1 = value; }
    }
    public float Height2;
    public float From1
    {
      get 
      {
        if(this.ZoomToEyeFrom > float.MinValue)
          return this.from1 * (1.0f - this.Time) + this.ZoomToEyeFrom * this.Time;
        return this.from1;
      }
      set { this.from1 = value; }
    }
    public float From2;
    public float Back;
    public int Key;
    public bool Dynamic;

    public float ZoomToHeightFrom = float.MinValue;
    public float ZoomToEyeFrom = float.MinValue;
  }
}
