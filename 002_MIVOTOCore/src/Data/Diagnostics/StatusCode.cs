/*
 * Names the 4-bit diagnostic status and ranks its values so that sorting puts active statuses
 * first, then inactive, then history.
 */
using System;
using System.Collections;

namespace MIVOTO.Core.Data.Diagnostics
{
    public class StatusCode : IComparable
    {
        /// <summary>
        /// Each value combines a base of History 0, Active 1 or Inactive 2 with 4 for pending and 8
        /// for data. The values 3, 7 and 11 to 15 have no name.
        /// </summary>
        public enum StatusEnum
        {
            History = 0,
            Active = 1,
            Inactive = 2,
            HistoryPending = 4,
            ActivePending = 5,
            InactivePending = 6,
            HistoryData = 8,
            ActiveData = 9,
            InactiveData = 10
        }

        public StatusEnum StatusValue { get; set; }

        public StatusCode()
        {
            StatusValue = StatusEnum.Inactive;
        }

        public StatusCode(int rawData)
        {
            // Any int is accepted without checks, and an unnamed value prints as its number.
            StatusValue = (StatusEnum) rawData;
        }

        public override string ToString()
        {
            return StatusValue.ToString();
        }

        public int CompareTo(object obj)
        {
            // A non-StatusCode argument throws InvalidCastException here, and null fails when its
            // value is read.
            var compareTo = (StatusCode) obj;
            var comparer = new SortStatusAscendingHelper();
            return comparer.Compare(StatusValue, compareTo.StatusValue);
        }

        public static IComparer SortStatusAscending()
        {
            return new SortStatusAscendingHelper();
        }

        private class SortStatusAscendingHelper : IComparer
        {
            public int Compare(object x, object y)
            {
                // Both arguments arrive boxed, so anything but a StatusEnum, such as a raw int, is
                // rejected.
                if (x.GetType() != typeof(StatusEnum) || y.GetType() != typeof(StatusEnum))
                {
                    throw (new ArgumentException("Parameters must be of type StatusEnum"));
                }

                //Give state a weighted rank and order by it
                var a = (StatusEnum) x;
                var b = (StatusEnum) y;
                int aWeight = GetStatusWeight(a);
                int bWeight = GetStatusWeight(b);
                return aWeight.CompareTo(bWeight);
            }

            private int GetStatusWeight(StatusEnum status)
            {
                // Within each base, the plain status ranks before pending and pending before data.
                // For example, Active at 0 against HistoryPending at 7 compares as -1.
                switch(status)
                {
                    case StatusEnum.Active:
                        return 0;
                    case StatusEnum.ActivePending:
                        return 1;
                    case StatusEnum.ActiveData:
                        return 2;
                    case StatusEnum.Inactive:
                        return 3;
                    case StatusEnum.InactivePending:
                        return 4;
                    case StatusEnum.InactiveData:
                        return 5;
                    case StatusEnum.History:
                        return 6;
                    case StatusEnum.HistoryPending:
                        return 7;
                    case StatusEnum.HistoryData:
                        return 8;
                    // Unnamed values rank -1 and so sort ahead of Active.
                    default:
                        return -1;
                }
            }
        }
    }
}
