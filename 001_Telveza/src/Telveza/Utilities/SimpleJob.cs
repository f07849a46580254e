/*
 * Two serializable job records with one public payload each: a pose ID for PoseJob and a
 * destination point for MoveJob.
 */
using System;
using Microsoft.Xna.Framework;

namespace Telveza.Utilities
{

    [Serializable]
    public class PoseJob : Job
    {
        public int poseID;

        public PoseJob(int id)
        {
            poseID = id;
        }
    }

    [Serializable]
    public class MoveJob : Job
    {
        public Vector2 destination;

        public MoveJob(Vector2 dest)
        {
            destination = dest;
        }
    }
}
