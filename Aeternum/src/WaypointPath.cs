/*
 * Path through a list of nodes, one segment at a time, smoothing each segment with a Catmull-Rom
 * spline. Next advances the segment counter, and Reset returns it to the first node. Position
 * blends from the node before the current segment to the segment's node, using the base path's
 * Amount shaped by the stored ease.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using IxteTia.Escapement.Ballistics;
using IxteTia.Escapement.Utility;

namespace IxteTia.Aeternum
{
	class WaypointPath : Path
	{
		Ease easing;
		int currentSegment;
		List<Vector2> nodes;
		
		public override bool IsComplete
		{
			// Complete once the counter sits on the last node's segment and the base reports that
			// node reached.
			get { return this.IsNodeReached && this.currentSegment >= this.nodes.Count - 1; }
		}
		
		public override float Direction
		{
			get { return 0; }
		}
		
		public override Vector2 Position
		{
			get
			{
				if (this.currentSegment == 0) return this.nodes[0];
				if (this.currentSegment > this.nodes.Count) return this.nodes[this.nodes.Count];
				
				int prev = this.currentSegment - 2;
				// Each index is clamped to 0..Count-1, so at the ends a neighbor repeats the end
				// node; with 4 nodes and segment 3 this gives prev 1, current 2, to 3, next 3.
				if (prev < 0) prev = 0; else if (prev >= this.nodes.Count - 1) prev = this.nodes.Count - 1;
				
				int current = this.currentSegment - 1;
				if (current < 0) current = 0; else if (current >= this.nodes.Count - 1) current = this.nodes.Count - 1;

				int to = this.currentSegment;
				if (to < 0) to = 0; else if (to >= this.nodes.Count - 1) to = this.nodes.Count - 1;

				int next = this.currentSegment + 1;
				if (next < 0) next = 0; else if (next >= this.nodes.Count - 1) next = this.nodes.Count - 1;
				
				// Amount passes through the stored ease first, so the ease shapes progress within
				// each segment, not across the whole path.
				return Vector2.CatmullRom(nodes[prev], nodes[current], nodes[to], nodes[next], Easing.Transform(this.easing, this.Amount));
			}
		}

		private WaypointPath() : this(Ease.Linear, new List<Vector2>()) {}
		public WaypointPath(IEnumerable<Vector2> nodes) : this(Ease.Linear, nodes) {}
		
		public WaypointPath(Ease easing, IEnumerable<Vector2> nodes)
		{
			this.nodes = new List<Vector2>(nodes);
			this.easing = easing;
		}
		
		public WaypointPath(Ease easing, params Vector2[] nodes)
		{
			this.nodes = new List<Vector2>(nodes);
			this.easing = easing;
		}
		
		public override void Next(float time)
		{
			base.Next(time);
			if (this.currentSegment < this.nodes.Count)
			{
				this.currentSegment++;
			}
		}
		
		public override void Reset()
		{
			base.Reset();
			this.currentSegment = 0;
		}
		
		public override Path Clone(Path existingInstance)
		{
			WaypointPath clone = existingInstance as WaypointPath ?? new WaypointPath();
			clone.easing = this.easing;
			clone.nodes.Clear();
			for (int i = 0; i < this.nodes.Count; i++)
			{
				clone.nodes.Add(this.nodes[i]);
			}
			base.Clone(clone);
			return clone;
		}
	}
}
