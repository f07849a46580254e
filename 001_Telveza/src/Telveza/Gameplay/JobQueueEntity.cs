using System;
using Microsoft.Xna.Framework;
using Telveza.Utilities;

namespace Telveza.Gameplay
{
	/// <summary>
	/// An entity that works through a queue of jobs, one head job per tick. The queue is not
	/// saved; scripts queue their jobs again in Begin.
	/// </summary>
	public abstract class JobQueueEntity : PhysicalEntity
	{
		private JobQueue jobQueue = new JobQueue();

		public JobQueue JobQueue { get { return jobQueue; } }

		/// <summary>
		/// Hands the head job to HandleJob and removes it once that returns true.
		/// </summary>
		protected void ProcessJobs()
		{
			Job j = jobQueue.PeekFirst();
			if (j != null && HandleJob(j))
				jobQueue.RemoveFirst();
		}

		/// <summary>
		/// Returns true when the job is finished, false to keep it at the head for another tick.
		/// </summary>
		protected abstract bool HandleJob(Job j);
	}

	/// <summary>
	/// Job records queued on an entity; each one only holds what the job needs, such as a target
	/// entity, a destination or an aim direction.
	/// </summary>
	[Serializable]
	public class AttackJob : Telveza.Utilities.Job
	{
		public Entity target;

		public AttackJob (Entity targ)
		{
			target = targ;
		}
	}

	[Serializable]
	public class FollowJob : Telveza.Utilities.Job
	{
		public Entity target;

		public FollowJob (Entity targ)
		{
			target = targ;
		}
	}

	[Serializable]
	public class PushJob : Telveza.Utilities.Job
	{
		public Entity target;
		public Vector2 destination;
		
		public PushJob (Entity targ, Vector2 dest)
		{
			target = targ;
			destination = dest;
		}
	}

	[Serializable]
	public class ShootJob : Telveza.Utilities.Job
	{
		public Vector2 aim;
		public ShootJob (Vector2 a)
		{
			aim = a;
		}
	}
}
