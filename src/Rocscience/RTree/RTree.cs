using System;
using System.Collections.Generic;
using System.Linq;

namespace Rocscience.RTree
{
    /// <summary>
    /// A point of the spatial index.
    /// </summary>
    public class Point
    {
        public Point(double x, double y, double z)
        {
            X = x; Y = y; Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    /// <summary>
    /// An axis-aligned box of the spatial index, given by its X and Y bounds, then its Z bounds.
    /// </summary>
    public class Rectangle
    {
        public Rectangle(double x1, double y1, double x2, double y2, double z1, double z2)
        {
            MinX = Math.Min(x1, x2); MaxX = Math.Max(x1, x2);
            MinY = Math.Min(y1, y2); MaxY = Math.Max(y1, y2);
            MinZ = Math.Min(z1, z2); MaxZ = Math.Max(z1, z2);
        }

        public double MinX { get; }
        public double MinY { get; }
        public double MinZ { get; }
        public double MaxX { get; }
        public double MaxY { get; }
        public double MaxZ { get; }

        /// <summary>
        /// True when the two boxes share at least a point (touching counts).
        /// </summary>
        public bool Intersects(Rectangle r)
        {
            return MinX <= r.MaxX && r.MinX <= MaxX && MinY <= r.MaxY && r.MinY <= MaxY && MinZ <= r.MaxZ && r.MinZ <= MaxZ;
        }

        /// <summary>
        /// The distance from the point to the box; 0 for a point inside it.
        /// </summary>
        public double Distance(Point p)
        {
            double dx = Math.Max(0, Math.Max(MinX - p.X, p.X - MaxX));
            double dy = Math.Max(0, Math.Max(MinY - p.Y, p.Y - MaxY));
            double dz = Math.Max(0, Math.Max(MinZ - p.Z, p.Z - MaxZ));
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>
        /// The smallest box holding both.
        /// </summary>
        public Rectangle Union(Rectangle r)
        {
            return new Rectangle(Math.Min(MinX, r.MinX), Math.Min(MinY, r.MinY), Math.Max(MaxX, r.MaxX), Math.Max(MaxY, r.MaxY),
                Math.Min(MinZ, r.MinZ), Math.Max(MaxZ, r.MaxZ));
        }
    }

    /// <summary>
    /// A spatial index of items by their boxes. The stand-in keeps the entries in a list and
    /// answers every query by testing each box, which gives the same answers as a tree.
    /// </summary>
    public class RTree<T>
    {
        private readonly List<KeyValuePair<Rectangle, T>> _entries = new List<KeyValuePair<Rectangle, T>>();

        /// <summary>
        /// Indexes the item by its box.
        /// </summary>
        public void Add(Rectangle rect, T item)
        {
            _entries.Add(new KeyValuePair<Rectangle, T>(rect, item));
        }

        public int Count => _entries.Count;

        /// <summary>
        /// The items whose boxes meet the box, in the order they were added.
        /// </summary>
        public List<T> Intersects(Rectangle rect)
        {
            return _entries.Where(e => e.Key.Intersects(rect)).Select(e => e.Value).ToList();
        }

        /// <summary>
        /// The items whose boxes lie within the distance of the point, the nearest first.
        /// </summary>
        public List<T> Nearest(Point p, double furthestDistance)
        {
            return _entries.Select(e => new { e.Value, Distance = e.Key.Distance(p) })
                .Where(e => e.Distance <= furthestDistance)
                .OrderBy(e => e.Distance)
                .Select(e => e.Value)
                .ToList();
        }

        /// <summary>
        /// The box holding every item's box; null when the tree is empty.
        /// </summary>
        public Rectangle getBounds()
        {
            Rectangle bounds = null;
            foreach (var e in _entries)
                bounds = bounds == null ? e.Key : bounds.Union(e.Key);
            return bounds;
        }
    }
}
