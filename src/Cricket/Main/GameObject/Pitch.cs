/*
 * Keeps one pitch per GameInstance in a static dictionary: Instance creates it on first request
 * and ClearInstances drops it. Render builds a textured quad for the pitch and stores it in
 * ModelCache under "pitch" when no such entry exists. Unless told to skip drawing, it then picks a
 * texture by game mode and draws the model with alpha blending. In Test mode with a pitch texture
 * id, it lays that texture over the pitch. In a replay or with udrs set, it can add a translucent
 * box along the stumps' line.
 */
using System;
using System.Collections.Generic;
using Cricket.Main.UI;
using Cricket.Resources.Maths;
using Cricket.Utility.Maths;
using OpenTK.Graphics.ES11;
using Resources.Models;
using Utility.Graphics;

namespace Cricket.Main.GameObject
{
	[Serializable]
	public class Pitch : GameObject
	{
		public static bool practice = false;
		public static GameInstance.GameMode mode = GameInstance.GameMode.None;

		public Pitch() : base()
		{
			alpha = 1;
			id = "Pitch";
			sheet = "pitch";
			sprite = "pitch";
			animation = "base";
			frame = 0;
			// With the current constants abt becomes (-40, -100, 0), which is half the pitch width
			// and length, negated.
			abt = new Vector3D(-PitchDescription.PITCH_WIDTH / 2, -PitchDescription.PITCH_LENGTH / 2, 0);
		}

		public PitchDescription Description
		{
			get
			{
				return description;
			}
			set
			{
				description = value;
				// value must be non-null because its Spritesheet is read; the new sheet only
				// affects the model when it is next built.
				sheet = value.Spritesheet;
			}
		}

        protected PitchDescription description;

        public static Colour darkGreen = new Colour(0f, 0.35f, 0f, 0.25f);

        public Vector3D rotation = new Vector3D();
        public Vector3D translation = new Vector3D();

        private static Dictionary<GameInstance, Pitch> pitchInstance = new Dictionary<GameInstance, Pitch>();

        /// <summary>
        /// The first call for a given instance creates its pitch, and later calls return that same
        /// object until ClearInstances removes it.
        /// </summary>
        public static Pitch Instance(GameInstance Parent)
		{
			if (!pitchInstance.ContainsKey(Parent))
			{
				pitchInstance.Add(Parent, new Pitch());
			}
			return pitchInstance[Parent];
		}

		public static void ClearInstances(GameInstance instance)
		{
			// Matching keys are gathered first because removing from the dictionary while
			// enumerating its Keys would throw.
			List<GameInstance> forDeletion = new List<GameInstance>();
			foreach (GameInstance g in pitchInstance.Keys)
			{
				if (g == instance)
				{
					forDeletion.Add(g);
				}
			}
			foreach (GameInstance g in forDeletion)
			{
				pitchInstance.Remove(g);
			}
		}

		public override void GameObjectCollisionCallBack(GameObject obj)
		{
		}

		public override void Update(float ratio, bool constrain = false)
		{
			base.Update(ratio, false);
		}

