using Microsoft.Xna.Framework;
using SimpleEngine;


namespace GameOfDeath
{
    /// <summary>
    /// Moves a brush model by Euler integration each frame and mirrors the result into the model's
    /// Position.
    /// </summary>
    public class GDBrushMover : SEProcessable, ITranslatable
    {
        protected GDBrushModel brushModel = null;
        protected Vector3 position = new Vector3(0, 0, 0); // the current position of the graphic model with respect to its instance buffer.
        protected Vector3 velocity = new Vector3(0, 0, 0); // changment in position as a function of time, disregarding acceleration.
        protected Vector3 acceleration = new Vector3(0, 0, 0); // changment in velocity, as a result of acceleration, as a function of time.
        protected bool useAcceleration = false;
public long lastTime;

        public virtual GDBrushModel BrushModel
        {
            get { return brushModel; }
            set { brushModel = value; }
        }

        public virtual Vector3 Position
        {
            get { return position; }
            // Setting Position also moves the model, so brushModel must be set before this setter
            // is used.
            set 
            { 
                position = value; 
                brushModel.Position = position;
            }
        }
        public virtual Vector3 Velocity
        {
            get { return velocity; }
            set { velocity = value; }
        }
        public virtual Vector3 Acceleration
        {
            get { return acceleration; }
            // Assigning any acceleration, even zero, switches on the accelerated branch for good;
            // nothing here switches it back off.
            set 
            { 
                useAcceleration = true;
                acceleration = value;
            }
        }

        public GDBrushMover(GDBrushModel bm)
        {
            brushModel = bm;
            name = "GDBrushMover_" + SECore.ObjectCounter;
        }
        public GDBrushMover(GDBrushModel bm, string _name)
        {
            brushModel = bm;
            name = _name;
        }
        /// <summary>
        /// lastTime is seeded here so the first MoverProcessProxy step measures time from Start,
        /// not from zero.
        /// </summary>
        public override void Start(long now)
        {
            base.Start(now);
lastTime = now;
        }
        public override bool Process(long now)
        {
            base.Process(now);
            if (terminated)
                return true;
            // Uses the engine's frame time rather than now, e.g. 16 ms of elapsed time gives secs
            // = 0.016.
            float secs = SECore.elapsedTime / 1000.0f;
            // Euler method of integration.
            if (useAcceleration)
            {
                position = position + (velocity * secs); // pos = previous_pos + (velocity * secs) => S1 = S0 + ((V0 * secs)
                velocity = velocity + (acceleration * secs); // velocity = previous_velocity + (accel * secs) => V1 = V0 + ((A0 * secs)
            }
            else //apply uniform velocity 
                position = position + (velocity * secs);
            brushModel.Position = position;
            return false;
        }
        /// <summary>
        /// Same step as Process but timed from lastTime, skipping base.Process, so a subclass can
        /// move without running the base per-frame work twice.
        /// </summary>
        public bool MoverProcessProxy(long now)
        {
            if (terminated)
                return true;
            // Example: lastTime 1000, now 1033 gives secs = 0.033.
            long msdif = now - lastTime;
            lastTime = now;
            float secs = msdif / 1000.0f;
            // Euler method of integration.
            if (useAcceleration)
            {
                position = position + (velocity * secs); // pos = previous_pos + (velocity * secs) => S1 = S0 + ((V0 * secs)
                velocity = velocity + (acceleration * secs); // velocity = previous_velocity + (accel * secs) => V1 = V0 + ((A0 * secs)
            }
            else //apply uniform velocity 
                position = position + (velocity * secs);
            brushModel.Position = position;
            return false;
        }

    }
}
