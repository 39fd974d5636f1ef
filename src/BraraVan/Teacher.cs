/*
 * Moves a billboard-animated teacher between box-shaped waypoints and runs a fixed routine of
 * tasks. Start splits the waypoints under waypointsTrans into blackboard and normal lists and
 * drops the teacher onto the floor at a random normal one. Each Update picks the angry, run or
 * idle animation from measured velocity, counts down the anger and wait timers, then runs walk or
 * idle logic for curState. When a walk arrives or a wait runs out, FinishState advances
 * curStateTarget and may start a new path. Nothing moves until GoToBlackboard is called, since
 * both states start as None.
 */
using UnityEngine;
using BraraVan.Base.Helpers;
using System.Collections;
using System.Collections.Generic;

namespace BraraVan
{
	public class Teacher : MonoBehaviour
	{
		public Transform waypointsTrans;
		public GameObject lightningPrefab;
		[Header("Animation")]
		public Billboard billboard;
		public Anim[] anims;
		public GameObject particlesDust;

		/// <summary>
		/// Chooses which of the two waypoint lists GetRandomWaypoint draws from.
		/// </summary>
		enum WPTarget
		{
			BlackboardOnly,
			NormalOnly,
			All,
		}
		public enum State
		{
			Walk,
			Idle,
			None
		}
		/// <summary>
		/// Tells FinishState what to do next once the current walk arrives or the current wait runs
		/// out.
		/// </summary>
		public enum StateTarget
		{
			WriteOnBlackboard,
			CreateATask,
			WalkAround,
			Watch,
			None,
		}

		List<Waypoint> waypointsNormal;
		List<Waypoint> waypointsBlackboard;
		Waypoint curWP;
		Waypoint[] curPath;
		State curState = State.None;
		StateTarget curStateTarget = StateTarget.None;
		/// <summary>
		/// Index into curPath of the waypoint being walked to; FindPath resets it to 0, and once it
		/// reaches curPath.Length the final target is set.
		/// </summary>
		int curPathIndex = -1;
		Vector3 curTargetPos;
		Vector3 lastPosition;
		/// <summary>
		/// Countdown in seconds; Update calls FinishState on the frame it drops to zero or below,
		/// and zero means no wait is pending.
		/// </summary>
		float waitTime;
		/// <summary>
		/// While positive, Update plays only the angry animation and returns early, so walking and
		/// waiting pause.
		/// </summary>
		float angryTime;
		/// <summary>
		/// Time.time after which the next dust puff may spawn.
		/// </summary>
		float walkTimer;
		public float minTargetDist = 0.1f;
		/// <summary>
		/// The teacher moves forward only once it faces within this many degrees of its target, so
		/// it first turns on the spot.
		/// </summary>
		public float minTargetAngle = 10f;
		public float moveSpeed = 2f;
		public float rotSpeed = 180f;
		public float angrySeconds = 1f;
		[Header("States")]
		public float waitTimeBlackboardWriting = 3f;
		public float waitTimeWalkingAroundMin = 5f;
		public float waitTimeWalkingAroundMax = 8f;
		public float walkTime = 0.5f;
		

		Dictionary<string,Anim> animsByName = new Dictionary<string, Anim>();
		void Awake()
		{
			// Keys are the anim names; Update looks up angry, run and idle, so all three must be
			// present. A repeated name keeps the last entry.
			animsByName = new Dictionary<string, Anim>(2);
			for(int i = 0; i < anims.Length; i++)
			{
				animsByName[anims[i].name] = anims[i];
			}
		}
		void Start()
		{
			waypointsNormal = new List<Waypoint>();
			waypointsBlackboard = new List<Waypoint>();

			foreach(var wp in waypointsTrans.GetComponentsInChildren<Waypoint>())
			{
				if(wp.type == Waypoint.Type.Blackboard)
				{
					waypointsBlackboard.Add(wp);
				}
				else
				{
					waypointsNormal.Add(wp);
				}
			}

			curWP = waypointsNormal.GetRandomElement();
			if(curWP!=null)
				SetRandomPosition(curWP);

			// Seeded after the move so the first frame's velocity does not count the jump to the
			// floor.
			lastPosition = transform.position;
		}

