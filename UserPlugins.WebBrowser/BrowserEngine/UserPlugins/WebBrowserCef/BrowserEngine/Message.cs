namespace UserPlugins.WebBrowser.BrowserEngine.UserPlugins.WebBrowserCef.BrowserEngine
{
    /// <summary>
    /// One line on the pipes between the browser host and WebBrowser.SubProcess.exe, written with
    /// Utils.Serialize. A command names a Method, a query a Property; an event names its Method, and
    /// a reply carries only Args.
    /// </summary>
    public class Message
    {
        public int Id { get; set; }

        public string Method { get; set; }

        public string Property { get; set; }

        public object[] Args { get; set; }
    }
}
