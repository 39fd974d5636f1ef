/*
 * Defines walkable box-shaped areas linked by neighbour arrays, and searches paths through them.
 * Each waypoint disables its BoxCollider at Awake and then uses only the box size, in local space,
 * to pick random points and to test containment on the XZ plane. Pathfinding.Find runs an A*-style
 * search that counts each hop as cost 1 and uses the Manhattan distance to the goal as the
 * estimate, returning the waypoints from start to goal. A link is followed only from the waypoint
 * whose array lists it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BraraVan
{
	public class Waypoint : MonoBehaviour
	{
		public enum Type
		{
			Normal,
			Window,
			Blackboard
		}
		public Type type;
		/// <summary>
		/// Angle the teacher's idle logic turns toward at Blackboard and Window waypoints.
		/// </summary>
		public float lookDirAngle;

		/// <summary>
		/// Null entries are skipped both in Awake and in the search.
		/// </summary>
		public Waypoint[] neighbours;

		/// <summary>
		/// Editor check only: a self-link is reported but kept.
		/// </summary>
		void OnValidate()
		{
			if(neighbours!=null)
			{
				foreach(var n in neighbours)
				{
					if(n==this)
					{
						Debug.LogWarning("assigned WP as its own neighbour!");
					}
				}
			}
		}

		BoxCollider coll;
		/// <summary>
		/// Distance to each neighbour at the same index; null entries stay 0.
		/// </summary>
		float [] dist;

		void Awake()
		{
			coll = GetComponent<BoxCollider>();
			coll.enabled = false;
			dist = new float[neighbours.Length];
			for(int i = 0; i < neighbours.Length; i++)
			{
				if(neighbours[i] != null)
					dist[i] = Vector3.Distance(transform.position, neighbours[i].transform.position);
			}
		}

		/// <summary>
		/// Picks a point on the local XZ plane at local height 0: a box 4 wide gives local x
		/// between -2 and 2; the transform then applies position, rotation and scale.
		/// </summary>
		public Vector3 GetRandomPosition()
		{
			Vector3 position = Vector3.zero;
			position.x += coll.size.x * Random.Range(-0.5f, 0.5f);
			position.z += coll.size.z * Random.Range(-0.5f, 0.5f);
			return transform.TransformPoint(position);
		}

		/// <summary>
		/// Tests local XZ only and ignores height; eps widens each side in local units, so a box 2
		/// wide with eps 0.1 accepts local x from -1.1 to 1.1.
		/// </summary>
		public bool Contains(Vector3 pos, float eps=0f)
		{
			pos = transform.InverseTransformPoint(pos);
			return (pos.x >= -0.5f * coll.size.x - eps && pos.x <= 0.5f * coll.size.x + eps)
				&& (pos.z >= -0.5f * coll.size.z - eps && pos.z <= 0.5f * coll.size.z + eps);
		}

		public static class Pathfinding
		{
			/// <summary>
			/// The estimate is in world units while G counts hops: after 2 hops with the goal 7.5
			/// units away, F is 9.5.
			/// </summary>
			static float GetManhattanDistance(Vector3 a, Vector3 b)
			{
				return Mathf.Abs(a.x - b.x) + Mathf.Abs(a.y - b.y) + Mathf.Abs(a.z - b.z);
			}

			public static bool Find(Waypoint A, Waypoint B, out Waypoint[] path, int maxLength=1000)
			{
				if(A==null||B==null)
				{
					path = null;
					return false;
				}

				path = null;
				// maxLength only presizes these lists.
				List<Node> open = new List<Node>(maxLength);
				List<Node> closed = new List<Node>(maxLength);
				Node current = null;
				open.Add(new Node(A));

				while(true)
				{
					if(open.Count == 0)
					{
						return false;
					}

					// open is re-sorted by F after every insert or update, so index 0 holds the
					// lowest F.
					current = open[0];
					open.Remove(current);

					closed.Add(current);

				// found solution
					if(current.wp == B)
					{
						// get length of path
						int length = 0;
						Node bwd = current;
						do
						{
							bwd = bwd.parent;
							length++;
						}while(bwd!=null);

						// The loop counted the nodes from the goal back to the start; the start
						// slot is filled directly with A.

						// set result path
						path = new Waypoint[length];
						// For A to X to B the count is 3; the loop writes B to slot 2 and X to
						// slot 1. When A equals B the length is 1 and the loop does not run.
						for(int i = 0; i < length-1; i++)
						{
							path[length-i-1] = current.wp;
							current = current.parent;
						}
						path[0] = A;

						return true;
					}
					// Nodes more than maxLength hops from the start are not expanded, so longer
					// routes are not found.
					float cost = current.G + 1;
					if(cost>maxLength)
					{
						continue;
					}
					int countNeighbours = current.wp.neighbours.Length;
					for(int i = 0; i < countNeighbours; i++)
					{
						Waypoint neighbour = current.wp.neighbours[i];
						if(neighbour == null)
						{
							continue;
						}
						
						// Closed waypoints are never reopened, even if a cheaper route reaches
						// them.
						Node closedNode = closed.Find(n=>n.wp==neighbour);
					// in closed
						if(closedNode!=null)
						{
							continue;
						}
							
						Node openNode = open.Find(n=>n.wp==neighbour);

						if(openNode!=null)
						{
							// and G < node.G
							if(cost < openNode.G)
							{
								openNode.G = cost;
								openNode.F = cost + openNode.H;
								openNode.parent = current;
								open.Sort((a,b)=>a.F.CompareTo(b.F));
							}
						}
						else
						{
							float H = GetManhattanDistance(neighbour.transform.position, B.transform.position);
							float F = cost + H;
							Node n = new Node (neighbour, current, F, cost, H);
							open.Add (n);
							open.Sort ((a, b) => a.F.CompareTo (b.F));
						}
					}
				}
			}

			/// <summary>
			/// Search record for one waypoint; parent links lead back to the start node, which has
			/// a null parent and zero costs.
			/// </summary>
			class Node
			{
				public Node parent;

				public Waypoint wp;

				public float F;
				public float G;
				public float H;

				public Node(Waypoint wp)
				{
					this.wp = wp;
				}

				public Node(Waypoint wp, Node parent, float F, float G, float H)
				{
					this.wp = wp;
					this.parent = parent;
					this.F = F;
					this.G = G;
					this.H = H;
				}
			}
		}
	}
}
