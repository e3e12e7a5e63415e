/*
 * Combines OwnsY flags from many activity classes into two read-only checks; Any is true whenever
 * Rings is, or when either of two further flags is set.
 */
using UnityEngine;

namespace Swing.UnityPort {
public static class SwingOwnsY {
  public static bool Any {
    get { return Rings || SwingStoreFire.OwnsY || SwingStoryDam.OwnsY; }
  }
  public static bool Rings {
    get {
      // Recomputed on every read, with nothing cached; || stops at the first true flag.
      return SwingCourseMission.OwnsY || SwingRangeMission.OwnsY   ||
             SwingOverwatch.OwnsY  || SwingClosetSpot.OwnsY      ||
             SwingRingRun.OwnsY    || SwingSwingSchool.OwnsY     ||
             SwingRooftopRun.OwnsY || SwingSpeedRun.OwnsY        ||
             SwingWebRun.OwnsY     || SwingSkydive.OwnsY         ||
             SwingSideJobs.OwnsY;
    }
  }
}
}
