namespace QuateVia.ingame.flowgame {
    /// <summary>
    /// Remembers the trial object of the latest click, so FlowGame can tell the clicked item from
    /// the other items that fade out with it.
    /// </summary>
    public class FlowItemBehaviour : BaseItemBehaviour {
        public BaseTrialObject CurrentlyClickedObject { get; private set; }

        /// <summary>
        /// The clicked object is recorded before base.ItemClicked runs, since the answer handling
        /// there may already fade the items.
        /// </summary>
        internal override void ItemClicked(QuateVia.game.BaseEvent e) {
            CurrentlyClickedObject = e.sender.GetComponent<BaseTrialObject>();
            base.ItemClicked(e);
        }
    }
}
