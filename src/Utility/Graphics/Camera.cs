/*
 * Keeps a first-person camera's position and its roll, pitch and heading, and turns them into the
 * OpenGL ES 1.1 modelview matrix. Rotate and the angle setters wrap the angles and recompute the
 * look direction, and MoveForward and MoveUp shift the origin. None of these touch GL; they only
 * raise the update flag, and the matrix is rebuilt on the next Update call. The constructors set
 * the 3D projection and enable depth testing, so a GL context must be current when a Camera is
 * created.
 */
using Cricket.Utility.Maths;
using System;
using OpenTK.Graphics.ES11;


namespace Utility.Graphics
{
	[System.Serializable()]
	public class Camera
	{
		protected static Camera activeCamera;
		
		protected float fov;
		protected float nearZ;
		protected float farZ;
		protected float roll;
		protected float pitch;
		protected float heading;

		protected Vector3D origin;
		protected Vector3D up;
		protected Vector3D lookat;
		
		/// <summary>
		/// Raised by every move or rotation and cleared by Update, so any number of changes between
		/// two Update calls costs one matrix rebuild.
		/// </summary>
		protected bool update;

		protected float[] modelView;

		public Camera()
		{
			fov = 60.0f;
			nearZ = 0.1f;
			farZ = 100.0f;
			update = false;
			roll = 0.0f;
			pitch = 0.0f;
			heading = 0.0f;
			
			origin = new Vector3D(0.0f, 0.0f, 10.0f);
			lookat = new Vector3D(0.0f, 0.0f, -1.0f);
			up = new Vector3D(0.0f, 1.0f, 0.0f);

			OpenGL.Init3D(60.0f, 1.0f, 10000.0f, false);

			modelView = new float[16];

			OpenTK.Graphics.ES11.GL.Enable(All.DepthTest);
		}
		public Camera(float f, float nz, float fz)
		{
			fov = f;
			nearZ = nz;
			farZ = fz;
			update = false;
			roll = 0.0f;
			pitch = 0.0f;
			heading = 0.0f;

			origin = new Vector3D(0.0f, 0.0f, 10.0f);
			lookat = new Vector3D(0.0f, 0.0f, -1.0f);
			up = new Vector3D(0.0f, 1.0f, 0.0f);

			OpenGL.Init3D(fov, nearZ, farZ, false);

			modelView = new float[16];

			OpenTK.Graphics.ES11.GL.Enable(All.DepthTest);
		}

		public static Camera ActiveCamera
		{
			get { return Camera.activeCamera; }
			set { Camera.activeCamera = value; }
		}

		public Vector3D AlignRight
		{
			get
			{
				// Reads whatever modelview GL holds at call time, which need not be this camera's.
				OpenTK.Graphics.ES11.GL.GetFloat(All.ModelviewMatrix, modelView);
				// Elements 0, 4 and 8 are the first row of the column-major matrix: the view's
				// right axis in world space.
				Vector3D right = new Vector3D(modelView[0], modelView[4], modelView[8]);
				return right.Normalize();
			}
		}

		public Vector3D AlignUp
		{
			get
			{
				OpenTK.Graphics.ES11.GL.GetFloat(All.ModelviewMatrix, modelView);
				Vector3D up = new Vector3D(modelView[1], modelView[5], modelView[9]);
				return up.Normalize();
			}
		}

		public float FOV
		{
			get { return fov; }
			set { fov = value; }
		}

		public float NearZ
		{
			get { return nearZ; }
			set { nearZ = value; }
		}

		public float FarZ
		{
			get { return farZ; }
			set { farZ = value; }
		}

		public float Roll
		{
			get { return roll; }
			// Rotating by zero keeps the new value but wraps it, recomputes lookat and flags a
			// rebuild.
			set { roll = value; Rotate(0.0f, 0.0f, 0.0f); }
		}

		public float Pitch
		{
			get { return pitch; }
			set { pitch = value; Rotate(0.0f, 0.0f, 0.0f); }
		}

		public float Heading
		{
			get { return heading; }
			set { heading = value; Rotate(0.0f, 0.0f, 0.0f); }
		}

		public Vector3D Origin
		{
			get { return origin; }
			set { origin = value; update = true; }
		}

		public virtual void MoveForward(float speed)
		{
			origin.X += lookat.X * speed;
			origin.Y += lookat.Y * speed;
			origin.Z += lookat.Z * speed;
			update = true;
		}

		public virtual void MoveUp(float speed)
		{
			// Subtracts, so a positive speed lowers the origin on Y.
			origin.Y -= speed;
			update = true;
		}

		public virtual void Rotate(float mr, float mp, float mh)
		{
			update = true;
			roll = roll + mr;
			pitch = pitch + mp;
			heading = heading + mh;

			// Each angle is wrapped by one step only: heading 370 becomes 10, but 800 becomes 440
			// and stays out of range.
			if (roll < -180.0f)
				roll = roll + 360.0f;
			else if (roll >= 180.0f)
				roll = roll - 360.0f;

			if (pitch < -180.0f)
				pitch = pitch + 360.0f;
			else if (pitch >= 180.0f)
				pitch = pitch - 360.0f;

			if (heading < 0.0f)
				heading = heading + 360.0f;
			else if (heading >= 360.0f)
				heading = heading - 360.0f;

			float cosHeading = (float)System.Math.Cos((double)heading * System.Math.PI / 180.0);
			float sinHeading = (float)System.Math.Sin((double)heading * System.Math.PI / 180.0);
			float cosPitch = (float)System.Math.Cos((double)pitch * System.Math.PI / 180.0);
			float sinPitch = (float)System.Math.Sin((double)pitch * System.Math.PI / 180.0);

			// Roll does not enter the look vector, and its length is 1. Heading 0 with pitch 0
			// gives (0, 0, -1), the default; heading 90 gives (1, 0, 0).
			lookat.X = sinHeading * cosPitch;
			lookat.Z = -cosHeading * cosPitch;
			lookat.Y = sinPitch;
		}

		public virtual void Update()
		{
			if (update)
			{
				update = false;
				OpenGL.SetMatrixMode(All.Modelview);
				OpenTK.Graphics.ES11.GL.LoadIdentity();

				// GL post-multiplies, so vertices are translated by -origin first, then turned by
				// heading, pitch and roll.
				OpenTK.Graphics.ES11.GL.Rotate(roll, 0, 0, 1);
				OpenTK.Graphics.ES11.GL.Rotate(pitch, -1, 0, 0);
				OpenTK.Graphics.ES11.GL.Rotate(heading, 0, 1, 0);

				OpenTK.Graphics.ES11.GL.Translate(-origin.X, -origin.Y, -origin.Z);
			}
		}
	}
}
