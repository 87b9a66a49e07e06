// Stand-in for the host library's hardware contracts: what a hardware manager and an RFID reader
// plug-in implement, and what the host subscribes to.
using System;
using System.Threading.Tasks;

namespace PanaceaLib.Hardware
{
    public enum HardwareStatus
    {
        Off,
        On
    }

    public interface IHardwareManager
    {
        event EventHandler<HardwareStatus> HandsetStateChanged;
        event EventHandler<HardwareStatus> LcdButtonChange;
        event EventHandler<HardwareStatus> PowerButtonChange;
        HardwareStatus LedState { get; set; }
        HardwareStatus HandsetState { get; }
        HardwareStatus BarcodeScannerState { get; set; }
        bool SpeakersDisabled { get; set; }
        Task Init(string model);
        void StartRinging();
        void StopRinging();
        void SetLcdBacklight(HardwareStatus status);
        void SimulateHandsetState(HardwareStatus status);
        void Stop();
    }
}

namespace PanaceaLib.Hardware.Rfid
{
    public abstract class RfidReaderBase
    {
        /// <summary>Raised with the card's id when a card is put on the reader.</summary>
        public event EventHandler<string> CardConnected;

        /// <summary>Raised with the card's id when the card leaves the reader.</summary>
        public event EventHandler<string> CardDisconnected;

        public abstract void Start();

        public abstract void Stop();

        protected void OnCardConnected(string id)
        {
            CardConnected?.Invoke(this, id);
        }

        protected void OnCardDisconnected(string id)
        {
            CardDisconnected?.Invoke(this, id);
        }
    }
}
