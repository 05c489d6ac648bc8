// Stand-in for the SVG reading plug-in that SVGGrapho uses: not its code. It reads the outlines of
// the file's shapes (path, polygon, polyline, line, rect) into points; curves are sampled into
// short straight pieces, arcs become a straight piece to their end; transforms are not applied.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using UnityEngine;

/// <summary>
/// StartProcess parses the file's XML, sets the device's buffer size from the root's width and
/// height (or from the viewBox's last two numbers when either is not positive), then turns each
/// shape element into linked outline points; GetPoints hands back that same list, which the next
/// StartProcess or ClearPoints empties.
/// </summary>
public class SVGFileEdgePoints
{
    const int CurveSteps = 8;

    readonly ISVGDevice _device;
    readonly List<SVGGraphicsEdgePoints.Point> _points = new List<SVGGraphicsEdgePoints.Point>();
    TextAsset _file;

    public SVGFileEdgePoints(TextAsset file, ISVGDevice device)
    {
        _file = file;
        _device = device;
    }

    public void NewSVGFile(TextAsset file)
    {
        _file = file;
    }

    public List<SVGGraphicsEdgePoints.Point> GetPoints()
    {
        return _points;
    }

    public void ClearPoints()
    {
        _points.Clear();
    }

    /// <summary>Reads the file's outlines (replacing the points) and sets the device's size; then calls onDone.</summary>
    public void StartProcess(Action onDone)
    {
        _points.Clear();
        if (_file != null)
        {
            XElement root = XDocument.Parse(_file.text).Root;
            SetSize(root);
            foreach (XElement e in root.Descendants())
                ReadShape(e);
        }
        if (onDone != null)
            onDone();
    }

    void SetSize(XElement root)
    {
        float width = Length((string)root.Attribute("width"));
        float height = Length((string)root.Attribute("height"));
        string viewBox = (string)root.Attribute("viewBox");
        if ((width <= 0f || height <= 0f) && viewBox != null)
        {
            var numbers = Numbers(viewBox);
            if (numbers.Count == 4)
            {
                width = numbers[2];
                height = numbers[3];
            }
        }
        _device.SetBufferSize((int)Math.Round(width), (int)Math.Round(height));
    }

    void ReadShape(XElement e)
    {
        switch (e.Name.LocalName)
        {
            case "path":
                ReadPath((string)e.Attribute("d") ?? string.Empty);
                break;
            case "polygon":
            case "polyline":
                var n = Numbers((string)e.Attribute("points") ?? string.Empty);
                var outline = new List<Vector2>();
                for (int i = 0; i + 1 < n.Count; i += 2)
                    outline.Add(new Vector2(n[i], n[i + 1]));
                AddOutline(outline, e.Name.LocalName == "polygon");
                break;
            case "line":
                AddOutline(new List<Vector2>
                {
                    new Vector2(Attr(e, "x1"), Attr(e, "y1")),
                    new Vector2(Attr(e, "x2"), Attr(e, "y2")),
                }, false);
                break;
            case "rect":
                float x = Attr(e, "x"), y = Attr(e, "y"), w = Attr(e, "width"), h = Attr(e, "height");
                AddOutline(new List<Vector2>
                {
                    new Vector2(x, y), new Vector2(x + w, y), new Vector2(x + w, y + h), new Vector2(x, y + h),
                }, true);
                break;
        }
    }