		void Update()
		{
			// Velocity from frame displacement: 0.04 units in 0.02 seconds gives 2 units per
			// second.
			billboard.velocity = (transform.position - lastPosition) / (Time.deltaTime);
			lastPosition = transform.position;

			// Anger wins over running; running needs a squared speed over 0.01, that is faster
			// than 0.1 units per second.
			if(angryTime > 0)
				billboard.SetAnim(animsByName["angry"], 1);
			else if(billboard.velocity.sqrMagnitude>0.01f)
			{
				billboard.SetAnim(animsByName["run"], 1);

				// Spawns at most one dust puff every walkTime seconds, at a fixed height of 0.5.
				if(walkTimer < Time.time)
				{
					if(particlesDust!=null)
					{
						Vector3 dustPos = transform.position;
						dustPos.y = 0.5f;
						Instantiate(particlesDust, dustPos, transform.rotation);
					}
					walkTimer = Time.time + walkTime;
				}
			}
			else
			{
				// just to fix no rotations after arrival
				billboard.velocity = new Vector3(curTargetPos.x - transform.position.x, 0f, curTargetPos.z - transform.position.z);
				billboard.SetAnim(animsByName["idle"], 1);
			}


			// Returning here freezes the wait timer and all walking until the anger has run out.
			if(angryTime > 0)
			{
				angryTime -= Time.deltaTime;
				return;
			}

			if(waitTime > 0)
			{
				waitTime -= Time.deltaTime;
				if(waitTime <= 0)
					FinishState();
			}

			switch(curState)
			{
				case State.Walk:
					UpdateWalk();
					break;
				case State.Idle:
					UpdateIdle();
					break;
			}
		}

		/// <summary>
		/// Index 0 is the start waypoint, so the first frame skips straight to index 1 and targets
		/// a random point inside it. Later the index moves on as soon as the teacher is within 0.1
		/// of the current waypoint's box, not when it reaches the point. For a one-waypoint path
		/// the index goes from 0 to 1, which equals Length, so the target stays at the position
		/// FindPath stored and the walk finishes at once.
		/// </summary>
		void UpdateWalk()
		{
			if(curPathIndex < curPath.Length)
			{
				if(curPathIndex == 0 || curPath[curPathIndex].Contains(transform.position, 0.1f))
				{
					curPathIndex++;
					if(curPathIndex < curPath.Length)
					{
						curWP = curPath[curPathIndex];
						curTargetPos = curWP.GetRandomPosition();
					}
				}
			}

			Vector3 dir = new Vector3(curTargetPos.x - transform.position.x, 0f, curTargetPos.z - transform.position.z);
			float dist = dir.magnitude;
			// Arrival needs both the last waypoint chosen and the point within minTargetDist on
			// the XZ plane.
			if(curPathIndex >= curPath.Length && dist < minTargetDist)
			{
				FinishState();
				return;
			}

			dir.Normalize();

			float angle = Vector3.Angle(transform.forward, dir);
			float rotdt = rotSpeed * Time.deltaTime;
			transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(dir, Vector3.up), rotdt);

			if(angle < minTargetAngle)
			{
				// The step is capped at the remaining distance: at moveSpeed 2 and a 0.02 second
				// frame it is 0.04, but only 0.03 when 0.03 is left.
				float dt = Mathf.Min(Time.deltaTime * moveSpeed, dist);
				transform.Translate(Vector3.forward * dt, Space.Self);
			}
		}

