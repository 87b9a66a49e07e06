using System;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using DevExpress.Xpf.Map;
using DevExpress.Xpf.Map.Native;

namespace MapExample
{
    // Usage: MapExample.exe <keyword> [WMS server address]
    // Searches the keyword with the Bing search data and prints the places found; then asks the WMS
    // server for its capabilities, prints its layers and the image request of the first one.
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            // The replies come back on this thread, which owns the map objects.
            var dispatcher = Dispatcher.CurrentDispatcher;
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(dispatcher));

            var wms = new WmsDataProvider();
            wms.ResponseCapabilities += (s, e) =>
            {
                var layers = ((CapabilitiesResponsedEventArgs)e).Layers;
                foreach (var layer in layers)
                    Console.WriteLine("Layer: {0} ({1}), CRS {2}", layer.Name, layer.Title, string.Join(" ", layer.CrsCodes));
                wms.View = new MapControl();
                wms.ActiveLayerName = layers.FirstOrDefault(l => l.Name != null)?.Name;
                Console.WriteLine("Image: " + (wms.ImageSource as WmsImageSource)?.GetMapUri());
                dispatcher.InvokeShutdown();
            };

            var search = new BingSearchData();
            ((IInformationData)search).OnDataResponse += (s, e) =>
            {
                if (e.Error != null)
                    Console.WriteLine("Search failed: " + e.Error.Message);
                foreach (var item in e.Items)
                    Console.WriteLine("Place: " + ((MapPushpin)item).Information);
                if (args.Length > 1)
                    wms.ServerUri = args[1];
                else
                    dispatcher.InvokeShutdown();
            };
            search.Search(args.Length > 0 ? args[0] : "hospital");
            Dispatcher.Run();
        }
    }
}
