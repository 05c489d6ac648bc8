/*
 * Compares linked star pattern points by position and root flag, following Next links forward and
 * Previous links backward, so two points match only when their surrounding chains also match. The
 * recursion stops at the root point, so a chain that loops back to its root does not recurse
 * without end. Hash codes follow the same stopping rules and fold each visited point in with XOR.
 */
using System.Collections.Generic;


public class StarPatternPointComparer : IEqualityComparer<StarPatternPoints.Point>
{
    public StarPatternPointComparer() { }


    public bool Equals(StarPatternPoints.Point p1, StarPatternPoints.Point p2)
    {
        return Equals(p1, p2, Direction.BIDIRECTIONAL);
    }

    public enum Direction
    {
        FORWARD, BACKWARD, BIDIRECTIONAL
    }


    public bool Equals(StarPatternPoints.Point p1, StarPatternPoints.Point p2, Direction dir)
    {
        if (p1.Position != p2.Position || p1.IsRoot != p2.IsRoot)
            return false;

        if (dir == Direction.FORWARD || dir == Direction.BIDIRECTIONAL)
        {
            if (p1.Next != null && p2.Next != null)
            {
                // A root successor is not descended into; it only has to be present on both sides.
                if (!p1.Next.IsRoot && !Equals(p1.Next, p2.Next, Direction.FORWARD))
                    return false;
            }
            else if (p1.Next != null || p2.Next != null)
                return false;
        }

        if (dir == Direction.BACKWARD || dir == Direction.BIDIRECTIONAL)
        {
            if (p1.Previous != null && p2.Previous != null)
            {
                // A root point's predecessors are not compared, which matches the forward walk
                // stopping at the root.
                if (!p1.IsRoot && !Equals(p1.Previous, p2.Previous))
                    return false;
            }
            else if (p1.Previous != null || p2.Previous != null)
                return false;
        }

        return true;
    }


    public int GetHashCode(StarPatternPoints.Point p)
    {
        return GetHashCode(p, Direction.BIDIRECTIONAL);
    }

    public int GetHashCode(StarPatternPoints.Point p, Direction dir)
    {
        int nextHashCode = 0;
        int prevHashCode = 0;

        if (dir == Direction.BIDIRECTIONAL || dir == Direction.FORWARD)
        {
            if (p.Next != null && !p.Next.IsRoot)
                nextHashCode = GetHashCode(p.Next, Direction.FORWARD);
        }
        if (dir == Direction.BIDIRECTIONAL || dir == Direction.BACKWARD)
        {
            if (p.Previous != null && !p.IsRoot)
                prevHashCode = GetHashCode(p.Previous, Direction.BACKWARD);
        }

        return p.Position.GetHashCode() ^ p.IsRoot.GetHashCode() ^ nextHashCode ^ prevHashCode;
    }
}