        public void Render(float ratio, GameInstance Parent, bool ignore = false)
		{
			AnimatedModel model = ModelCache.FetchModel("pitch");

			// The model is built only when the cache has no "pitch" entry, so later changes to
			// Position or sheet do not reshape it while that entry exists.
			if (model == null)
			{
                float x = Position.X;
                float y = Position.Y;
                // farX and farY hold far-edge coordinates, not sizes. With X = -40 and
                // PITCH_WIDTH 80, farX is 40.
                float farX = x + PitchDescription.PITCH_WIDTH;
                float farY = y + PitchDescription.PITCH_LENGTH;

                float x1 = 0;
                float x2 = x1 + 0.29296875f;

                float y1 = 0;
                float y2 = y1 + 0.76171875f;

                IsoModel iso = new IsoModel();
                iso.Texture = global::Resources.Textures.TextureManager.Instance.GetTexture(global::Resources.Sprites.SpritesheetManager.Instance.GetSpriteSheet(sheet).Texture,true);
                iso.AddQuad(0.000001f, new Vector3D(x, y, 0.1f), new Vector3D(farX, y, 0.1f), new Vector3D(farX, farY, 0.1f), new Vector3D(x, farY, 0.1f), new Vector2D(x1, y1), new Vector2D(x2, y1), new Vector2D(x2, y2), new Vector2D(x1, y2), 1);
                iso = iso.Triangulate(0.00001f);

                AnimatedModel builtModel = new AnimatedModel(iso, false);
                builtModel.Texture = iso.Texture;
                builtModel.Prepare(true, false, false);
                builtModel.AlphaTest = false;

                ModelCache.AddModel("pitch", builtModel);
			}

			// With ignore set, a call only makes sure the cached model exists and draws nothing.
			if (ignore)
			{
				return;
			}

            AnimatedModel pitch = ModelCache.FetchModel("pitch");

            // The texture is chosen by mode on each call: Beach and HongKongSixes have their own
            // images, and every other mode uses the default one.
            if (Parent.Mode == GameInstance.GameMode.Beach)
			{
                pitch.Texture = global::Utility.Graphics.Bitmap.ToTexture(Game.APPFOLDER + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "pitch_beach.png", 1.0f);
			}
            else if (Parent.Mode == GameInstance.GameMode.HongKongSixes)
            {
                pitch.Texture = global::Utility.Graphics.Bitmap.ToTexture(Game.APPFOLDER + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "pitch_sixes.png", 1.0f);
            }
            else
            {
                pitch.Texture = global::Utility.Graphics.Bitmap.ToTexture(Game.APPFOLDER + Game.PATH_SEPARATOR + "textures" + Game.PATH_SEPARATOR + "pitch_default.png", 1.0f);
            }

            // Blending is on only around this draw and is switched off afterwards, so later draws
            // are not blended.
            GL.Enable(All.Blend);
            GL.BlendFunc(All.SrcAlpha, All.OneMinusSrcAlpha);

            pitch.Render3D(Parent, rotation, translation, "base", 0, false, false, false, true);

            GL.Disable(All.Blend);

			// The overlay runs only in Test mode when pitchId holds at least one id, and it binds
			// the first entry.
			if (Parent.mode == GameInstance.GameMode.Test && Parent.pitchId != null && Parent.pitchId.Length > 0)
			{
				float overlayLift = 0.1f;
				// The overlay is lifted 0.1 along Z, and the matching Translate after the quad
				// undoes it, leaving the matrix as it was.
				GL.Translate(0, 0, overlayLift);

				// Depth test and depth writes are off so the overlay shows over the pitch without
				// hiding later geometry; both are restored after the quad.
				GL.Disable(All.DepthTest);
				GL.DepthMask(false);

				OpenGL.SetColour(Colour.White, false);
				GL.Enable(All.Blend);
				GL.BlendFunc(All.SrcAlpha, All.OneMinusSrcAlpha);

				GL.Enable(All.Texture2D);
				GL.BindTexture(All.Texture2D, Parent.pitchId[0]);

                if (Parent.IsFlipped)
                {

                    OpenGL.RenderPolygon(new float[,]{
                { Pitch.Instance(Parent).Position.X, Pitch.Instance(Parent).Position.Y },
                { Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH, Pitch.Instance(Parent).Position.Y },
                { Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH, Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH },
                { Pitch.Instance(Parent).Position.X, Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH } });
                }
                else
                {

                    OpenGL.RenderPolygon(new float[,]{
                { Pitch.Instance(Parent).Position.X, Pitch.Instance(Parent).Position.Y },
                { Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH, Pitch.Instance(Parent).Position.Y },
                { Pitch.Instance(Parent).Position.X + PitchDescription.PITCH_WIDTH, Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH },
                { Pitch.Instance(Parent).Position.X, Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH } });

                }

				OpenGL.SetColour(Colour.White, false);

				GL.Disable(All.Texture2D);
				GL.Disable(All.Blend);

				GL.Enable(All.DepthTest);
				GL.DepthMask(true);

				GL.Translate(0, 0, -overlayLift);

				// The state count is checked first so PeekIntoState is read only on a non-empty
				// stack, and the delivery's puff is drawn only when it exists.
				if (Parent.state.Count > 0 && Parent.PeekIntoState.GetType() == typeof(GameStateDeliver))
				{
					if (((GameStateDeliver)Parent.PeekIntoState).puff != null)
					{
						((GameStateDeliver)Parent.PeekIntoState).puff.Render(ratio);
					}
				}
			}

			// When hitPadReplay is set, this draws a box 6 units wide from the first stump's X
			// along the full pitch length, with depth writes off so it does not hide later draws.
			bool isReplaying = Parent.state.Count > 0 && Parent.PeekIntoState.GetType() == typeof(GameStateReplay);
			if (isReplaying || Parent.udrs)
			{
				if (Parent.hitPadReplay)
				{
					GL.DepthMask(false);

					OpenGL.DrawBox((int)Parent.stump[0].Position.X, (int)Pitch.Instance(Parent).Position.Y, (int)Parent.stump[0].Position.X + 6, (int)Pitch.Instance(Parent).Position.Y + PitchDescription.PITCH_LENGTH, Theme.TransparentLightBlue);

					GL.DepthMask(true);
				}
			}
        }
	}
}
