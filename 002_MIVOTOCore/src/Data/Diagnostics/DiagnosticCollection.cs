/*
 * Turns a flat dictionary of controller diagnostic readings into a collection of diagnostic
 * entries keyed by array index. Parse picks one of two layouts: keys containing "Status[" build
 * Diagnostic entries, and keys containing "State[" build DiagnosticExt entries. Each layout first
 * creates one entry per "Code[" key, then fills that layout's own fields, then calls ParseStuff
 * for the fields both layouts share. Time values go through GetTimeSpan, which reads the unit from
 * the compatibility section, and packed clock words go through ParseEcuTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIVOTO.Core.Extensions;

namespace MIVOTO.Core.Data.Diagnostics
{
  /// <summary>
  /// Maps each array index taken from a key (through GetArrayIndex) to the diagnostic entry built
  /// for that slot.
  /// </summary>
  public class DiagnosticCollection : Dictionary<int, IDiagnosticBase>
  {
    /// <summary>
    /// Finds the compatibility variables whose names equal the requested name after ToLower and
    /// Strip("d_", "diag", "_"), then uses the unit of the first match. Only the exact unit "Hours"
    /// reads the value as hours. Any other unit, or no match at all, reads it as seconds, so a
    /// value of 2 becomes two hours or two seconds. compatSec is used without a null check.
    /// </summary>
    public static TimeSpan GetTimeSpan ( string variable, CompatibilitySection compatSec, double value )
    {
      string unit = string.Empty;
      IEnumerable <CompatibilityVariable> compat = compatSec.Variables.Where(x => (x.VariableName.ToLower().Strip("d_", "diag", "_")).Equals(variable));
      if (compat.Any())
      {
        unit = compat.First().Unit;
      }
      if (unit == "Hours")
        return TimeSpan.FromHours(value);
      return TimeSpan.FromSeconds(value);
    }
  
    private static DiagnosticCollection ParseDiagnostic(MIVOTOConvertReturnDictionary cntrlData, CompatibilitySection compatSec)
    {
      var rt = new DiagnosticCollection();// Status,fault
      if (cntrlData == null)
      {
        throw new ArgumentNullException(nameof(cntrlData));
      }

      // This loop must run first, because every later loop looks up an entry by index and the
      // indexer throws KeyNotFoundException when no "Code[" key created that slot. Add also throws
      // if two "Code[" keys yield the same index. Split('.')[0] keeps only the whole-number part
      // of the text, so "12.0" becomes 12.
      foreach (var faultValue in cntrlData.Where(x => x.Key.Contains("Code[")))
      {
        rt.Add(faultValue.Key.GetArrayIndex(), new Diagnostic { FaultCode = new FaultCode(Convert.ToUInt16(faultValue.Value.ValueAsString.Split('.')[0])) });
      }
      // The cast to Diagnostic holds because this method creates only Diagnostic entries.
      foreach (var statusValue in cntrlData.Where(x => (x.Key.Contains("Status["))).Select(x => x))
      {
       ((Diagnostic)rt[statusValue.Key.GetArrayIndex()]).Status = new Status(Convert.ToUInt16(statusValue.Value.ValueAsString.Split('.')[0]));
      }
      
      foreach (var count in cntrlData.Where(x => x.Key.IsDiagMatch("dtc")).Select(x => x))
      {
        var dtc = Convert.ToUInt32(count.Value.ValueAsString.Split('.')[0]);// DTC
        // Only the low seven bits are kept as the count, so a raw value of 200 gives 200 & 127 =
        // 72.
        rt[count.Key.GetArrayIndex()].Count = (int)dtc & 127;
      }
      ParseStuff(cntrlData, compatSec, rt);
      return rt;
    }

    /// <summary>
    /// Fills the fields both layouts share into entries that already exist, so it must run after
    /// the "Code[" pass of either parse method. Each time field is converted with the unit that
    /// GetTimeSpan looks up for that variable name.
    /// </summary>
    private static void ParseStuff(MIVOTOConvertReturnDictionary cntrlData, CompatibilitySection compatSec, DiagnosticCollection diagCol)
    {
      foreach (var recentTime in cntrlData.Where(x => x.Key.IsDiagMatch("recenttime")).Select(x => x))
      {
        diagCol[recentTime.Key.GetArrayIndex()].RecentTime =GetTimeSpan("recenttime", compatSec, recentTime.Value.ValueAsNumber);
      }
      foreach (var firstTime in cntrlData.Where(x => x.Key.IsDiagMatch("firsttime")).Select(x => x))
      {
        diagCol[firstTime.Key.GetArrayIndex()].FirstTime = GetTimeSpan("firsttime", compatSec, firstTime.Value.ValueAsNumber);
      }
      foreach (var histFirstTime in cntrlData.Where(x => x.Key.IsDiagMatch("histfirsttime")).Select(x => x))
      {
        diagCol[histFirstTime.Key.GetArrayIndex()].HistFirstTime = GetTimeSpan("histfirsttime", compatSec, histFirstTime.Value.ValueAsNumber);
      }
      foreach (var histDuration in cntrlData.Where(x => x.Key.IsDiagMatch("histduration")).Select(x => x))
      {
        diagCol[histDuration.Key.GetArrayIndex()].HistDuration = GetTimeSpan("histduration", compatSec, histDuration.Value.ValueAsNumber);
      }
      foreach (var duration in cntrlData.Where(x => x.Key.IsDiagMatch("duration")).Select(x => x))
      {
        diagCol[duration.Key.GetArrayIndex()].Duration =GetTimeSpan("duration", compatSec, duration.Value.ValueAsNumber);
      }
      foreach (var histCount in cntrlData.Where(x => x.Key.IsDiagMatch("histcount")).Select(x => x))
      {
        diagCol[histCount.Key.GetArrayIndex()].HistCount = Convert.ToUInt16(histCount.Value.ValueAsString.Split('.')[0]);
      }
      foreach (var histFirstClock in cntrlData.Where(x => x.Key.Contains("Hist_First_Clock[")).Select(x => x))
      {
        var packedClock = Convert.ToUInt32(histFirstClock.Value.ValueAsString.Split('.')[0]);// UnsignedNum
        diagCol[histFirstClock.Key.GetArrayIndex()].EcuHistFirstClock = DiagnosticCollection.ParseEcuTime(packedClock);
      }
      // Every "Hist_First_Clock[" key also contains "First_Clock[", so the second condition stops
      // history clocks from overwriting EcuFirstClock.
      foreach (var firstClock in cntrlData.Where(x => x.Key.Contains("First_Clock[") && !x.Key.Contains("Hist_First_Clock[")).Select(x => x))
      {
        var packedClock = Convert.ToUInt32(firstClock.Value.ValueAsString.Split('.')[0]);// UnsignedNum
        diagCol[firstClock.Key.GetArrayIndex()].EcuFirstClock=DiagnosticCollection.ParseEcuTime(packedClock);
      }
      foreach (var clock in cntrlData.Where(x => x.Key.Contains("Recent_Clock[")).Select(x => x))
      {
        var packedClock = Convert.ToUInt32(clock.Value.ValueAsString.Split('.')[0]);// UnsignedNum
        diagCol[clock.Key.GetArrayIndex()].EcuRecentClock=DiagnosticCollection.ParseEcuTime(packedClock);
      }
      foreach (var recentDuration in cntrlData.Where(x => x.Key.IsDiagMatch("recentduration")).Select(x => x))
      {
        diagCol[recentDuration.Key.GetArrayIndex()].RecentDuration = GetTimeSpan("recentduration", compatSec, recentDuration.Value.ValueAsNumber);
      }
    }
    private static DiagnosticCollection ParseDiagnosticExt(MIVOTOConvertReturnDictionary cntrlData, CompatibilitySection compatSec)
    {
      var rt = new DiagnosticCollection();// Status,fault
      if (cntrlData == null)
      {
        throw new ArgumentNullException(nameof(cntrlData));
      }

      // This mirrors the first pass of ParseDiagnostic, but it creates DiagnosticExt entries so
      // that the casts in the loops below succeed.
      foreach (var faultValue in cntrlData.Where(x => x.Key.Contains("Code[")))
      {
        rt.Add(faultValue.Key.GetArrayIndex(), new DiagnosticExt { FaultCode = new FaultCode(Convert.ToUInt16(faultValue.Value.ValueAsString.Split('.')[0])) });
      }
      foreach (var statusValue in cntrlData.Where(x => (x.Key.Contains("State[")))
          .Select(x => x))
      {
        ((DiagnosticExt)rt[statusValue.Key.GetArrayIndex()]).State = State.Parse(Convert.ToUInt16(statusValue.Value.ValueAsString.Split('.')[0]));
      }
      foreach (var count in cntrlData.Where(x => x.Key.IsDiagMatch("count")).Select(x => x))
      {
        ((DiagnosticExt)rt[count.Key.GetArrayIndex()]).Count = Convert.ToUInt16(count.Value.ValueAsString.Split('.')[0]);
      }
      foreach (var pendingCounts in cntrlData.Where(x => x.Key.IsDiagMatch("pendingcounts")).Select(x => x))
      {
        ((DiagnosticExt)rt[pendingCounts.Key.GetArrayIndex()]).PendingCounts = Convert.ToUInt16(pendingCounts.Value.ValueAsString.Split('.')[0]);
      }
      foreach (var pendingFirstTime in cntrlData.Where(x => x.Key.IsDiagMatch("pendingfirsttime")).Select(x => x))
      {
       
        ((DiagnosticExt)rt[pendingFirstTime.Key.GetArrayIndex()]).PendingFirstTime = GetTimeSpan("pendingfirsttime", compatSec, pendingFirstTime.Value.ValueAsNumber);
      }
      foreach (var pendingRecentTime in cntrlData.Where(x => x.Key.IsDiagMatch("pendingrecenttime")).Select(x => x))
      {
       ((DiagnosticExt)rt[pendingRecentTime.Key.GetArrayIndex()]).PendingRecentTime = GetTimeSpan("pendingrecenttime", compatSec, pendingRecentTime.Value.ValueAsNumber);
      }
      foreach (var histPendingCounts in cntrlData.Where(x => x.Key.IsDiagMatch("histpendingcounts"))
          .Select(x => x))
      {
        ((DiagnosticExt)rt[histPendingCounts.Key.GetArrayIndex()]).HistPendingCounts = Convert.ToUInt16(histPendingCounts.Value.ValueAsString.Split('.')[0]);
      }
      foreach (var histPendingFirstTime in cntrlData.Where(x => x.Key.IsDiagMatch("histpendingfirsttime"))
    .Select(x => x))
      {
       
        ((DiagnosticExt)rt[histPendingFirstTime.Key.GetArrayIndex()]).HistPendingFirstTime = GetTimeSpan("histpendingfirsttime", compatSec, histPendingFirstTime.Value.ValueAsNumber);
      }
      foreach (var serviceTimeCounter in cntrlData.Where(x => x.Key.IsDiagMatch("servicetimecounter"))
        .Select(x => x))
      {
        ((DiagnosticExt)rt[serviceTimeCounter.Key.GetArrayIndex()]).ServiceTimeCounter = Convert.ToUInt32(serviceTimeCounter.Value.ValueAsString.Split('.')[0]);
      }
      foreach (var activeTimeCounter in cntrlData.Where(x => x.Key.IsDiagMatch("activetimecounter")).Select(x => x))
      {
        ((DiagnosticExt)rt[activeTimeCounter.Key.GetArrayIndex()]).ActiveTimeCounter = Convert.ToUInt16(activeTimeCounter.Value.ValueAsString.Split('.')[0]);
      }
      // Convert.ToByte throws OverflowException for whole parts above 255.
      foreach (var activeIgnCounter in cntrlData.Where(x => x.Key.IsDiagMatch("activeigncounter")).Select(x => x))
      {
        var byteValue = Convert.ToByte(activeIgnCounter.Value.ValueAsString.Split('.')[0]);
        ((DiagnosticExt)rt[activeIgnCounter.Key.GetArrayIndex()]).ActiveIgnCounter = ((byteValue & 63));
      }
      ParseStuff(cntrlData, compatSec, rt);
      return rt;
    }

    /// <summary>
    /// Checks "Status[" before "State[", so input that has both kinds of key is parsed with the
    /// Diagnostic layout. Input with neither kind returns an empty collection, and a null
    /// dictionary throws ArgumentNullException.
    /// </summary>
    public static DiagnosticCollection Parse( MIVOTOConvertReturnDictionary cntrlData,  CompatibilitySection compatSec)
    {
      if (cntrlData == null)
      {
        throw new ArgumentNullException(nameof(cntrlData));
      }
      if (cntrlData.Any(x => x.Key.Contains("Status[")))
        return ParseDiagnostic(cntrlData, compatSec);
      if (cntrlData.Any(x => x.Key.Contains("State[")))
        return ParseDiagnosticExt(cntrlData, compatSec);
      return new DiagnosticCollection();
    }
    /// <summary>
    /// Unpacks a 32-bit clock word. From the top, it reads a 7-bit year offset added to 2000, a
    /// 4-bit month, a 5-bit day, the hour field, a 6-bit minute and a 5-bit count of two-second
    /// steps, and it returns the result as UTC. A word of zero means no clock and gives
    /// DateTime.MinValue.
    /// </summary>
    private static DateTime ParseEcuTime(uint time)
    {
      if (time == 0)
        return DateTime.MinValue;
      try
      {
        uint startYear = ((time & 0b11111110000000000000000000000000) >> 25) + 2000;
       
        uint startMonth = (time & 0b00000001111000000000000000000000) >> 21;

        uint startDay = (time & 0b00000000000111110000000000000000) >> 16;

        uint startHour = (time & 0b00000000000000001111100100000000) >> 11;

        uint startMinute = (time & 0b00000000000000000000011111100000) >> 5;

        // The seconds field counts two-second steps, so a field of 30 or 31 gives 60 or 62. The
        // DateTime constructor rejects those values, and the catch below turns that into MinValue.
        uint startSecond = (time & 0b0000000000000000000000000011111) * 2;
        return new DateTime((int)startYear, (int)startMonth, (int)startDay, (int)startHour, (int)startMinute, (int)startSecond,0,DateTimeKind.Utc);
      }
      catch (Exception)
      {
        // Any field combination the DateTime constructor rejects, such as month 0 or day 0, gives
        // the same MinValue as an empty clock.
        return DateTime.MinValue;
      }
    }
  
  }
}
