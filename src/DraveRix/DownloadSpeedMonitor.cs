/*
 * Declares an empty class in the DraveRix namespace, with no fields or methods.
 */
using UnityEngine;

namespace DraveRix {
  public class DownloadSpeedMonitor {
    
  }
}
