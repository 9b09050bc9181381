/*
 * Moves along a closed Catmull-Rom spline through a list of nodes, easing the progress within each
 * segment. The Position getter builds the curve from the current segment index and the base
 * Amount. Next advances that index and wraps it, so the path never reports completion.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Utility;

namespace IxteTia.Aeternum {
	internal class WaypointLoop : Path {
		private List<Vector2> nodes;
		private Ease easing;
		private int currentSegment;

		public override bool IsComplete {
			get {
				return false;
			}
		}

		public override float Direction {
			get {
				return 0;
			}
		}

		public override Vector2 Position {
			get {
				if(Amount == 0 && currentSegment == 0) {
					return nodes[0];
				}
				else {
					// Appending the first node briefly makes Count - 1 equal the real node count,
					// which the wrap-around below uses as its modulus; it is removed again before
					// returning.
					nodes.Add(nodes[0]);

					// The segment runs from node current to node to, with prev and next as control
					// points; with four nodes and segment 0, indices -2, -1, 0, 1 wrap to 2, 3, 0,
					// 1.
					int prev = currentSegment - 2, current = currentSegment - 1, to = currentSegment, next = currentSegment + 1;
					if(prev < 0) prev += nodes.Count - 1;
					else if(prev >= nodes.Count - 1) prev -= nodes.Count - 1;
					if(current < 0) current += nodes.Count - 1;
					else if(current >= nodes.Count - 1) current -= nodes.Count - 1;
					if(to < 0) to += nodes.Count - 1;
					else if(to >= nodes.Count - 1) to -= nodes.Count - 1;
					if(next < 0) next += nodes.Count - 1;
					else if(next >= nodes.Count - 1) next -= nodes.Count - 1;
					var vector = Vector2.CatmullRom(nodes[prev], nodes[current], nodes[to], nodes[next], Easing.Transform(easing, Amount));
					nodes.RemoveAt(nodes.Count - 1);
					return vector;
				}
			}
		}

		public WaypointLoop() {
			nodes = new List<Vector2>();
			easing = Ease.Linear;
		}
		public WaypointLoop(IEnumerable<Vector2> nodes) {
			this.nodes = new List<Vector2>(nodes);
			easing = Ease.Linear;
		}
		public WaypointLoop(Ease easing, IEnumerable<Vector2> nodes) {
			this.nodes = new List<Vector2>(nodes);
			this.easing = easing;
		}
		public WaypointLoop(Ease easing, params Vector2[] nodes) {
			this.nodes = new List<Vector2>(nodes);
			this.easing = easing;
		}

		public override void Next(float time) {
			base.Next(time);
			currentSegment = (currentSegment + 1) % nodes.Count;
		}
		public override Path Clone(Path existingInstance) {
			var clone = existingInstance as WaypointLoop ?? new WaypointLoop();
			clone.easing = easing;
			clone.currentSegment = currentSegment;
			for(int i = 0; i < nodes.Count; i++)
				clone.nodes.Add(nodes[i]);
			base.Clone(clone);
			return clone;
		}
	}
}
