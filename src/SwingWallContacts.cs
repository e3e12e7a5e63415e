namespace Swing.UnityPort
{
    /// <summary>
    /// Where his hands and feet hold a wall while he crawls on it: the rig's contacts, and the
    /// tunables of his crawl.
    /// </summary>
    public sealed class SwingWallContacts
    {
        /// <summary>Wall coverage.</summary>
        public float crawlStride = 6f;
        /// <summary>Replant distance, of full reach.</summary>
        public float crawlReach = 0.9f;
        /// <summary>Arm anatomical reach.</summary>
        public float crawlArmReach = 0.9f;
        /// <summary>Leg anatomical reach.</summary>
        public float crawlLegReach = 0.9f;
        /// <summary>Limb time ×.</summary>
        public float crawlStepTime = 1f;
        /// <summary>Limb cadence ×.</summary>
        public float crawlCadence = 1f;
        /// <summary>Hand hold height.</summary>
        public float crawlHandHeight = 0.5f;
        /// <summary>Hand spread across the wall.</summary>
        public float crawlHandWidth = 1.2f;
        /// <summary>Hand travel along the way he crawls.</summary>
        public float crawlHandLead = 1f;
        /// <summary>Hand travel going down, ×.</summary>
        public float crawlDownHandLead = 0.6f;
        /// <summary>Palm clearance off the wall.</summary>
        public float crawlHandPeel = 1f;
        /// <summary>Overhead reach.</summary>
        public float crawlOverheadReach = 1f;
        /// <summary>How closely diagonal limb pairs move together.</summary>
        public float crawlHumanSync = 0.9f;
        /// <summary>Reach arc ×.</summary>
        public float crawlArc = 1f;
    }
}
