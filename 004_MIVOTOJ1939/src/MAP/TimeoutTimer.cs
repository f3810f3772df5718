using NLog;
using System;

namespace MIVOTO.J1939.MAP
{
    public class TimeoutTimerEventArgs : EventArgs
    {
        public TimeoutTimerEventArgs()
        {
        }
    }

    public class TimeoutTimer
    {
        public delegate void TimerExpiredDelegate(object sender, TimeoutTimerEventArgs e);

        public event TimerExpiredDelegate TimerExpired;

        public void CheckStatus(Object stateInfo)
        {
            // Runs on the timer thread. With no subscriber an expiry does nothing.
            if(TimerExpired != null) TimerExpired(this, new TimeoutTimerEventArgs());
        }
    }
}
