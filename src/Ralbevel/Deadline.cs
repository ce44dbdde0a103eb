/*
 * Fixes an absolute end time in Unix seconds when constructed, then compares it with the current
 * clock on every property read.
 */
using System;
using UnityEngine;
using UnityEngine.Profiling;

namespace Ralbevel {
    public class Deadline {
       public readonly double endTime;
       public Deadline(double secondsFromNow) {
           endTime = TimeUtils.GetCurrentUnixTimestampSeconds() + secondsFromNow;
       }

       public double timeLeft {
           get {
               // Clamped at zero, so a passed deadline reports 0 rather than a negative value.
               return Math.Max(0, endTime - TimeUtils.GetCurrentUnixTimestampSeconds());
           }
       }

       public bool hasPassed {
           get {
               return TimeUtils.GetCurrentUnixTimestampSeconds() > endTime;
           }
       }

       public override string ToString() {
           return "Deadline(" + endTime + ")";
       }
   }
}