		/// <summary>
		/// At blackboard and window waypoints the teacher turns toward lookDirAngle; elsewhere it
		/// keeps its heading. The target is set 5 units ahead, which Update's idle branch also uses
		/// to orient the billboard.
		/// </summary>
		void UpdateIdle()
		{
			if(curWP!=null)
			{

				if(curWP.type==Waypoint.Type.Blackboard
					||curWP.type==Waypoint.Type.Window)
				{
					curTargetPos = transform.position + (Math.Rotate(Vector3.forward, Vector3.up, curWP.lookDirAngle) * 5f);
					Vector3 dir = new Vector3(curTargetPos.x - transform.position.x, 0f, curTargetPos.z - transform.position.z);
					dir.Normalize();
					float rotdt = rotSpeed * Time.deltaTime;
					transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(dir, Vector3.up), rotdt);
				}
			}
		}

		/// <summary>
		/// Refuses and returns false while already angry. Anger lasts angrySeconds times severity
		/// over 5: with angrySeconds 1, severity 5 gives 1 second and severity 2 gives 0.4. The
		/// player is frozen for that long and loses severity points.
		/// </summary>
		public bool GetAngryAt(Player player, int severity)
		{
			if(angryTime>0)
				return false;
			
			float angry = angrySeconds * (severity/5f);
			angryTime = angry;
			StartCoroutine(LightningCR(player, angry));
			player.Freeze(angry);
			player.AddScore(-severity);
			return true;
		}

		/// <summary>
		/// Each frame places the bolt 3 units above the teacher, aims it at the player with a
		/// random roll, stretches it to the distance and tiles the texture at 0.2 per unit; it is
		/// destroyed when the time runs out.
		/// </summary>
		IEnumerator LightningCR(Player player, float seconds)
		{
			GameObject l = Instantiate(lightningPrefab);
			float timer = seconds;
			while(timer > 0)
			{
				timer -= Time.deltaTime;

				Vector3 p = transform.position + (Vector3.up * 3f);
				Vector3 dir = (player.transform.position - p);
				float dist = dir.magnitude;
				dir.Normalize();
				l.transform.position = p;
				l.transform.rotation = Quaternion.LookRotation(dir, Math.Rotate(Vector3.up, dir, Random.Range(0f, 360f)));
				l.transform.localScale = new Vector3(1, 1, dist);

				foreach(var r in l.GetComponentsInChildren<Renderer>())
				{
					r.material.mainTextureScale = new Vector2(1f,dist*0.2f);
				}
				yield return null;
			}
			Destroy(l);
		}

		/// <summary>
		/// Without a target, true when the teacher faces within 110 degrees of world back (negative
		/// Z); with one, true when the target lies within 110 degrees of its forward.
		/// </summary>
		public bool IsLooking(Transform at=null)
		{
			if(at==null && Vector3.Angle(Vector3.back, transform.forward)<110f)
			{
					return true;
			}
			if(at!=null)
			{
				if(Vector3.Angle(transform.forward, (at.position - transform.position).normalized)<110f)
				{
					return true;
				}
			}
			return false;
		}

		public void GoToBlackboard()
		{
			// includeCur lets it choose the blackboard it already stands at, which gives a
			// one-waypoint path.
			if(FindPath(WPTarget.BlackboardOnly, includeCur:true))
			{
				SetState(State.Walk);
				curStateTarget = StateTarget.WriteOnBlackboard;
				// A pending watch wait would end the walk early.
				waitTime = 0;
			}
		}

		/// <summary>
		/// Walk needs curPath from a successful FindPath, since UpdateWalk reads its Length; Idle
		/// clears it.
		/// </summary>
		public void SetState(State newState)
		{
			switch(newState)
			{
				case State.Idle:
					curPath = null;
					break;
				case State.Walk:
					break;
			}
			curState = newState;
		}

		/// <summary>
		/// Runs the routine in a loop: arriving at the blackboard starts a writing wait, its end
		/// creates a task, a tiny wait later a walk to a random normal waypoint begins, and
		/// arriving there starts a watch wait of waitTimeWalkingAroundMin to Max seconds before the
		/// next walk.
		/// </summary>
		void FinishState()
		{
			switch(curStateTarget)
			{
				case StateTarget.WriteOnBlackboard:
					Main.inst.sndPotionWrite.Play(transform.position);
					SetState(State.Idle);
					waitTime = waitTimeBlackboardWriting;
					curStateTarget = StateTarget.CreateATask;
					break;
				case StateTarget.CreateATask:
					Main.inst.CreateTask();
					curStateTarget = StateTarget.WalkAround;
					// The tiny wait makes WalkAround run through the timer on the next frame;
					// curState stays Idle meanwhile.
					waitTime = 0.001f;
					break;
				case StateTarget.Watch:
					SetState(State.Idle);
					waitTime = Random.Range(waitTimeWalkingAroundMin, waitTimeWalkingAroundMax);
					curStateTarget = StateTarget.WalkAround;
					break;
				case StateTarget.WalkAround:
					// A failed search watches once more instead of walking; then he tries again.
					if(!FindPath(WPTarget.NormalOnly))
						goto case StateTarget.Watch;
					SetState(State.Walk);
					curStateTarget = StateTarget.Watch;
					break;
			}
		}

		/// <summary>
		/// Clears curPath first so a failed search leaves it null. On success the target is the
		/// current position, so UpdateWalk's first step just advances to index 1. A null goal from
		/// GetRandomWaypoint makes Find return false.
		/// </summary>
		bool FindPath(WPTarget wpTarget, bool includeCur=false)
		{
			curPath = null;
			if(Waypoint.Pathfinding.Find(curWP, GetRandomWaypoint(wpTarget, includeCur), out curPath, maxLength:1000))
			{
				curPathIndex = 0;
				curTargetPos = transform.position;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Casts down from height 50 over up to 100 units onto the Floor layer and keeps drawing
		/// points until one hits, so the waypoint's box must lie over Floor geometry.
		/// </summary>
		void SetRandomPosition(Waypoint wp)
		{
			while(true)
			{
				Vector3 p = wp.GetRandomPosition();
				p.y = 50f;
				RaycastHit hit;
				if(Physics.Raycast(p, Vector3.down, out hit, maxDistance:100f, layerMask:1<<LayerMask.NameToLayer("Floor")))
				{
					transform.position = hit.point;
					break;
				}
			}
		}

		/// <summary>
		/// Builds a new list on every call; unless includeCur is set, curWP is taken out. With one
		/// normal waypoint that is also curWP, the list is empty, so it logs an error and returns
		/// null and the walk-around search fails.
		/// </summary>
		Waypoint GetRandomWaypoint(WPTarget target, bool includeCur)
		{
			List<Waypoint> list = new List<Waypoint>();

			if(target==WPTarget.All || target==WPTarget.BlackboardOnly)
			{
				list.AddRange(waypointsBlackboard);
			}

			if(target==WPTarget.All || target==WPTarget.NormalOnly)
			{
				list.AddRange(waypointsNormal);
			}

			if(!includeCur)
				list.Remove(curWP);

			if(list.Count==0)
			{
				Debug.LogError("Empty Waypoint List!");
				return null;
			}
			else
			{
				return list.GetRandomElement();
			}
		}
	}
}
