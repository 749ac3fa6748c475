/*
 * Eases a value linearly in two legs, from Start to InTarget and then from InTarget to OutTarget,
 * after which Done turns true and Value stays put. Direction tracks the leg (1, then -1, then 0)
 * and Time restarts at zero for each leg.
 */
using System;

namespace CricketHeroesAndroid.Resources2.Maths
{
    public class EaseWatcher
    {
        public float Value;
        public float Start;

        public float InTarget;
        public float OutTarget;
        public float InFactor;
        public float OutFactor;
        public int Direction;
        public float InTime;
        public float OutTime;
        public float Time;

        public EaseWatcher(float _start, float _inTarget, float _inFactor, float _inTime, float _outTarget, float _outFactor, float _outTime)
        {
            Start = _start;
            Value = Start;

            InTarget = _inTarget;
            InFactor = _inFactor;
            InTime = _inTime;

            OutTarget = _outTarget;
            OutFactor = _outFactor;
            OutTime = _outTime;

            Direction = 1;

            Time = 0;
        }

        public bool Done { get { return (Direction == 0); } }
        public float Watch { get { return Value; } }

        public void Update(float ms)
        {
            if (Direction == 1)
            {
                // The factor scales elapsed ms, so with factor 1.5 and InTime 40 this leg takes
                // about 26.7 ms.
                Time += ms * InFactor;
                // Clamping to 1 lands Value exactly on InTarget in the final step even if Time
                // overshoots.
                float interp = System.Math.Min(1, Time / InTime);

                Value = Start + (InTarget - Start) * interp;

                if (Time >= InTime)
                {
                    // Overshoot past InTime is dropped, so the out leg starts from zero.
                    Time = 0;
                    Direction = -1;
                }
            }
            else if (Direction == -1)
            {
                Time += ms * OutFactor;
                float interp = System.Math.Min(1, Time / OutTime);

                Value = InTarget + (OutTarget - InTarget) * interp;

                if (Time >= OutTime)
                {
                    Time = 0;
                    Direction = 0;
                }
            }
        }
    }
}
