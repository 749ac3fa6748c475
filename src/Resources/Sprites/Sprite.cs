/*
 * Models a sprite as a set of named animations, each an ordered list of frames. Sprite keys its
 * animations by name, and SpriteAnimation keeps each added frame's ID equal to its position in the
 * list, renumbering the frames after a removal.
 */
using System;
using System.Collections.Generic;

namespace Resources.Sprites 
{
    [Serializable()]
    public class Sprite
    {
        string name;
        /// <summary>
        /// Keyed by each animation's Name as it was when the animation was added, so renaming an
        /// animation afterwards leaves it under its old key.
        /// </summary>
        Dictionary<string, SpriteAnimation> animationList;

        public Sprite()
        {
            name = "";
            animationList = new Dictionary<string, SpriteAnimation>();
        }

        public Sprite(string newName)
        {
            name = newName;
            animationList = new Dictionary<string, SpriteAnimation>();
        }

        public string Name
        {
            set { name = value; }
            get { return name; }
        }

        public Dictionary<string, SpriteAnimation> Animations
        {
            get { return animationList; }
        }

        public int AnimationCount
        {
            get { return animationList.Keys.Count; }
        }

        public void AddAnimation(SpriteAnimation animation)
        {
            // A null animation is ignored, and one whose name is already present replaces the
            // stored entry instead of throwing.
            if (animation != null)
            {
                if(!animationList.ContainsKey(animation.Name))
                    animationList.Add(animation.Name, animation);
                else
                    animationList[animation.Name] = animation;
            }
        }

        public void RemoveAnimation(SpriteAnimation animation)
        {
            // Removal goes by name, so any animation with the same Name removes the stored one,
            // even if it is a different instance.
            if (animationList.ContainsKey(animation.Name))
                animationList.Remove(animation.Name);
        }

        public void ClearAnimations()
        {
            animationList.Clear();
        }
    }

    [Serializable()]
    public class SpriteAnimation
    {
        string name;
        List<SpriteFrame> frameList;

        public SpriteAnimation()
        {
            name = "";
            frameList = new List<SpriteFrame>();
        }

        public SpriteAnimation(string newName)
        {
            name = newName;
            frameList = new List<SpriteFrame>();
        }

        public string Name
        {
            set { name = value; }
            get { return name; }
        }

        public List<SpriteFrame> Frames
        {
            // The setter swaps in the list as given, without renumbering frame IDs.
            set { frameList = value; }
            get { return frameList; }
        }

        public int FrameCount
        {
            get { return frameList.Count; }
        }

        public void AddFrame(SpriteFrame frame)
        {
            // The ID is the index the frame is about to take: with three frames present, the new
            // frame gets 3.
            frame.ID = frameList.Count;
            frameList.Add(frame);
        }

        public void RemoveFrame(SpriteFrame frame)
        {
            frameList.Remove(frame);
            // Renumbers the remaining frames so each ID again equals its index; removing ID 1 from
            // IDs 0, 1, 2 leaves IDs 0, 1.
            for (int c = 0; c < frameList.Count; c++)
                frameList[c].ID = c;
        }

        public void ClearFrames()
        {
            frameList.Clear();
        }
    }
}
