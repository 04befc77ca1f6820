/*
 * Particle sprite for a directional burst. The constructor sets additive blending and rotates the
 * sprite to face one of four directions. Activate scatters the sprite around a fixed point, gives
 * it a random velocity pointing away in its direction, restarts its animation and marks it alive.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using FlatRedBall;
using FlatRedBall.Input;
using FlatRedBall.Graphics;


namespace PrismaticXNA
{
    class Transitioner : Particle
    {
        private DirectionType mDirection;
        /// <summary>
        /// Subtracted only from the x position in the NORTH case.
        /// </summary>
        private static int CENTER_OFFSET = 20;    //The offset from the upper left to the center of the object

        public Transitioner(FlatRedBall.Sprite sprite, DirectionType direction)
            : base(sprite)
        {
            mDirection = direction;
            this.mVisibleRepresentation.BlendOperation = BlendOperation.Add;

            switch( mDirection )
            {
                case DirectionType.NORTH:
                    break;
                
                case DirectionType.WEST:
                    // Rotations are quarter turns from NORTH: WEST π/2, SOUTH π and EAST 3π/2.
                    mVisibleRepresentation.RotationZ = (float)Math.PI/2;
                    break;
                
                case DirectionType.SOUTH:
                    mVisibleRepresentation.RotationZ = (float)Math.PI;
                    break;
                
                case DirectionType.EAST:
                    mVisibleRepresentation.RotationZ = 1.5f * (float)Math.PI;
                    break;
            }
        }

        public void Activate(int time)
        {
            //Set defaults based on direction
            switch( mDirection )
            {
                case DirectionType.NORTH:
                    // time sets both the distance from (265, 300) and the random spread, since
                    // Next() % (time * 2) lies between 0 and 2·time − 1. With time 10, a NORTH
                    // particle's x falls between 235 and 254. time must be positive, because zero
                    // makes every case's modulus divide by zero.
                    mVisibleRepresentation.X = 265 - time + FlatRedBall.FlatRedBallServices.Random.Next() % (time * 2) - CENTER_OFFSET;
                    mVisibleRepresentation.Y = 300 + time;
                    mVisibleRepresentation.XVelocity = (float)(FlatRedBall.FlatRedBallServices.Random.NextDouble() * 100 - 50);
                    // Speed away from the center is 50 to 100 along the travel axis, and the
                    // sideways component is −50 to 50; the other directions mirror this.
                    mVisibleRepresentation.YVelocity = (float)(50 + FlatRedBall.FlatRedBallServices.Random.NextDouble() * 50);
                    break;

                case DirectionType.SOUTH:
                    mVisibleRepresentation.X = 265 - time + FlatRedBall.FlatRedBallServices.Random.Next() % (time * 2);
                    mVisibleRepresentation.Y = 300 - time;
                    mVisibleRepresentation.XVelocity = (float)(FlatRedBall.FlatRedBallServices.Random.NextDouble() * 100 - 50);
                    mVisibleRepresentation.YVelocity = (float)(-50 - FlatRedBall.FlatRedBallServices.Random.NextDouble() * 50);
                    break;

                case DirectionType.EAST:
                    mVisibleRepresentation.X = 265 + time;
                    mVisibleRepresentation.Y = 300 - time + FlatRedBall.FlatRedBallServices.Random.Next() % (time * 2) + 12;
                    mVisibleRepresentation.XVelocity = (float)(50 + FlatRedBall.FlatRedBallServices.Random.NextDouble() * 50);
                    mVisibleRepresentation.YVelocity = (float)(FlatRedBall.FlatRedBallServices.Random.NextDouble() * 100 - 50);
                    break;

                case DirectionType.WEST:
                    mVisibleRepresentation.X = 265 - time - 6;
                    mVisibleRepresentation.Y = 300 - time + FlatRedBall.FlatRedBallServices.Random.Next() % (time * 2) - 12;
                    mVisibleRepresentation.XVelocity = (float)(- 50 - FlatRedBall.FlatRedBallServices.Random.NextDouble() * 50);
                    mVisibleRepresentation.YVelocity = (float)(FlatRedBall.FlatRedBallServices.Random.NextDouble() * 100 - 50);
                    break;
            }

            mVisibleRepresentation.Animate = true;
            mVisibleRepresentation.CurrentFrameIndex = 0;
            mVisibleRepresentation.Visible = true;
            // Setting isAlive marks the particle as in use again after the sprite has been reset.
            isAlive = true;
        }


    }
}
