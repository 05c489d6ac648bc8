// Stand-in for TextMesh Pro (TMPro): not Unity's code.
namespace TMPro
{
    public enum TextRenderFlags
    {
        DontRender = 0x0,
        Render = 0xFF
    }
}
