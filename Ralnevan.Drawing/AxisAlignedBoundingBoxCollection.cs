/*
 * Tracks movable objects for collision and layout by wrapping each one in an
 * AxisAlignedBoundingBox and entering that box's edge and origin entries into four ordered lists,
 * two per axis. When a box raises its own collision event, the collection turns the neighbour node
 * lists into lists of their owning movables and raises Collision. Add, Remove, Clear and every
 * LocationChanged of a tracked object end with UpdateBounds. UpdateBounds reads the outer edges
 * from the heads and tails of the two edge lists and raises BoundsChanged only when they differ.
 * The dictionary from movable to box ties these paths together.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Ralnevan.Drawing
{
    /// <summary>
    /// Collection of AxisAlignedBoundingBox objects.
    /// </summary>
    public class AxisAlignedBoundingBoxCollection
    {
        // Lists for checking each axis for collisions
        LinkedList<int, AxisAlignedBoundingBox> _xAxis;
        LinkedList<int, AxisAlignedBoundingBox> _yAxis;
        /// <summary>
        /// The origin lists hold one XOrigin or YOrigin entry per box, separate from the two edge
        /// entries, so Remove has to take a box out of all four lists.
        /// </summary>
        LinkedList<int, AxisAlignedBoundingBox> _xOrigins;
        LinkedList<int, AxisAlignedBoundingBox> _yOrigins;

        // Collection of bounding boxes enclosing objects
        Dictionary<IMovable, AxisAlignedBoundingBox> _boundingBoxes;

        /// <summary>
        /// event arguments for collision event.
        /// </summary>
        public class CollisionEventArgs : EventArgs
        {
            public IMovable Object { get; private set; }
            public Point Offset { get; private set; }
            /// <summary>
            /// A side list is null rather than empty when the box reported no neighbours on that
            /// side, because GetMovableList maps empty input to null.
            /// </summary>
            public List<IMovable> Left { get; private set; }
            public List<IMovable> Right { get; private set; }
            public List<IMovable> Top { get; private set; }
            public List<IMovable> Bottom { get; private set; }
            public List<IMovable> XAnchor { get; private set; }
            public List<IMovable> YAnchor { get; private set; }

            public CollisionEventArgs(IMovable obj, Point offset, List<IMovable> left, List<IMovable> right, List<IMovable> top, List<IMovable> bottom, List<IMovable> xAnchor, List<IMovable> yAnchor)
            {
                Object = obj;
                Offset = offset;
                Left = left;
                Right = right;
                Top = top;
                Bottom = bottom;
                XAnchor = xAnchor;
                YAnchor = yAnchor;
            }
        }

        /// <summary>
        /// Event raised when a bounding box collides on any side with another, or if its left or right edge overlaps with another's origin x-coordinate,
        /// or if its top or bottom edge overlaps with another's origin y-coordinate.
        /// </summary>
        public event EventHandler<CollisionEventArgs> Collision;
        protected void OnCollision(CollisionEventArgs e)
        {
            if (Collision != null)
            {
                Collision(this, e);
            }
        }

        /// <summary>
        /// Event raised when the outer bounds of the collection changes (an object is added, removed, or changes location).
        /// </summary>
        public event EventHandler BoundsChanged;
        protected void OnBoundsChanged()
        {
            if (BoundsChanged != null)
            {
                BoundsChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Creates a new AxisAlignedBoundingBoxCollection.
        /// </summary>
        public AxisAlignedBoundingBoxCollection()
        {
            _xAxis = new LinkedList<int, AxisAlignedBoundingBox>();
            _yAxis = new LinkedList<int, AxisAlignedBoundingBox>();
            _xOrigins = new LinkedList<int, AxisAlignedBoundingBox>();
            _yOrigins = new LinkedList<int, AxisAlignedBoundingBox>();
            _boundingBoxes = new Dictionary<IMovable, AxisAlignedBoundingBox>();
        }

        /// <summary>
        /// The bounds enclosing all objects in the collection.
        /// </summary>
        public Rectangle Bounds { get; set; }

        /// <summary>
        /// Adds an object to the collection.
        /// </summary>
        public void Add(IMovable obj)
        {
            // Each box adds two entries to each edge list and one to each origin list. The
            // dictionary entry is what lets Remove and the move handler find the box again from
            // the object.
            AxisAlignedBoundingBox bb = new AxisAlignedBoundingBox(obj);
            _xAxis.AddSorted(bb.XMax);
            _xAxis.AddSorted(bb.XMin);
            _yAxis.AddSorted(bb.YMax);
            _yAxis.AddSorted(bb.YMin);
            _xOrigins.AddSorted(bb.XOrigin);
            _yOrigins.AddSorted(bb.YOrigin);
            _boundingBoxes[obj] = bb;
            // Box collisions come back through boundingBox_Collision, and moves of the object
            // trigger a box update and a bounds recheck.
            bb.Collision += new EventHandler<AxisAlignedBoundingBox.CollisionEventArgs>(boundingBox_Collision);
            obj.LocationChanged += new EventHandler<LocationChangedEventArgs>(obj_LocationChanged);

            UpdateBounds();
        }

        /// <summary>
        /// Removes an object from the collection.
        /// </summary>
        public void Remove(IMovable obj)
        {
            // Objects that were never added are ignored, so Remove then changes nothing and raises
            // no BoundsChanged.
            if (_boundingBoxes.ContainsKey(obj))
            {
                _xAxis.Remove(_boundingBoxes[obj].XMin);
                _xAxis.Remove(_boundingBoxes[obj].XMax);
                _yAxis.Remove(_boundingBoxes[obj].YMin);
                _yAxis.Remove(_boundingBoxes[obj].YMax);
                _xOrigins.Remove(_boundingBoxes[obj].XOrigin);
                _yOrigins.Remove(_boundingBoxes[obj].YOrigin);
                _boundingBoxes.Remove(obj);

                // A new delegate for the same instance method on this collection compares equal to
                // the one attached in Add, so this detaches it.
                obj.LocationChanged -= new EventHandler<LocationChangedEventArgs>(obj_LocationChanged);

                UpdateBounds();
            }
        }

        /// <summary>
        /// Clears all objects from the collection.
        /// </summary>
        public void Clear()
        {
            _xAxis.Clear();
            _yAxis.Clear();
            _xOrigins.Clear();
            _yOrigins.Clear();
            // Handlers are detached before the dictionary is cleared, since its keys are the only
            // route back to the subscribed objects.
            foreach (KeyValuePair<IMovable, AxisAlignedBoundingBox> kvp in _boundingBoxes) 
            {
                kvp.Key.LocationChanged -= new EventHandler<LocationChangedEventArgs>(obj_LocationChanged);
            }
            _boundingBoxes.Clear();

            // With every list empty, UpdateBounds uses 0 for each edge, so Bounds becomes an empty
            // rectangle at the origin.
            UpdateBounds();
        }

        void boundingBox_Collision(object sender, AxisAlignedBoundingBox.CollisionEventArgs e)
        {
            // The sender is the box raising the event, and its Object is the movable that owns it.
            IMovable obj = (sender as AxisAlignedBoundingBox).Object;

            OnCollision(new CollisionEventArgs(obj, e.Offset, GetMovableList(e.Left), GetMovableList(e.Right), GetMovableList(e.Top), GetMovableList(e.Bottom), GetMovableList(e.XAnchor), GetMovableList(e.YAnchor)));
        }

        void obj_LocationChanged(object sender, LocationChangedEventArgs e)
        {
            // The CheckCollisions flag from the move is passed on to the box's Update, and the
            // bounds are rechecked after every move either way.
            _boundingBoxes[sender as IMovable].Update(e.CheckCollisions);
            UpdateBounds();
        }

        private List<IMovable> GetMovableList(List<Node<int, AxisAlignedBoundingBox>> nodeList) 
        {
            // Null or empty input yields null, not an empty list, so Collision handlers must test
            // each side list for null.
            if (nodeList == null || nodeList.Count == 0) 
            {
                return null;
            }

            List<IMovable> list = new List<IMovable>();
            foreach (Node<int, AxisAlignedBoundingBox> node in nodeList)
            {
                // node.Object is the box held in the list, and that box's Object is the movable.
                list.Add(node.Object.Object);
            }
            return list;
        }

        private void UpdateBounds()
        {
            // An empty list gives 0 for its edges. Example: an x head of 10 and tail of 60 with a
            // y head of 5 and tail of 25 give a 50 by 20 rectangle at (10, 5).
            int left = (_xAxis.Head != null) ? _xAxis.Head.Value : 0;
            int right = (_xAxis.Tail != null) ? _xAxis.Tail.Value : 0;
            int top = (_yAxis.Head != null) ? _yAxis.Head.Value : 0;
            int bottom = (_yAxis.Tail != null) ? _yAxis.Tail.Value : 0;

            // BoundsChanged is raised only when some edge actually differs, so moves that leave
            // the outer edges unchanged stay silent.
            if (Bounds.Left != left || Bounds.Right != right || Bounds.Top != top || Bounds.Bottom != bottom) 
            {
                Bounds = Rectangle.FromLTRB(left, top, right, bottom);
                OnBoundsChanged();
            }
        }
    }
}
