// Stand-in for the SVG reading plug-in that SVGGrapho uses: not its code.

/// <summary>A device that draws nothing and only keeps the buffer size.</summary>
public class SVGDeviceNull : ISVGDevice
{
    int _width;
    int _height;

    public void SetBufferSize(int width, int height)
    {
        _width = width;
        _height = height;
    }

    public void GetBufferSize(ref int width, ref int height)
    {
        width = _width;
        height = _height;
    }
}
