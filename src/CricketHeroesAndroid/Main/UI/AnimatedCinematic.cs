/*
 * Plays a camera move around an animated model: an EaseWatcher drives the camera's height on the Y
 * axis while Update advances it, and once the move finishes the model spins about Z. Render sets
 * up 3D projection, one light and colour material, draws the model, then turns lighting off again.
 */
using System;
using Cricket.Main;
using Cricket.Utility.Maths;
using OpenTK.Graphics.ES11;
using Utility.Graphics;
using Cricket.Main.GameObject;
using CricketHeroesAndroid.Resources2.Maths;

namespace CricketHeroesAndroid.Main.UI
{
    public class AnimatedCinematic
    {
        [NonSerialized] public EaseWatcher watcher;
        [NonSerialized] public Resources.Models.AnimatedModel Model;
        public GameInstance Parent;
        public float rotation;

        public AnimatedCinematic(Resources.Models.AnimatedModel model, GameInstance parent)
        {
            Model = model;
            Parent = parent;

            // Camera Y goes from -50 up to 150, then settles back to 80; see EaseWatcher for the
            // timing of each leg.
            watcher = new EaseWatcher(-50, 150, 1.5f, 40.0f, 80, 1.0f, 15);
        }

        public void Update(float ms)
        {
            watcher.Update(ms);

            if (watcher.Done)
                rotation += 0.01f * ms;
        }

        public void Render()
        {
            OpenGL.Init3D(60, 1, 10000);
            Parent.LookAt(0, watcher.Watch, 0, 0, 0, 0, 0, 0, 1);

            GL.Light(All.Light0, All.Ambient, TimeManager.Ambient.array);
            GL.Light(All.Light0, All.Position, new float[] { 50, 50, -50, 1 });
            GL.Light(All.Light0, All.Diffuse, new float[] { 0.5f, 0.5f, 0.1f, 1.0f });
            GL.ShadeModel(All.Smooth);

            GL.Enable(All.ColorMaterial);
            GL.Enable(All.Lighting);
            GL.Enable(All.Light0);

            Model.Render3D(Parent, new Vector3D(0, 0, rotation), Vector3D.Zero, "base", 0.0f, false);

            GL.Disable(All.ColorMaterial);
            GL.Disable(All.Lighting);
            GL.Disable(All.Light0);

            OpenGL.Stop3D();
        }
    }
}
