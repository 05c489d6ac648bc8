// Stand-in for the SVG reading plug-in that SVGGrapho uses: not its code.

/// <summary>The surface that an SVG file is read onto: its size in pixels, set from the file.</summary>
public interface ISVGDevice
{
    void SetBufferSize(int width, int height);

    void GetBufferSize(ref int width, ref int height);
}
