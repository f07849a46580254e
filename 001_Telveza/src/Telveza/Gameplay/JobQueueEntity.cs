using System;
using Microsoft.Xna.Framework;

namespace Telveza.Gameplay
{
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
