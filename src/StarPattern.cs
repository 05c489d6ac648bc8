/*
 * Places shooting stars on the points of a star pattern loaded from text assets, one star per
 * position left after nearby points are merged, and plays an ending sequence once every position
 * holds a star. StarPattern gets a pattern from its factory and reduces its points with
 * FilterOutNearPoints. It then either spawns stars one at a time through ShootNextStar or jumps
 * straight to a star count through Progress. When a star's burst finishes and the pattern is
 * complete, lines are drawn along each point chain and faded in, the stars explode, the lines fade
 * out and a new random pattern is chosen. StarPatternPoints stores the points as linked chains,
 * each starting at a root and optionally looping back to it, and reads and writes them in a binary
 * form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuateVia.ingame.stargame;
using QuateVia.sound;
using Prime31.GoKitLite;
using UnityEngine;
using Object = UnityEngine.Object;

public class StarPattern : MonoBehaviour {
    private const float PATTERN_VISIBLE_DURATION = 5f; // seconds
    private static readonly float PATTERN_POINT_DISTANCE = 0.1f;   // points closer to each other than this are considered interchangeable.

    public AudioClip starBurstSound;
    public AudioClip patternCompleteSound;
    public GameObject shootingStarPrefab;

    // Asset used for displaying the pattern lines
    [SerializeField]
    private GameObject lineModel;
    private StarPatternPointFactory factory;

    /// <summary>
    /// Maps each occupied position, taken from starPositions, to the star standing there; its count
    /// is the visible progress.
    /// </summary>
    private Dictionary<Vector2, ShootingStar> stars;
    /// <summary>
    /// Positions left after merging near points; a complete pattern has one star for each of them.
    /// </summary>
    private List<Vector2> starPositions;
    private StarPatternPoints pattern;
    public List<TextAsset> starPatterns;

    private float _lineAlpha;
    public event AnimationFinishedHandler AnimationFinishedObservers;
    private List<LineRenderer> lines = new List<LineRenderer>();
    /// <summary>
    /// Requested progress, which may exceed the number of positions; UpdateProgress wraps it with a
    /// modulo.
    /// </summary>
    private int globalProgress;
    private GameObject starContainer;

    /// <summary>
    /// Stays -1 until the fade-in tween starts; OnDestroy stops only this tween.
    /// </summary>
    private int patternLineAlphaTweenId = -1;
    public Camera starLineCamera;

    /// <summary>
    /// Loads a pattern by asset name and falls back to a random one when the name is empty, the
    /// factory returns null or the lookup throws. A throw also sets progress to zero, which removes
    /// the current stars first. The new positions are then filtered, and the stored progress is
    /// applied again so stars are added or removed to match.
    /// </summary>
    public string PatternId {
        get { return pattern == null ? string.Empty : pattern.Name; }
        set {
            StarPatternPoints newPattern = null;
            if (!string.IsNullOrEmpty(value)) {
                try {
                    newPattern = factory.GetByAssetName(value);
                } catch (Exception e) {
                    Debug.LogException(e);
                    Debug.LogError("Resetting pattern progress.");
                    Progress = 0;
                }
            }
            if (newPattern == null) {
                newPattern = factory.GetRandom();
            }
            pattern = newPattern;
            starPositions = FilterOutNearPoints(pattern, PATTERN_POINT_DISTANCE);

            UpdateProgress();
        }
    }

    /// <summary>
    /// Reading gives the number of placed stars, while writing stores the raw value. With 7
    /// positions, setting 10 leaves 10 % 7 = 3 stars, so reading back returns 3. Writes before
    /// Awake are ignored because stars is still null.
    /// </summary>
    public int Progress {
        get { return stars != null ? stars.Count : 0; }
        set {
            if (stars != null) {
                globalProgress = value;
                UpdateProgress();
            }
        }
    }

    public int StarsLeft {
        get { return stars != null && starPositions != null ? starPositions.Count - stars.Count : 0; }
    }

    public bool IsComplete {
        get { return stars != null && starPositions != null ? stars.Count == starPositions.Count : false;}
    }

    public bool IsAnimating {
        get {
            if (stars != null) {
                foreach (var star in stars.Values) {
                    if (star.IsAnimating) {
                        return true;
                    }
                }    
            }
            return false;
        }
    }

    /// <summary>
    /// Both fade tweens address this property through its name string, so renaming it breaks the
    /// fades. Each line is set to white at the given alpha.
    /// </summary>
    public float LineAlpha {
        get { return _lineAlpha; }
        set {
            _lineAlpha = value;
            Color c = new Color(1f, 1f, 1f, _lineAlpha);
            foreach (var line in lines) {
                line.startColor = line.endColor = c;
            }
        }
    }

    /// <summary>
    /// Sets up the collections and a child container for the stars before any pattern is assigned;
    /// the line template is hidden so only its clones appear.
    /// </summary>
    void Awake() {
        factory = new StarPatternPointFactory(starPatterns);

        starPositions = new List<Vector2>();
        stars = new Dictionary<Vector2, ShootingStar>();
        starContainer = new GameObject("Stars");
        starContainer.transform.parent = transform;
        lineModel.SetActive(false);
    }

    /// <summary>
    /// Stops the fade-in tween if it is still running, so its completion handler cannot call
    /// ExplodeStars after this component is gone.
    /// </summary>
    private void OnDestroy() {
        if (GoKitLite.HasInstance && GoKitLite.instance.isTweenActive(patternLineAlphaTweenId)) {
            GoKitLite.instance.stopTween(patternLineAlphaTweenId, false);
        }
    }

    /// <summary>
    /// Returns distinct pattern positions of which no two are within distance of each other. It
    /// gets there by repeatedly discarding a point that still has near neighbours, so that each
    /// group of close points is left with one representative.
    /// </summary>
    private static List<Vector2> FilterOutNearPoints(StarPatternPoints pattern, float distance) {
        // Each distinct position maps to the later positions within distance. A repeated position
        // keeps only its first entry, and its copies are not listed as near points.
        var nearPoints = new Dictionary<Vector2, List<Vector2>>(pattern.AllPoints.Count());
        List<Vector2> allPoints = pattern.AllPoints.Select(x => x.Position).ToList();
        for (int i = 0; i < allPoints.Count(); ++i) {
            Vector2 p = allPoints[i];
            // Skips repeated positions so the dictionary Add below never meets a duplicate key.
            if (false == nearPoints.ContainsKey(p)) {
                var near = new List<Vector2>();
                for (int j = i + 1; j < allPoints.Count(); ++j) {
                    Vector2 other = allPoints[j];
                    // Only points after index i are checked, so each close pair is recorded once,
                    // under its earlier point.
                    if (!other.Equals(p) && Vector2.Distance(other, p) <= distance && !near.Contains(other)) {
                        near.Add(other);
                    }
                }
                nearPoints.Add(p, near);
            }
        }

        // Clusters are groups that can be represented with a single point.
        var biggestClusterIndexes = new List<int>(nearPoints.Count);
        // Each pass removes one key, so the loop ends after at most as many passes as there are
        // keys.
        while (true) {
            int biggestClusterSize = 0;
            biggestClusterIndexes.Clear();
            // Collects every key whose list has the largest size; >= keeps ties, and a strictly
            // larger size restarts the collection.
            for (int i = 0; i < nearPoints.Count; ++i) {
                Vector2 p = nearPoints.Keys.ElementAt(i);
                int clusterSize = nearPoints[p].Count;
                if (clusterSize >= biggestClusterSize) {
                    if (clusterSize > biggestClusterSize) {
                        biggestClusterIndexes.Clear();
                        biggestClusterSize = clusterSize;
                    }
                    biggestClusterIndexes.Add(i);
                }
            }

            // When every list is empty, no two remaining keys are within distance, and those keys
            // are the result. Example with distance 0.1 and points (0,0), (0.05,0), (1,1): (0,0)
            // lists (0.05,0) and is removed in the first pass. Both remaining lists are then
            // empty, so (0.05,0) and (1,1) are returned.
            if (biggestClusterSize == 0) {
                return new List<Vector2>(nearPoints.Keys);
            }

            // Pick any point from a cluster of size <biggestClusterSize>, so that all remaining clusters should be bigger.
            // Select from the biggest clusters the point that is most distant from the points in the other biggest groups
            // so that the group is most likely to stay a group.

            float maxDistance = 0f;
            int maxIndex = 0;
            // For each tied key, find its distance to the closest key outside the tie, and keep
            // the tied key whose such distance is largest.
            for (int i = 0; i < biggestClusterIndexes.Count; ++i) {
                Vector2 p = nearPoints.Keys.ElementAt(biggestClusterIndexes[i]);
                float minDistance = float.PositiveInfinity;
                for (int j = 0; j < nearPoints.Count; ++j) {
                    // When every key is tied, the comparison includes the key itself, so each
                    // distance is zero and the first tied key is removed.
                    if (biggestClusterIndexes.Count == nearPoints.Count || false == biggestClusterIndexes.Contains(j)) {
                        float d = Vector2.Distance(p, nearPoints.Keys.ElementAt(j));
                        if (d < minDistance) {
                            minDistance = d;
                            // This key can no longer beat the best found so far, so the search
                            // stops early.
                            if (minDistance < maxDistance) {
                                break;
                            }
                        }
                    }
                }               
                
                if (minDistance > maxDistance) {
                    maxDistance = minDistance;
                    maxIndex = i;
                }
            }

            // Dropping the key from the other lists too shrinks every cluster it belonged to.
            Vector2 removed = nearPoints.Keys.ElementAt(biggestClusterIndexes[maxIndex]);
            nearPoints.Remove(removed);
            foreach (List<Vector2> near in nearPoints.Values) {
                near.Remove(removed);
            }
        }
    }

    /// <summary>
    /// Brings the number of placed stars to globalProgress modulo the position count. It either
    /// creates stars directly at their targets, without the shooting animation, or destroys random
    /// ones. The modulo keeps the target below the position count, so CreateStar never returns null
    /// here.
    /// </summary>
    private void UpdateProgress() {
        if (pattern != null && pattern.Length > 0) {
            int amount = globalProgress % starPositions.Count;
            List<Vector2> points = new List<Vector2>(stars.Keys);
            while (amount != stars.Count) {
                if (amount > stars.Count) {
                    var star = CreateStar();
                    star.transform.position = star.targetPosition;
                } else if (amount < stars.Count) {
                    Vector2 star = points[RandRange.RandInt(0, points.Count)];
                    Destroy(stars[star].gameObject);
                    stars.Remove(star);
                    points.Remove(star);
                }
            }
        }
    }

    /// <summary>
    /// Runs once per completion, guarded by endingAnimationRunning. It draws one line per chain of
    /// pattern points, grouped by root, and fades the lines to half alpha over
    /// PATTERN_VISIBLE_DURATION before calling ExplodeStars. The lines use all pattern points,
    /// including those merged away by FilterOutNearPoints.
    /// </summary>
    void AnimatePatternCompletion() {
        if (IsComplete && !endingAnimationRunning) {
            endingAnimationRunning = true;
            SoundEngine.Instance.Play(starBurstSound, 1f, 1f);

            var groups = pattern.AllPoints.GroupBy(p => p.Root, p => p);

            // The template is active only while cloning so the clones start active; it is hidden
            // again afterwards.
            lineModel.SetActive(true);
            var transparent = new Color(1f, 1f, 1f, 0f);
            foreach (var group in groups) {
                var renderer = Instantiate(lineModel, transform);
                var line = renderer.GetComponent<LineRenderer>();
                lines.Add(line);

                line.startColor = line.endColor = transparent;
                // A looping chain's root has a Previous link to its last point. The group's first
                // point is the root when points are stored in chain order, as ReadBinary adds
                // them.
                bool isLoop = group.First().Previous != null;
                line.positionCount = group.Count();
                line.loop = isLoop;
                for (int i = 0; i < group.Count(); ++i) {
                    var v = group.ElementAt(i).Position;
                    line.SetPosition(i, v);
                }
            }
            lineModel.SetActive(false);
            var t = GoKitLite.instance.propertyTween(new FloatTweenProperty(this, "LineAlpha", 0.5f), PATTERN_VISIBLE_DURATION)
                .setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
            t.setCompletionHandler(t2 => { ExplodeStars(); });
            patternLineAlphaTweenId = t.getId();
        }
    }

    /// <summary>
    /// Clears the guard, explodes every star and fades the lines out over one second; stars leave
    /// the dictionary only as each explosion finishes.
    /// </summary>
    private void ExplodeStars() {
        endingAnimationRunning = false;
        foreach (ShootingStar star in stars.Values) {
            star.Explode();
        }

        GoKitLite.instance.propertyTween(new FloatTweenProperty(this, "LineAlpha", 0f), 1f)
            .setEaseFunction(GoKitLiteEasing.Linear.EaseNone)
            .setCompletionHandler(t => {
                HandleLineFadeFinishing();
            });
        SoundEngine.Instance.Play(patternCompleteSound, 0.75f, 1f);
    }

    /// <summary>
    /// Once the lines are gone, a new random pattern and its filtered positions replace the
    /// finished one; the stars are removed separately by their explosion callbacks.
    /// </summary>
    private void HandleLineFadeFinishing() {
        foreach (var line in lines) {
            Destroy(line.gameObject);
        }
        lines.Clear();

        pattern = factory.GetRandom();
        starPositions = FilterOutNearPoints(pattern, PATTERN_POINT_DISTANCE);
    }

    /// <summary>
    /// Set while the ending runs, so a second completion callback cannot start it again.
    /// </summary>
    private bool endingAnimationRunning;

    /// <summary>
    /// Finds the key by searching the values for this star; observers are notified once the last
    /// star is gone.
    /// </summary>
    private void HandleStarExplosionFinishing(ShootingStar star) {
        stars.Remove(stars.First(kvp => kvp.Value == star).Key);
        Destroy(star.gameObject);
        if (stars.Count == 0 && AnimationFinishedObservers != null) {
            AnimationFinishedObservers();
        }
    }

    /// <summary>
    /// Called when a star's burst finishes. If the pattern is complete the ending starts; otherwise
    /// observers are notified only once no star is still animating.
    /// </summary>
    private void HandleStarCreationFinishing(ShootingStar star) {
        if (IsComplete) {
            AnimatePatternCompletion();
        } else {
            foreach (ShootingStar newStar in stars.Values) {
                if (newStar.IsAnimating) {
                    return;
                }
            }
            if (AnimationFinishedObservers != null) {
                AnimationFinishedObservers();
            }
        }
    }

    /// <summary>
    /// Picks a random unoccupied position, spawns a star under the container and records it in
    /// stars at once, so IsComplete and StarsLeft count it before it arrives. Returns null when the
    /// pattern is already complete.
    /// </summary>
    private ShootingStar CreateStar() {
        if (IsComplete) {
            return null;
        }
        var newStars = starPositions.Except(stars.Keys);
        Vector2 starPoint = newStars.ElementAt(RandRange.RandInt(0, newStars.Count()));
        var star = Instantiate(shootingStarPrefab);
        star.ChangeLayerRecursively(LayerMask.NameToLayer("Mid Depth"));
        star.transform.parent = starContainer.transform;
        var sc = star.GetComponent<ShootingStar>();
        sc.BurstAnimationFinishedObservers += HandleStarCreationFinishing;
        sc.ExplosionAnimationFinishedObservers += HandleStarExplosionFinishing;
        // Converts the pattern point from this object's local space to world space; the final
        // target keeps this object's z.
        Vector3 p = transform.TransformPoint(new Vector3(starPoint.x, starPoint.y, star.transform.position.z));
        sc.targetPosition = new Vector3(p.x, p.y, transform.position.z);
        stars.Add(starPoint, sc);
        star.GetComponent<TrailRenderer>().Clear();
        return sc;
    }

    /// <summary>
    /// Spawns a star and starts its shot; the result is null when no position is left.
    /// </summary>
    public ShootingStar ShootNextStar() {
        var star = CreateStar();
        if (star != null) {
            star.Shoot();
        }
        return star;
    }
}

/// <summary>
/// Holds pattern points as a flat list of one or more chains; each chain starts at a root and may
/// loop back to it.
/// </summary>
[Serializable]
public class StarPatternPoints : IBinarySerializable {
    private string name;

    private List<Point> points = new List<Point>();

    // For loading purposes
    private StarPatternPoints() {
    }

    public StarPatternPoints(string name) {
        this.name = name;
    }

    public string Name {
        get { return name; }
        set { name = value; }
    }

    /// <summary>
    /// Writes the chain count, then for each chain a loop flag, its point count and the positions
    /// from the root onward. PatternSize and Point.WriteBinary both stop at a null Next or at the
    /// next root, so the count matches the positions written.
    /// </summary>
    public void WriteBinary(BinaryWriter writer) {
        var roots = GetPatterns();
        writer.Write(roots.Count);
        for (int i = 0; i < roots.Count; ++i) {
            writer.Write(roots[i].Previous != null);
            writer.Write(roots[i].PatternSize);
            roots[i].WriteBinary(writer);
        }
    }

    /// <summary>
    /// Mirrors WriteBinary, rebuilding the Next links in read order and closing loops that have
    /// more than one point. Points are appended, so reading into a filled instance keeps the old
    /// points.
    /// </summary>
    public void ReadBinary(BinaryReader reader) {
        var sizeOfThis = reader.ReadInt32();
        for (int i = 0; i < sizeOfThis; ++i) {
            var looping = reader.ReadBoolean();
            var size = reader.ReadInt32();
            var currentPoints = new Point[size];
            for (int j = 0; j < size; ++j) {
                var p = new Point(Vector2.zero, j == 0);
                p.ReadBinary(reader);
                currentPoints[j] = p;
                if (j > 0) {
                    currentPoints[j - 1].Next = p;
                }
            }
            if (looping && currentPoints.Length > 1) {
                currentPoints[0].Previous = currentPoints[currentPoints.Length - 1];
            }
            points.AddRange(currentPoints);
        }
    }

    public List<Point> GetPatterns() {
        var retval = new List<Point>();
        for (int i = 0; i < points.Count; ++i) {
            if (points[i].IsRoot) {
                retval.Add(points[i]);
            }
        }
        return retval;
    }

    public List<Point> AllPoints {
        get { return points; }
    }

    public int Length {
        get { return points.Count; }
    }

    public void AddPoint(Point p) {
        points.Add(p);
    }

    /// <summary>
    /// Removes the root, then walks Next until the end or a root; in a loop the last point links
    /// back to the root, which ends the walk.
    /// </summary>
    public void RemovePattern(Point patternRoot) {
        points.Remove(patternRoot);
        var node = patternRoot.Next;
        while (node != null && !node.IsRoot) {
            points.Remove(node);
            node = node.Next;
        }
    }

    [Serializable]
    public class Point : IBinarySerializable {
        private bool isRoot = false; // <  Only pattern roots are loadable.

        private Point next;
        private Point previous;

        public Point() {
            isRoot = true;
        }

        /// <summary>
        /// Setting Previous also links the previous point's Next to this one; a point without a
        /// predecessor becomes a root.
        /// </summary>
        public Point(Vector2 position, Point previous = null) {
            Position = position;
            Previous = previous;
            isRoot = previous == null;
        }

        /// <summary>
        /// Used while loading; the links are set afterwards through Next and Previous.
        /// </summary>
        public Point(Vector2 position, bool isRoot) {
            Position = position;
            this.isRoot = isRoot;
        }

        public bool IsRoot {
            get { return isRoot; }
        }

        public Vector2 Position { get; set; }

        /// <summary>
        /// Counts from the root along next until the chain ends or reaches a root. A loop root, b,
        /// c, root gives 3.
        /// </summary>
        public int PatternSize {
            get {
                int size = 1;
                var node = Root;
                while (node.next != null && !node.next.isRoot) {
                    size += 1;
                    node = node.next;
                }
                return size;
            }
        }

        /// <summary>
        /// Both setters keep the two directions consistent: the old neighbour's back link is
        /// cleared, and the new neighbour is pointed back at this point.
        /// </summary>
        public Point Next {
            get { return next; }
            set {
                if (next != null) {
                    next.previous = null;
                }
                next = value;
                if (next != null) {
                    next.previous = this;
                }
            }
        }

        public Point Previous {
            get { return previous; }
            set {
                if (previous != null) {
                    previous.next = null;
                }
                previous = value;
                if (previous != null) {
                    previous.next = this;
                }
            }
        }

        /// <summary>
        /// Walks back through previous links to a root; returns null if the walk reaches a point
        /// with no predecessor that is not a root.
        /// </summary>
        public Point Root {
            get {
                var node = this;
                while (!node.IsRoot) {
                    if (node.previous == null) {
                        return null;
                    }
                    node = node.previous;
                }
                return node;
            }
        }

        /// <summary>
        /// Writes x and y as floats, then recurses into the following points until a null link or a
        /// root.
        /// </summary>
        public void WriteBinary(BinaryWriter writer) {
            writer.Write(Position.x);
            writer.Write(Position.y);
            if (next != null && false == next.isRoot) {
                next.WriteBinary(writer);
            }
        }

        /// <summary>
        /// Reads only the position; the caller restores the links.
        /// </summary>
        public void ReadBinary(BinaryReader reader) {
            float x = reader.ReadSingle();
            float y = reader.ReadSingle();
            Position = new Vector2(x, y);
        }
    }
}
