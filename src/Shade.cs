/*
 * Models a shade whose position is a 0–65535 ushort and simulates manual raise and lower.
 * StartRaise or StartLower creates a timer that steps the stored position by 6554 every 700 ms.
 * Each step raises positionChanged until the end stop or the matching End call disposes the timer.
 * Raise and lower cancel each other, and two flags record whether each timer is disposed. Outside
 * writes to position are stored inverted and are ignored while either timer runs.
 */
using static CrestronHomeController.Models.ShadeLoadJson;
using Newtonsoft.Json;
using Serilog;

namespace CrestronHomeController
{
    public class Shade
    {

        public event EventHandler<EventArgs> positionChanged = new((object d, EventArgs l) => { });

        public ushort position
        {
            get
            {
                return _position;
            }
            set
            {
                // Incoming values are stored inverted: 0 becomes 65535 and 65535 becomes 0. The
                // raw value is kept in _realPosition.
                ushort tmpPos = (ushort)(UInt16.MaxValue - value);


                if (_position == tmpPos)
                    return;

                // While a raise or lower timer is active, external updates are dropped, leaving
                // the timer steps in control.
                if (!_positionLowerTimerIsDisposed || !_positionRaiseTimerIsDisposed)
                    return;

                _logger.Debug("Shade [{Name}:{Id}] position Change {0}->{1}", name, id, _position, tmpPos);
                _position = tmpPos;
                _realPosition = value;
                positionChanged(this, new EventArgs());
            }
        }

        public ushort id { get; set; }

        public string name { get; set; }

        public string subType { get; set; }

        public string connectionStatus { get; set; }

        public int roomId { get; set; }

        private ushort _position;
        private ushort _realPosition;

        private CancellationTokenSource PollToken { get; set; }
        /// <summary>
        /// These start as no-op timers with no due time. The constructor disposes them and sets
        /// both flags to true.
        /// </summary>
        private Timer _positionRaiseTimer = new(obj => { });
        private Timer _positionLowerTimer = new(obj => { });
        private bool _positionRaiseTimerIsDisposed;
        private bool _positionLowerTimerIsDisposed;

        private readonly ILogger _logger;

        public Shade(Models.ShadeLoadJson.Shade shadeLoadJson)
        {
            _logger = Log.ForContext<Shade>();
            try
            {
                // Both flags must be true before position is assigned, or the setter would return
                // early and lose the initial position. Any exception here, including from null
                // JSON, is logged instead of thrown.
                _positionLowerTimer.Dispose();
                _positionLowerTimerIsDisposed = true;
                _positionRaiseTimer.Dispose();
                _positionRaiseTimerIsDisposed = true;
                id = (ushort)shadeLoadJson.id;
                name = shadeLoadJson.name;
                subType = shadeLoadJson.subType;
                connectionStatus = shadeLoadJson.connectionStatus;
                roomId = shadeLoadJson.roomId;
                position = shadeLoadJson.position;

            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Unable to configure shade {Id}, {Name}, {Room}", id, name, roomId);
            }
        }

        private void raisePosition(object subject)
        {
            // The sum is computed as an int, so it can exceed 65535 before clamping. For example,
            // 62000 + 6554 = 68554 becomes 65535, and ten steps from 0 reach the top.
            var tmpPos = position + 6554;

            if (tmpPos > UInt16.MaxValue)
                tmpPos = UInt16.MaxValue;

            _logger.Debug("Shade [{Name}:{Id}] Sending Raise to {0}->{1}", name, id, position, tmpPos);
            // Writes the field directly, bypassing the setter's inversion and timer check.
            _position = (ushort)tmpPos;
            positionChanged(this, new EventArgs());
            // At the top the timer stops itself and sets its flag, which re-enables external
            // position updates.
            if (tmpPos == UInt16.MaxValue)
            {
                _positionRaiseTimer.Dispose();
                _positionRaiseTimerIsDisposed = true;
            }
        }

        public void StartRaise()
        {
            if (!_positionRaiseTimerIsDisposed)
            {
                _positionRaiseTimer.Dispose();
                _positionRaiseTimerIsDisposed = true;
            }

            // First fires after 700 ms, then every 700 ms. The old raise timer is disposed before
            // being replaced, and a running lower timer is stopped.
            _positionRaiseTimer = new(raisePosition, null, 700, 700);
            _positionRaiseTimerIsDisposed = false;

            if (!_positionLowerTimerIsDisposed)
            {
                _positionLowerTimer.Dispose();
                _positionLowerTimerIsDisposed = true;
            }

            // Takes one step immediately, so movement shows without waiting for the first tick.
            raisePosition(null);
        }

        public void EndRaise()
        {
            if (!_positionRaiseTimerIsDisposed)
            {
                _positionRaiseTimer.Dispose();
                _positionRaiseTimerIsDisposed = true;
            }
        }

        private void lowerPosition(object subject)
        {
            // Negative results clamp to 0. For example, 3000 − 6554 = −3554 becomes 0, which also
            // stops the lower timer.
            var tmpPos = position - 6554;

            if (tmpPos < 0)
                tmpPos = 0;

            _logger.Debug("Shade [{Name}:{Id}] Sending Lower to {0}->{1}", name, id, position, tmpPos);
            _position = (ushort)tmpPos;
            positionChanged(this, new EventArgs());
            if (tmpPos == 0)
            {
                _positionLowerTimer.Dispose();
                _positionLowerTimerIsDisposed = true;
            }
        }

        public void StartLower()
        {
            if (!_positionLowerTimerIsDisposed)
            {
                _positionLowerTimer.Dispose();
                _positionLowerTimerIsDisposed = true;
            }

            _positionLowerTimer = new(lowerPosition, null, 700, 700);
            _positionLowerTimerIsDisposed = false;

            if (!_positionRaiseTimerIsDisposed)
            {
                _positionRaiseTimer.Dispose();
                _positionRaiseTimerIsDisposed = true;
            }

            lowerPosition(null);

        }

        public void EndLower ()
        {
            if (!_positionLowerTimerIsDisposed)
            {
                _positionLowerTimer.Dispose();
                _positionLowerTimerIsDisposed = true;
            }
        }
    }
}
