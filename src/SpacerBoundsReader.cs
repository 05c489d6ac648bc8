/// <summary>
/// Reports bounds for a RelativeSpacer, centred on this transform. Each side is the parent bounds
/// scaled by the spacer's size, and the aspect mode picks which parent axis feeds each side.
/// Without a reference, or with a non-positive size component, the size is zero.
/// </summary>
[UnityEngine.RequireComponent(typeof(RelativeSpacer))]
public class SpacerBoundsReader : BoundsReader {
  RelativeSpacer m_spacer;

  public SpacerBoundsReader() : base() {}

  RelativeSpacer Spacer {
    get {
      // Looks up the required spacer once and caches it for later calls.
      if (this.m_spacer == null) {
        this.m_spacer = base.gameObject.GetComponent<RelativeSpacer>();
      }

      return this.m_spacer;
    }
  }

  protected override UnityEngine.Bounds GetBounds() {
    if (this.Spacer.RelativeTo != null) {
      if (this.Spacer.Size.x > 0) {
        if (this.Spacer.Size.y > 0) {
          UnityEngine.Bounds parentBounds = this.Spacer.ParentBounds;

          // Example with FROM_VERTICAL, parent size 10x4 and Size (0.5, 0.25): x = 4*0.25 = 1 and
          // y = 1, so both sides follow the parent height.
          float x =  (this.Spacer.Aspect == RelativeScaler.AspectScaling.FROM_VERTICAL) ?
                     (parentBounds.size.y * this.Spacer.Size.y) :
                     (parentBounds.size.x * this.Spacer.Size.x);
          float y = (this.Spacer.Aspect == RelativeScaler.AspectScaling.FROM_HORIZONTAL) ?
                     (parentBounds.size.x * this.Spacer.Size.x) :
                     (parentBounds.size.y * this.Spacer.Size.y);
          return new UnityEngine.Bounds(base.transform.position, new UnityEngine.Vector3(x, y, 0));
        }
      }
    }

    // Fall back to 0 size
    return new UnityEngine.Bounds(base.transform.position, UnityEngine.Vector3.zero);
  }
}
