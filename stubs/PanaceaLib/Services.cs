// Stand-in for the host library's paid services: what the purchase check hands a plug-in, and a
// monitor that tells when it runs out.
using System;
using System.Threading;
using PanaceaLib;

namespace PanaceaLib.Services
{
    public class Service
    {
        public DateTime Expires { get; set; }
    }

    public class ServiceMonitor
    {
        private Timer _timer;

        public event EventHandler<Service> ServiceExpired;

        /// <summary>Raises ServiceExpired when the service that serves the item runs out.</summary>
        public void Monitor(Service service, ServerItem item)
        {
            var due = service.Expires - DateTime.Now;
            _timer?.Dispose();
            _timer = new Timer(s => ServiceExpired?.Invoke(this, service), null, due < TimeSpan.Zero ? TimeSpan.Zero : due, Timeout.InfiniteTimeSpan);
        }
    }
}
