public class RelativeTransformerUpdater : UnityEngine.MonoBehaviour {
  System.Collections.Generic.List<RelativeScaler> transformerRescalers;
  System.Collections.Generic.List<RelativePositioner> transformerPositioners;

  static RelativeTransformerUpdater instance = null;

  bool requiresUpdate = true;

  RelativeTransformerUpdater() : base() {
  }

  public static RelativeTransformerUpdater Instance {
    get {
      if (instance == null) {
        if (QuateVia.Game.Exited) {
          throw new System.Exception("Trying to instantiate RelativeTransformerUpdater after game has exited");
        }
        UnityEngine.GameObject tmp = new UnityEngine.GameObject("RelativeTransformerUpdater");
        instance = tmp.AddComponent<RelativeTransformerUpdater>();
      }
      return instance;
    }
  }

  void Awake() {
    this.transformerRescalers = new System.Collections.Generic.List<RelativeScaler>();
    this.transformerPositioners = new System.Collections.Generic.List<RelativePositioner>();
  }

  void Start() {
    ResolutionChange.Instance.AttachListener(new QuateVia.DefaultDelegate(this.Invalidate), true);
  }

  void OnDestroy() {
    if (!QuateVia.Game.Exited) {
      // Detach whether or not we need to -- doesn't hurt, and defensive coding is
      // always a good thing.
      ResolutionChange.DetachListener(new QuateVia.DefaultDelegate(this.Invalidate));
    }
  }

  // In order to guarantee the order of operations with transformer dependancies, we need to
  // carefully control the order in which updated are called. This is the only way to ensure
  // a robust result. Otherwise updates (which are called in "dependancy" order) can cause
  // objects to move in ways that no longer satisfy constrains (because a descendent moves,
  // updates, and then moves the ancestor).
  static void UpdateTransformer(RelativeTransformerBase transformer) {
    if (transformer != null && transformer.enabled) {
      transformer.OrderedBaseUpdate();
    }
  }

  void LateUpdate() {
    int iterations = 0;
    while (this.requiresUpdate && ++iterations < 100) {
      this.requiresUpdate = false;

      // Sizes must be updated before positions because size updates modify positions and
      // not the other way around. If we did this in the other order, size would be wrong.
      // The first loop also must be a first "run through" of the size updates/positioning,
      // since dependancies within a list are not updated in a deterministic order.
      if (this.transformerRescalers != null) {
        for (int i = 0; i < this.transformerRescalers.Count; i++) {
          UpdateTransformer(this.transformerRescalers[i]);
        }
        // If relative transformers are PositionRelative'ing with respect to their parents
        // we cannot call their update until all parents are finished updating (otherwise if a
        // child gets Update'd first from the loop before its parent, it will use the size of the
        // parent from the last frame, leading to incorrect centering or updating).
        if (!this.requiresUpdate) {
          for (int i = 0; i < this.transformerPositioners.Count; i++) {
            UpdateTransformer(this.transformerPositioners[i]);
          }
        }
      }
    }
    if (iterations >= 100) {
#if (UNITY_APPLE || UNITY_ANDROID)
      UnityEngine.Handheld.Vibrate();
#endif
      UnityEngine.Debug.LogError("Too many updates on relative updater!");
    }
  }

  public void Register(RelativeTransformerBase transformer) {
    bool was_registered = false;
    if (transformer is RelativeScaler) {
      RelativeScaler rescaler = transformer as RelativeScaler;
      if (!this.transformerRescalers.Contains(rescaler)) {
        this.transformerRescalers.Add(rescaler);
      } else {
        was_registered = true;
      }
    } else if (transformer is RelativePositioner) {
      RelativePositioner positioner = transformer as RelativePositioner;
      if (!this.transformerPositioners.Contains(positioner)) {
        this.transformerPositioners.Add(positioner);
      } else {
        was_registered = true;
      }
    }

    if (!was_registered) {
      transformer.ChangedListeners += this.HandleRelativeTransformerChanged;
      this.Invalidate();
    }
  }

  public static void Unregister(RelativeTransformerBase transformer) {
    if (instance != null) {
      bool was_unregistered = false;
      if (transformer is RelativeScaler) {
        was_unregistered = instance.transformerRescalers.Remove (transformer as RelativeScaler);
      } else if (transformer is RelativePositioner) {
        was_unregistered = instance.transformerPositioners.Remove (transformer as RelativePositioner);
      }

      if (was_unregistered) {
        transformer.ChangedListeners -= instance.HandleRelativeTransformerChanged;
        instance.Invalidate();
      }
    }
  }

  void HandleRelativeTransformerChanged(RelativeTransformerBase sender) {
    this.Invalidate();
  }

  void HandleResolutionChanged() {
    this.Invalidate();
  }

  void Invalidate() {
    this.requiresUpdate = true;
  }
}
