/*
 * Holds an object's sprite lookup keys (sheet, sprite, animation, frame), its position and
 * previous position, and a list of GameObjectReplay snapshots. AddReplay appends a snapshot of the
 * current state, and SetReplay restores one either by index or directly, so a list must be
 * assigned through Replay before either is used. Width and Height read the current frame's size
 * through SpritesheetManager and wrap an out-of-range frame first. Update, Render, Stop and the
 * collision callback do nothing here, so subclasses can override them.
 */
using System;
using System.Collections.Generic;
using Cricket.Utility.Maths;
using Resources.Sprites;

namespace Cricket.Main.GameObject
{
	[Serializable()]
	public class GameObject
	{
		protected string id;

		protected string sheet;
		protected string sprite;
		public string animation;
		public string prevAnimation;
		public int prevFrame;
		protected int frame;

		/// <summary>
		/// Because this field is marked NonSerialized, binary serialization skips it and it is null
		/// after deserialization until Replay assigns a list.
		/// </summary>
		[NonSerialized]
		public List<GameObjectReplay> replay;

		/// <summary>
		/// Current position, exposed as Position.
		/// </summary>
		protected Vector3D abt;
		protected Vector3D previousPosition;

		protected float timer;
		protected float alpha;

		/// <summary>
		/// A null PreviousPosition in the snapshot stays null here, and the PreviousPosition getter
		/// rebuilds it from Position on the next read.
		/// </summary>
		public virtual void SetReplay(int index)
		{
			previousPosition = replay[index].PreviousPosition != null ? replay[index].PreviousPosition.Copy() : null;
			abt = replay[index].Position.Copy();
			animation = replay[index].Animation;
			frame = replay[index].Frame;
		}

		public virtual void SetReplay(GameObjectReplay r)
		{
			previousPosition = r.PreviousPosition != null ? r.PreviousPosition.Copy() : null;
			abt = r.Position.Copy();
			animation = r.Animation;
			frame = r.Frame;
		}

		public virtual void AddReplay()
		{
			GameObjectReplay r = new GameObjectReplay(this);
			replay.Add(r);
		}

		public List<GameObjectReplay> Replay
		{
			get
			{
				return replay;
			}
			set
			{
				replay = value;
			}
		}

		public virtual float Width
		{
			get
			{
				try
				{
					if (SpritesheetManager.Instance.FindSpriteSheet(sheet))
					{
						// A frame past the last one is wrapped back into range and stored, so
						// reading Width changes frame. For example, frame 7 with FrameCount 5
						// becomes 2.
						if (SpritesheetManager.Instance.FindSpriteSheet(sheet) && frame > SpritesheetManager.Instance.GetSpriteSheet(sheet).Sprites[sprite].Animations[animation].FrameCount - 1)
						{
							frame %= SpritesheetManager.Instance.GetSpriteSheet(sheet).Sprites[sprite].Animations[animation].FrameCount;
						}
						return SpritesheetManager.Instance.GetSpriteSheet(sheet).Sprites[sprite].Animations[animation].Frames[frame].Width;
					}
					return 0;
				}
				catch (Exception)
				{
					// This is reached when any lookup throws, for example on a missing sprite or
					// animation key, and the width is then reported as 0.
					return 0;
				}
			}
		}

		public virtual float Height
		{
			get
			{
				try
				{
					if (SpritesheetManager.Instance.FindSpriteSheet(sheet))
					{
						// Height uses the same frame wrapping and the same fallback to 0 as Width.
						if (SpritesheetManager.Instance.FindSpriteSheet(sheet) && frame > SpritesheetManager.Instance.GetSpriteSheet(sheet).Sprites[sprite].Animations[animation].FrameCount - 1)
						{
						frame %= SpritesheetManager.Instance.GetSpriteSheet(sheet).Sprites[sprite].Animations[animation].FrameCount;	
						}				
						return SpritesheetManager.Instance.GetSpriteSheet(sheet).Sprites[sprite].Animations[animation].Frames[frame].Height;
					}
					return 0;
				}
				catch (Exception)
				{
					return 0;
				}
			}
		}

		public GameObject()
		{
			id = "DefaultGameObject";
			alpha = 1;
		}

		public float Alpha
		{
			get
			{
				return alpha;
			}
			set
			{
				alpha = value;
			}
		}

		public string Name
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
			}
		}

		public string Sheet
		{
			get
			{
				return sheet;
			}
			set
			{
				sheet = value;
			}
		}

		public string Sprite
		{
			get
			{
				return sprite;
			}
			set
			{
				sprite = value;
			}
		}

		public virtual string Animation
		{
			get
			{
				return animation;
			}
			set
			{
				animation = value;
			}
		}

		public int Frame
		{
			get
			{
				return frame;
			}
			set
			{
				frame = value;
			}
		}

		public virtual int Frames
		{
			get
			{
				// A result of -1 marks an animation name that is not among the sprite's
				// animations.
				if (SpritesheetManager.Instance.GetSpriteSheet(sheet).Sprites[sprite].Animations.ContainsKey(animation))
				{
					return SpritesheetManager.Instance.GetSpriteSheet(sheet).Sprites[sprite].Animations[animation].FrameCount;
				}
				return -1;
			}
		}

		public Vector3D PreviousPosition
		{
			get
			{
				// On first read this is filled with a copy of Position, or with a new Vector3D
				// when Position is null, so callers get a value instead of null.
				if (previousPosition == null)
				{
					previousPosition = Position != null ? Position.Copy() : new Vector3D();
				}
				return previousPosition;
			}
			set
			{
				previousPosition = value;
			}
		}

		/// <summary>
		/// Returns Position plus back times PreviousPosition.Sub(Position), which extends along the
		/// last step. With back = 0 the result is Position.
		/// </summary>
		public Vector3D PrevPosition(int back)
		{
			if (PreviousPosition != null)
			{
				Vector3D diff = PreviousPosition.Sub(Position);
				return Position.Add(diff.Multiply(back));
			}

			return Position;
		}

		public Vector3D Position
		{
			get
			{
				return abt;
			}
			set
			{
				abt = value;
			}
		}

		public virtual void Stop()
		{
		}

		public virtual void GameObjectCollisionCallBack(GameObject obj)
		{
		}

		public virtual void Update(float ratio, bool constrain = false)
		{
		}

		public virtual void Render(float ratio)
		{
		}
	}
}
