// Stand-in for the phone's Windows.UI.Notifications: a toast is shown by writing its XML as one
// line on standard output.
using System;
using Windows.Data.Xml.Dom;

namespace Windows.UI.Notifications
{
    /// <summary>
    /// Only ToastText02 exists here; the platform's enum lists further templates.
    /// </summary>
    public enum ToastTemplateType
    {
        ToastText02
    }

    public static class ToastNotificationManager
    {
        public static XmlDocument GetTemplateContent(ToastTemplateType type)
        {
            XmlDocument content = new XmlDocument();
            content.LoadXml("<toast><visual><binding template=\"" + type + "\"><text id=\"1\"></text><text id=\"2\"></text></binding></visual></toast>");
            return content;
        }

        public static ToastNotifier CreateToastNotifier()
        {
            return new ToastNotifier();
        }
    }

    public class ToastNotification
    {
        public ToastNotification(XmlDocument content)
        {
            this.Content = content;
        }

        public XmlDocument Content { get; }
    }

    public class ToastNotifier
    {
        public void Show(ToastNotification notification)
        {
            Console.WriteLine(notification.Content.GetXml());
        }
    }
}
