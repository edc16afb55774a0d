/*
 * Tracks the screen-space extent of a movable, rotatable object as six integer coordinates kept in
 * sortable nodes, and reports near-contacts with neighbouring coordinates. A Node raises
 * ValueChanged whenever its Value is set. A LinkedList subscribes to each node it adds and moves a
 * changed node by swapping it with neighbours until ascending order holds again.
 * AxisAlignedBoundingBox keeps the min, max and origin coordinate for each axis in such nodes, and
 * Update rewrites them, which re-sorts any list holding them before CheckCollisions walks
 * Previous/Next to find nearby values.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

namespace Ralnevan.Drawing
{
	[Serializable]
	internal class Node<TValue, TObject>
	{
		private TValue _value;

		public TValue Value
		{
			get { return _value; }
			// The event fires after the value is stored, so handlers read the new value. There is
			// no equality check, so assigning the same value still fires.
			set
			{
				_value = value;

				if (ValueChanged != null)
				{
					ValueChanged(this, EventArgs.Empty);
				}
			}
		}

		public TObject Object { get; set; }

		public Node<TValue, TObject> Previous { get; set; }

		public Node<TValue, TObject> Next { get; set; }

		public event EventHandler ValueChanged;

		internal Node(TValue value, TObject obj)
		{
			this.Value = value;
			this.Object = obj;

			this.Previous = null;
			this.Next = null;
		}
	}

	[Serializable]
	internal class LinkedList<TValue, TObject> where TValue : IComparable
	{
		public Node<TValue, TObject> Head	{ get; private set; }

		public Node<TValue, TObject> Tail	{ get; private set; }

		public LinkedList()
		{
			Head = null;
			Tail = null;
		}

		/// <summary>
		/// Exchanges the chain positions of two nodes and rewires their outer neighbours. When the
		/// two nodes are adjacent, in either order, each simply points at the other. Example with A
		/// B C D and Swap(C, B): A and C link to each other, B and D link to each other, and C.Next
		/// is B, giving A C B D. Head and Tail then move to whichever node took their place.
		/// </summary>
		private void Swap(Node<TValue, TObject> node1, Node<TValue, TObject> node2)
		{
			// node2's links are saved first because node2 is rewired into node1's place before
			// node1 takes node2's.
			Node<TValue, TObject> tmpPrevious = node2.Previous;
			Node<TValue, TObject> tmpNext = node2.Next;

			if (node1.Previous != node2)
			{
				if (node1.Previous != null)
				{
					node1.Previous.Next = node2;
				}

				node2.Previous = node1.Previous;
			}

			else
			{
				node2.Previous = node1;
			}

			if (node1.Next != node2)
			{
				if (node1.Next != null)
				{
					node1.Next.Previous = node2;
				}

				node2.Next = node1.Next;
			}

			else
			{
				node2.Next = node1;
			}

			if (tmpPrevious != node1)
			{
				if (tmpPrevious != null)
				{
					tmpPrevious.Next = node1;
				}

				node1.Previous = tmpPrevious;
			}

			else
			{
				node1.Previous = node2;
			}

			if (tmpNext != node1)
			{
				if (tmpNext != null)
				{
					tmpNext.Previous = node1;
				}

				node1.Next = tmpNext;
			}

			else
			{
				node1.Next = node2;
			}

			if (node1 == Head)
			{
				Head = node2;
			}

			else if (node2 == Head)
			{
				Head = node1;
			}

			if (node1 == Tail)
			{
				Tail = node2;
			}

			else if (node2 == Tail)
			{
				Tail = node1;
			}
		}

		/// <summary>
		/// Restores order for one changed node, assuming all other nodes are still sorted. It swaps
		/// backward while the node is smaller than its predecessor, then forward while it is larger
		/// than its successor, and equal values stop the moves. Example: in 2 5 9 12, changing 9 to
		/// 1 takes two backward swaps and gives 1 2 5 12.
		/// </summary>
		private void Sort(Node<TValue, TObject> node)
		{
			while ((node.Previous != null) && (node.Value.CompareTo(node.Previous.Value) < 0))
			{
				Swap(node, node.Previous);
			}

			while ((node.Next != null) && (node.Value.CompareTo(node.Next.Value) > 0))
			{
				Swap(node, node.Next);
			}
		}

		private void AddBefore(Node<TValue, TObject> node, Node<TValue, TObject> before)
		{
			node.Next = before;
			node.Previous = before.Previous;
			before.Previous = node;

			if (node.Previous != null)
			{
				node.Previous.Next = node;
			}

			else if (before == this.Head)
			{
				Head = node;
			}
		}

		private void AddAfter(Node<TValue, TObject> node, Node<TValue, TObject> after)
		{
			node.Previous = after;
			node.Next = after.Next;
			after.Next = node;

			if (node.Next != null)
			{
				node.Next.Previous = node;
			}

			else if (after == this.Tail)
			{
				Tail = node;
			}
		}

		/// <summary>
		/// Inserts before the first node with a strictly larger value, or after the tail when none
		/// is larger, so equal values go after existing ones. Example: adding 5 to 3 5 8 lands
		/// before 8, giving 3 5 5 8.
		/// </summary>
		public void AddSorted(Node<TValue, TObject> node)
		{
			// The subscription is made before the empty-list check, so the first node added is
			// also re-sorted when its value changes.
			node.ValueChanged += node_ValueChanged;

			if (Head == null)
			{
				Head = node;
				Tail = node;
				return;
			}

			for (Node<TValue, TObject> tmp = Head; tmp != null; tmp = tmp.Next)
			{
				if (node.Value.CompareTo(tmp.Value) < 0)
				{
					AddBefore(node, tmp);
					break;
				}

				else if (tmp.Next == null)
				{
					AddAfter(node, tmp);
					break;
				}
			}
		}

		/// <summary>
		/// Unlinks the node and advances Head or Tail when the node sat at an end. It also stops
		/// the node's value changes from re-sorting this list.
		/// </summary>
		public void Remove(Node<TValue, TObject> node)
		{
			node.ValueChanged -= node_ValueChanged;

			if (node == Head)
			{
				Head = node.Next;
			}

			if (node == Tail)
			{
				Tail = node.Previous;
			}

			if (node.Previous != null)
			{
				node.Previous.Next = node.Next;
			}

			if (node.Next != null)
			{
				node.Next.Previous = node.Previous;
			}
		}

		public void Clear()
		{
			for (Node<TValue, TObject> tmp = Head; tmp != null; tmp = tmp.Next)
			{
				tmp.ValueChanged -= node_ValueChanged;
			}

			Head = null;
		}

		private void node_ValueChanged(object sender, EventArgs e)
		{
			Sort(sender as Node<TValue, TObject>);
		}
	}

	[Serializable]
	internal class AxisAlignedBoundingBox
	{
		/// <summary>
		/// Offset holds the chosen shift for X and Y. Each list holds the nearest visible
		/// neighbours of one tracked coordinate, or null when there was no contact or its distance
		/// differed from the chosen offset. Left/Right come from the x min/max nodes, Top/Bottom
		/// from the y min/max nodes, and XAnchor/YAnchor from the origin nodes.
		/// </summary>
		[Serializable]
		public class CollisionEventArgs : EventArgs
		{
			public Point Offset	{ get; private set; }

			public List<Node<int, AxisAlignedBoundingBox>> Left	{ get; private set; }

			public List<Node<int, AxisAlignedBoundingBox>>	Right	{ get; private set; }

			public List<Node<int, AxisAlignedBoundingBox>>	Top	{ get; private set; }

			public List<Node<int, AxisAlignedBoundingBox>>	Bottom	{ get; private set; }

			public List<Node<int, AxisAlignedBoundingBox>>	XAnchor	{ get; private set; }

			public List<Node<int, AxisAlignedBoundingBox>>	YAnchor	{ get; private set; }

			public CollisionEventArgs(Point offset, List<Node<int, AxisAlignedBoundingBox>> left, List<Node<int, AxisAlignedBoundingBox>> right, List<Node<int, AxisAlignedBoundingBox>> top, List<Node<int, AxisAlignedBoundingBox>> bottom, List<Node<int, AxisAlignedBoundingBox>> xAnchor, List<Node<int, AxisAlignedBoundingBox>> yAnchor)
			{
				this.Offset = offset;
				this.Left = left;
				this.Right = right;
				this.Top = top;
				this.Bottom = bottom;
				this.XAnchor = xAnchor;
				this.YAnchor = yAnchor;
			}
		}

		/// <summary>
		/// The contact gap is exclusive: a gap of 5 collides and a gap of 6 does not. A gap of 0
		/// also counts.
		/// </summary>
		private const int DEAD_ZONE = 6;

		private IMovable _object;
		private Node<int, AxisAlignedBoundingBox> _xMin;
		private Node<int, AxisAlignedBoundingBox> _xMax;
		private Node<int, AxisAlignedBoundingBox> _yMin;
		private Node<int, AxisAlignedBoundingBox> _yMax;
		private Node<int, AxisAlignedBoundingBox> _xOrigin;
		private Node<int, AxisAlignedBoundingBox> _yOrigin;

		public IMovable Object { get { return _object; } }

		public Node<int, AxisAlignedBoundingBox> XMin { get { return _xMin; } }

		public Node<int, AxisAlignedBoundingBox> XMax { get { return _xMax; } }

		public Node<int, AxisAlignedBoundingBox> YMin { get { return _yMin; } }

		public Node<int, AxisAlignedBoundingBox> YMax { get { return _yMax; } }

		public Node<int, AxisAlignedBoundingBox> XOrigin { get { return _xOrigin; } }

		public Node<int, AxisAlignedBoundingBox> YOrigin { get { return _yOrigin; } }

		public event EventHandler<CollisionEventArgs> Collision;

		protected void OnCollision(CollisionEventArgs e)
		{
			if (Collision != null)
			{
				Collision(this, e);
			}
		}

		internal AxisAlignedBoundingBox(IMovable obj)
		{
			_object = obj;

			PointF[] corners = GetCorners(_object);

			int xmin = int.MaxValue;
			int xmax = int.MinValue;
			int ymin = int.MaxValue;
			int ymax = int.MinValue;

			foreach (PointF corner in corners)
			{
				// Convert.ToInt32 on a float rounds to nearest with halves going to even, so 10.5
				// becomes 10 and 11.5 becomes 12.
				xmin = Math.Min(xmin, Convert.ToInt32(corner.X));
				xmax = Math.Max(xmax, Convert.ToInt32(corner.X));
				ymin = Math.Min(ymin, Convert.ToInt32(corner.Y));
				ymax = Math.Max(ymax, Convert.ToInt32(corner.Y));
			}

			_xMin = new Node<int, AxisAlignedBoundingBox>(xmin, this);
			_xMax = new Node<int, AxisAlignedBoundingBox>(xmax, this);
			_yMin = new Node<int, AxisAlignedBoundingBox>(ymin, this);
			_yMax = new Node<int, AxisAlignedBoundingBox>(ymax, this);
			_xOrigin = new Node<int, AxisAlignedBoundingBox>(obj.Location.X, this);
			_yOrigin = new Node<int, AxisAlignedBoundingBox>(obj.Location.Y, this);
		}

		/// <summary>
		/// Builds the rectangle from Origin and Size relative to Location, rotates each corner by
		/// Direction radians about that local zero, then shifts it by Location. Example: Origin
		/// (-10,-5), Size 20x10, Location (100,50). At Direction 0 the corners are (90,45),
		/// (110,45), (110,55), (90,55). At pi/2 the corner (-10,-5) maps to (105,40).
		/// </summary>
		private PointF[] GetCorners(IMovable obj)
		{
			PointF upperLeft = new PointF(obj.Origin.X, obj.Origin.Y);
			PointF upperRight = new PointF(obj.Origin.X + obj.Size.Width, obj.Origin.Y);
			PointF lowerRight = new PointF(obj.Origin.X + obj.Size.Width, obj.Origin.Y + obj.Size.Height);
			PointF lowerLeft = new PointF(obj.Origin.X, obj.Origin.Y + obj.Size.Height);

			PointF[] corners = { upperLeft, upperRight, lowerRight, lowerLeft };

			for (int i = 0; i < corners.Length; ++i)
			{
				corners[i] = new PointF((float)(Math.Cos(obj.Direction) * corners[i].X - Math.Sin(obj.Direction) * corners[i].Y + obj.Location.X), (float)(Math.Sin(obj.Direction) * corners[i].X + Math.Cos(obj.Direction) * corners[i].Y + obj.Location.Y));
			}

			return corners;
		}

		/// <summary>
		/// For each axis, finds the smallest-magnitude signed distance among the min, max and
		/// origin nodes' nearest contacts and uses it as the offset, or 0 when none is in range.
		/// Collision is raised even when neither axis had contact.
		/// </summary>
		private void CheckCollisions()
		{
			Node<int, AxisAlignedBoundingBox>[][] nodes = new Node<int, AxisAlignedBoundingBox>[][] { new Node<int, AxisAlignedBoundingBox>[] { _xMin, _xMax, _xOrigin }, new Node<int, AxisAlignedBoundingBox>[] { _yMin, _yMax, _yOrigin} };
			List<Node<int, AxisAlignedBoundingBox>>[] xActual = { CheckCollision(_xMin), CheckCollision(_xMax), CheckCollision(_xOrigin) };
			List<Node<int, AxisAlignedBoundingBox>>[] yActual = { CheckCollision(_yMin), CheckCollision(_yMax), CheckCollision(_yOrigin) };
			List<Node<int, AxisAlignedBoundingBox>>[][] actual = new List<Node<int, AxisAlignedBoundingBox>>[][] { xActual, yActual };

			int[] offset = new int[] { int.MaxValue, int.MaxValue };

			for (int i = 0; i < actual.Length; ++i)
			{
				bool collision = false;

				foreach (List<Node<int, AxisAlignedBoundingBox>> collided in actual[i])
				{
					collision |= (collided != null) && (collided.Count > 0);
				}

				if (!collision)
				{
					offset[i] = 0;
					continue;
				}

				for (int j = 0; j < actual[i].Length; ++j)
				{
					if ((actual[i][j] != null) && (actual[i][j].Count > 0))
					{
						int tmp = actual[i][j][0].Value - nodes[i][j].Value;

						if (Math.Abs(tmp) < Math.Abs(offset[i]))
						{
							offset[i] = tmp;
						}
					}
				}

				// Only lists whose signed distance equals the offset are kept. Because the earlier
				// comparison is strict, the first of equal magnitudes wins in min, max, origin
				// order. Example: xMin 100 with neighbour 97 gives -3, and xMax with a neighbour
				// at +3 also has magnitude 3. The offset stays -3 and Right becomes null.
				for (int j = 0; j < actual[i].Length; ++j)
				{
					if ((actual[i][j] != null) && (actual[i][j].Count > 0))
					{
						int tmp = actual[i][j][0].Value - nodes[i][j].Value;

						if (tmp != offset[i])
						{
							actual[i][j] = null;
						}
					}
				}
			}

			CollisionEventArgs e = new CollisionEventArgs(new Point(offset[0], offset[1]), actual[0][0], actual[0][1], actual[1][0], actual[1][1], actual[0][2], actual[1][2]);

			OnCollision(e);
		}

		/// <summary>
		/// Collects the nearest visible neighbour on each side, plus any further ones at the same
		/// gap. It returns the closer side when that gap is below DEAD_ZONE, the right side on a
		/// tie, and null otherwise. Example: node 100 with 97, 97, 90 on the left and 104 on the
		/// right gives left [97, 97] at gap 3, which is returned.
		/// </summary>
		private List<Node<int, AxisAlignedBoundingBox>> CheckCollision(Node<int, AxisAlignedBoundingBox> node)
		{
			int xl = int.MaxValue;
			int xr = int.MaxValue;

			List<Node<int, AxisAlignedBoundingBox>> left = new List<Node<int, AxisAlignedBoundingBox>>();
			List<Node<int, AxisAlignedBoundingBox>> right = new List<Node<int, AxisAlignedBoundingBox>>();

			// The limit starts at int.MaxValue, so invisible nodes are skipped until the first
			// visible one fixes the limit. Because values spread further outward, the walk then
			// stops at the first larger gap. A side with no visible node keeps int.MaxValue.
			for (Node<int, AxisAlignedBoundingBox> tmp = node.Previous; (tmp != null) && ((node.Value - tmp.Value) <= xl); tmp = tmp.Previous)
			{
				if (tmp.Object.Object.Visible)
				{
					xl = node.Value - tmp.Value;
					left.Add(tmp);
				}
			}

			for (Node<int, AxisAlignedBoundingBox> tmp = node.Next; (tmp != null) && ((tmp.Value - node.Value) <= xr); tmp = tmp.Next)
			{
				if (tmp.Object.Object.Visible)
				{
					xr = tmp.Value - node.Value;
					right.Add(tmp);
				}
			}

			if (Math.Min(xl, xr) < DEAD_ZONE)
			{
				return (xl < xr) ? left : right;
			}

			else
			{
				return null;
			}
		}

		/// <summary>
		/// Each Value assignment below raises ValueChanged, so any list holding these nodes
		/// re-sorts them. This happens before the optional collision pass reads their neighbours.
		/// </summary>
		public void Update(bool checkCollisions)
		{
			PointF[] corners = GetCorners(_object);

			int xmin = int.MaxValue;
			int xmax = int.MinValue;
			int ymin = int.MaxValue;
			int ymax = int.MinValue;

			foreach (PointF corner in corners)
			{
				xmin = Math.Min(xmin, Convert.ToInt32(corner.X));
				xmax = Math.Max(xmax, Convert.ToInt32(corner.X));
				ymin = Math.Min(ymin, Convert.ToInt32(corner.Y));
				ymax = Math.Max(ymax, Convert.ToInt32(corner.Y));
			}

			_xMin.Value = xmin;
			_xMax.Value = xmax;
			_yMin.Value = ymin;
			_yMax.Value = ymax;
			_xOrigin.Value = _object.Location.X;
			_yOrigin.Value = _object.Location.Y;

			if (checkCollisions)
			{
				CheckCollisions();
			}
		}
	}
}
