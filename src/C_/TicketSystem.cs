/*
 * Tracks circular reservations in a 2D plane and searches for a spot where an object of a given
 * radius overlaps no circle of another team or of team None. FindSpot runs up to 16 rounds. Each
 * round may clamp the target to a band around the lane, then collects the overlapping reservations
 * and pushes the target out of one circle or onto the nearest touching point of two. A round with
 * no overlap returns found = true. Callers add and remove reservations; Clear empties them all.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using InGame.Utils;
using System.Linq;
using Common;

namespace InGame.View
{

	public class Reservation
	{
		public Vector2 position;
		public UnityEngine.GameObject gameObject;
		public float radius;
		public PlayerTeam team;
	}

	public class TicketSystem 
	{
		private static TicketSystem instance;
		private List<Reservation> reservations = new List<Reservation> ();

		private const int FINDSPOT_STEP_BACK_ITERATIONS = 4;
		private const int FINDSPOT_MAXITERATIONS = 16;

		public TicketSystem ()
		{
			// Each construction replaces the static Instance with the newest object.
			instance = this;
		}

		public static TicketSystem Instance {
			get {
				return instance;
			}
		}

		public void Clear()
		{
			reservations.Clear ();
		}

		public Vector2 FindSpot (Vector2 target, float radius, PlayerTeam team, Vector2 laneCenter, Vector2 hint,
			float  maxSeparationFromLane, Vector2 stepBack, bool commonZone, out bool found)
		{
			for(int i = 0; i < FINDSPOT_MAXITERATIONS; i++)
			{
				// The lane clamp is skipped only when commonZone is set and |target.y| is no
				// greater than |laneCenter.y|.
				if (!commonZone || Math.Abs (target.y) > Math.Abs (laneCenter.y)) {
					if (Math.Abs (target.y - laneCenter.y) > maxSeparationFromLane) {
						// For example, laneCenter.y 2, max separation 1 and target.y 4 give 3, and
						// x also steps back by stepBack.x.
						target.y = laneCenter.y + maxSeparationFromLane * System.Math.Sign (target.y - laneCenter.y);
						target.x -= stepBack.x;
					}
				}

				// Same-team reservations never block; team None blocks everyone. Overlap means the
				// distance is strictly less than the sum of the radii.
				var reservationsInRange = reservations
					.Where (r => (
						r.team == PlayerTeam.None ||
						r.team != team) &&
						(target - r.position).sqrMagnitude < MathUtils.Sqr(radius + r.radius))
					.ToList ();

				switch (reservationsInRange.Count) {
				case 0:
					found = true;
					return target;
				case 1:
					Reservation r = reservationsInRange [0];
					Vector2 diff = target - r.position;
					// Moves the target to exactly touching distance along the line from the
					// reservation's center, using the hint direction if the target sits on the
					// center. For example, a circle at (0,0) with radius 1, object radius 0.5 and
					// target (0.5,0) gives (1.5,0).
					target = r.position + (diff != Vector2.zero ? diff : hint - r.position).normalized * ( r.radius + radius);
					break;
				case 2:
					target = TwoCirclesTangent (reservationsInRange [0], reservationsInRange [1], target, radius);
					break;
				default:
					// With three or more overlaps, only the two nearest are used.
					var test = reservationsInRange
                        .OrderBy (col => (target - col.position).sqrMagnitude).Take (2);
					target = TwoCirclesTangent (test.First (), test.Last (), target, radius);
					break;
				}

				// Steps back by the full stepBack vector on rounds 1, 5, 9 and 13.
				if (i % FINDSPOT_STEP_BACK_ITERATIONS == 1)
				{
					target -= stepBack;
				}

			}
			// After 16 rounds with overlap still present, the last adjusted candidate comes back
			// unchecked with found = false.
			found = false;
			return target;

		}

		struct CollisionTest
		{
			/// <summary>
			/// Holds a reservation and the offset from its center to a target.
			/// </summary>
			public Reservation r;
			public Vector2 diff;
			public CollisionTest (Reservation r, Vector2 target)
			{
				this.r = r;
				diff = target - r.position;
			}
		}



		private Vector2 TwoCirclesTangent (Reservation r0, Reservation r1, Vector2 target, float radius)
		{
			Vector2 p0;
			Vector2 p1;
			// Both radii are grown by the object's radius, so the intersection points are where
			// the object touches both circles. The one nearer the target wins; with no
			// intersection the target is returned unchanged.
			int num = MathUtils.FindCircleCircleIntersections(r0.position.x, r0.position.y, r0.radius + radius,
				r1.position.x, r1.position.y, r1.radius + radius,
				out p0, out p1);
			
			return num > 0
				? (((p0 - target).sqrMagnitude < (p1 - target).sqrMagnitude) ? p0 : p1)
				: target;
		}

		public void AddReservation (Reservation reservation)
		{
			reservations.Add (reservation);
		}

		public void RemoveReservation (Reservation reservation)
		{
			// Matches by reference, since Reservation does not override Equals, and removes only
			// the first occurrence.
			reservations.Remove (reservation);
		}

		public void OnDrawGizmos ()
		{

		}
	}
}
