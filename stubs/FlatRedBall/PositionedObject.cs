// Stand-in for the FlatRedBall engine (not available here): the positioned-object base that
// sprites, texts, the camera and drawable batches share, and its list types.
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FlatRedBall
{
    public class PositionedObject
    {
        public Vector3 Position;
        public Vector3 Velocity;

        public float X { get { return Position.X; } set { Position.X = value; } }
        public float Y { get { return Position.Y; } set { Position.Y = value; } }
        public float Z { get { return Position.Z; } set { Position.Z = value; } }
        public float XVelocity { get { return Velocity.X; } set { Velocity.X = value; } }
        public float YVelocity { get { return Velocity.Y; } set { Velocity.Y = value; } }
        /// <summary>
        /// Fraction of the velocity lost per second.
        /// </summary>
        public float Drag { get; set; }
        public float RotationZ { get; set; }

        internal void UpdatePosition(float seconds)
        {
            Position += Velocity * seconds;
            Velocity -= Velocity * System.Math.Min(1, Drag * seconds);
        }
    }

    public class SpriteList : Math.PositionedObjectList<Sprite>
    {
    }
}

namespace FlatRedBall.Math
{
    public class PositionedObjectList<T> : List<T> where T : PositionedObject
    {
    }
}