    void ReadPath(string d)
    {
        var outline = new List<Vector2>();
        Vector2 current = new Vector2(0f, 0f);
        Vector2 start = current;
        Vector2 lastControl = current;
        char lastCommand = ' ';

        foreach (Match m in Regex.Matches(d, @"([MmLlHhVvCcSsQqTtAaZz])([^MmLlHhVvCcSsQqTtAaZz]*)"))
        {
            char command = m.Groups[1].Value[0];
            bool relative = char.IsLower(command);
            char upper = char.ToUpperInvariant(command);
            var n = Numbers(m.Groups[2].Value);

            if (upper == 'Z')
            {
                AddOutline(outline, true);
                outline = new List<Vector2>();
                current = start;
                lastCommand = 'Z';
                continue;
            }

            int size = upper == 'H' || upper == 'V' ? 1 : upper == 'C' ? 6 : upper == 'S' || upper == 'Q' ? 4 : upper == 'A' ? 7 : 2;
            for (int i = 0; i + size <= n.Count; i += size)
            {
                Vector2 origin = relative ? current : new Vector2(0f, 0f);
                switch (upper)
                {
                    case 'M':
                        if (i == 0)
                        {
                            AddOutline(outline, false);
                            outline = new List<Vector2>();
                            current = Add(origin, n[i], n[i + 1]);
                            start = current;
                            outline.Add(current);
                        }
                        else
                        {
                            current = Add(origin, n[i], n[i + 1]);
                            outline.Add(current);
                        }
                        lastControl = current;
                        break;
                    case 'L':
                    case 'T':
                        current = Add(origin, n[i], n[i + 1]);
                        outline.Add(current);
                        lastControl = current;
                        break;
                    case 'H':
                        current = new Vector2(relative ? current.x + n[i] : n[i], current.y);
                        outline.Add(current);
                        lastControl = current;
                        break;
                    case 'V':
                        current = new Vector2(current.x, relative ? current.y + n[i] : n[i]);
                        outline.Add(current);
                        lastControl = current;
                        break;
                    case 'A':
                        current = Add(origin, n[i + 5], n[i + 6]);
                        outline.Add(current);
                        lastControl = current;
                        break;
                    case 'C':
                    case 'S':
                    {
                        Vector2 c1;
                        int k = i;
                        if (upper == 'C')
                        {
                            c1 = Add(origin, n[k], n[k + 1]);
                            k += 2;
                        }
                        else
                        {
                            bool smooth = "CcSs".IndexOf(lastCommand) >= 0;
                            c1 = smooth ? new Vector2(2 * current.x - lastControl.x, 2 * current.y - lastControl.y) : current;
                        }
                        Vector2 c2 = Add(origin, n[k], n[k + 1]);
                        Vector2 end = Add(origin, n[k + 2], n[k + 3]);
                        for (int s = 1; s <= CurveSteps; s++)
                        {
                            float t = s / (float)CurveSteps, u = 1f - t;
                            float a = u * u * u, b = 3 * u * u * t, c = 3 * u * t * t, e = t * t * t;
                            outline.Add(new Vector2(a * current.x + b * c1.x + c * c2.x + e * end.x, a * current.y + b * c1.y + c * c2.y + e * end.y));
                        }
                        lastControl = c2;
                        current = end;
                        break;
                    }
                    case 'Q':
                    {
                        Vector2 c1 = Add(origin, n[i], n[i + 1]);
                        Vector2 end = Add(origin, n[i + 2], n[i + 3]);
                        for (int s = 1; s <= CurveSteps; s++)
                        {
                            float t = s / (float)CurveSteps, u = 1f - t;
                            outline.Add(new Vector2(u * u * current.x + 2 * u * t * c1.x + t * t * end.x, u * u * current.y + 2 * u * t * c1.y + t * t * end.y));
                        }
                        lastControl = c1;
                        current = end;
                        break;
                    }
                }
            }
            lastCommand = command;
        }
        AddOutline(outline, false);
    }

    void AddOutline(List<Vector2> outline, bool closed)
    {
        if (outline.Count == 0)
            return;
        // A closing point on the start is dropped: the closed outline comes back to it anyway.
        if (closed && outline.Count > 1 && outline[outline.Count - 1].x == outline[0].x && outline[outline.Count - 1].y == outline[0].y)
            outline.RemoveAt(outline.Count - 1);

        SVGGraphicsEdgePoints.Point root = null;
        SVGGraphicsEdgePoints.Point previous = null;
        foreach (Vector2 p in outline)
        {
            var point = new SVGGraphicsEdgePoints.Point { position = p, previous = previous };
            if (root == null)
                root = point;
            point.Root = root;
            _points.Add(point);
            previous = point;
        }
        if (closed)
            root.previous = previous;
    }

    static Vector2 Add(Vector2 origin, float x, float y)
    {
        return new Vector2(origin.x + x, origin.y + y);
    }

    static float Attr(XElement e, string name)
    {
        return Length((string)e.Attribute(name));
    }

    static float Length(string value)
    {
        if (string.IsNullOrEmpty(value))
            return 0f;
        var m = Regex.Match(value, @"^\s*([-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?)");
        return m.Success ? float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) : 0f;
    }

    static List<float> Numbers(string text)
    {
        var list = new List<float>();
        foreach (Match m in Regex.Matches(text, @"[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?"))
            list.Add(float.Parse(m.Value, CultureInfo.InvariantCulture));
        return list;
    }
}
