/*
 * Watches the SVG asset field each frame and, when it changes, has the edge-point helper reprocess
 * it, deletes the old child objects and builds one LineRenderer child per group of points that
 * share a root. The points are normalised to the device buffer size. Start must run before Update
 * because it creates the helper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SaveDataSerializer;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;

public class SVGGrapho : MonoBehaviour {
  public TextAsset SVGFile;
  private TextAsset previousSVGFile;
  private SVGFileEdgePoints m_edgePoints;
  private ISVGDevice m_device;

  public List<SVGGraphicsEdgePoints.Point> Points { get { return m_edgePoints.GetPoints(); } }

  void Start() {
    m_device = new SVGDeviceNull();
    m_edgePoints = new SVGFileEdgePoints(SVGFile, m_device);
  }

  void Update() {
    // previousSVGFile starts null, so a file assigned before play is built on the first Update.
    if (SVGFile != previousSVGFile) {
      previousSVGFile = SVGFile;
      m_edgePoints.NewSVGFile(SVGFile);
      UpdatePoints();

      // Destroy previous render children.
      for (var i = 0; i < transform.childCount; i++) {
        // Destroy takes effect at the end of the frame, so childCount stays the same while this
        // loop runs.
        Destroy(transform.GetChild(i).gameObject);
      }

      // Render each path piece.
      var points = m_edgePoints.GetPoints();
      if (points.Count > 0) {
        // Each group of points with the same Root is drawn as one separate stroke.
        var paths = points.GroupBy(p => p.Root, p => p);
        foreach (var path in paths) {
          // New render object.
          var newObject = new GameObject("Path " + (path.Key.position));
          newObject.transform.parent = transform;
          newObject.transform.localPosition = Vector3.zero;
          var lineRenderer = newObject.AddComponent<LineRenderer>();

          // Close off the stroke if the path is closed.
          var closed = path.First().previous != null;
          // For example, a closed path with 4 points needs 5 positions, and the last one repeats
          // the first.
          var count = path.Count() + (closed ? 1 : 0);
          lineRenderer.positionCount = count;

          for (var i = 0; i < path.Count(); i++) {
            lineRenderer.SetPosition(i, GetRelativePosition(path.ElementAt(i).position) * 100f);
          }

          if (closed) {
            lineRenderer.SetPosition(count - 1, GetRelativePosition(path.First().position) * 100f);
          }
        }
      }
    }
  }

  private Vector3 GetRelativePosition(Vector2 absolutePosition) {
    var width = 0;
    var height = 0;
    m_device.GetBufferSize(ref width, ref height);
    // For example, with a 200x100 buffer, max is 200, and the point (200,0) maps to (0.5,0.25).
    // The y axis is negated because SVG y grows downward.
    var max = Mathf.Max(width, height);
    return new Vector3((absolutePosition.x - width * 0.5f) / max, (absolutePosition.y - height * 0.5f) / -max);
  }

  void UpdatePoints() {
    if (SVGFile == null) {
      // Stop the process.
      m_edgePoints.ClearPoints();
    } else {
      // Start the process.
      m_edgePoints.StartProcess(null);
    }
  }
}
