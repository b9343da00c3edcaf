/*
 * Moves a brush while adding the public Acceleration field to Velocity once per Process call,
 * unscaled by elapsed time, before the base integration.
 */
using Microsoft.Xna.Framework;
using SimpleEngine;


namespace GameOfDeath
{
    public class GDBrushPointPhysics : GDBrushMover
    {
        /// <summary>
        /// Hides the base Acceleration property, so assigning it here never turns on the base
        /// class's time-scaled acceleration.
        /// </summary>
        public Vector3 Acceleration = new Vector3(0.0f, 0.0f, 0.0f);

        public GDBrushPointPhysics(GDBrushModel _model) : base(_model){}
        public GDBrushPointPhysics(GDBrushModel _model, string _name) : base(_model, _name){}

        public override bool Process(long now)
        {
            Velocity += Acceleration;
            base.Process(now);
            if (terminated)
                return true;
            return false;
        }
        public override void End()
        {
            base.End();
        }
    }
}
