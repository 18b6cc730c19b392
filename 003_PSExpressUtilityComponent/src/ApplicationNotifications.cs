/*
 * Builds toast notifications from the platform's predefined templates and shows them. Each full
 * overload picks a text-only template, or the matching image-and-text template when an image path
 * is given. It then fills the template's text elements in order, sets the image source, and passes
 * the XML to SendNotification. The shorter overloads forward a null image path, so passing null is
 * what selects the text-only layout.
 */
using System;
using Windows.UI.Notifications;
using Windows.Data.Xml.Dom;

namespace PSExpressUtilityComponent
{
    public sealed class ApplicationNotifications
    {
        public static void ShowSingleStringTextNotification(String toastMessage)
        {
            ApplicationNotifications.ShowSingleStringTextNotification(toastMessage, null);
        }

        public static void ShowSingleStringTextNotification(String toastMessage, String imagePath)
        {
            // ToastText01 holds one wrapping text element, and ToastImageAndText01 is the same
            // layout with an image added.
            var toastTemplateType = ToastTemplateType.ToastText01;
            if (imagePath != null)
            {
                toastTemplateType = ToastTemplateType.ToastImageAndText01;
            }

            XmlDocument toastXml = ToastNotificationManager.GetTemplateContent(toastTemplateType);

            // Fill in the text elements
            XmlNodeList toastElements = toastXml.GetElementsByTagName("text");
            // The message is appended as a text node, so any markup characters in it stay literal
            // text instead of being parsed as XML.
            toastElements[0].AppendChild(toastXml.CreateTextNode(toastMessage));

            if (imagePath != null)
            {
                // The first image element of the template receives the given path unchanged as its
                // src.
                XmlNodeList imgElements = toastXml.GetElementsByTagName("image");
                ((XmlElement)imgElements[0]).SetAttribute("src", imagePath);
            }

            SendNotification(toastXml);
        }

        public static void ShowSingleStringTextNotificationWithHeader(String toastHeader, String toastMessage)
        {
            ApplicationNotifications.ShowSingleStringTextNotificationWithHeader(toastHeader, toastMessage, null);
        }

        public static void ShowSingleStringTextNotificationWithHeader(String toastHeader, String toastMessage, String imagePath)
        {
            // ToastText02 shows a bold header in the first text element and the wrapping message
            // in the second.
            var toastTemplateType = ToastTemplateType.ToastText02;
            if (imagePath != null)
            {
                toastTemplateType = ToastTemplateType.ToastImageAndText02;
            }

            XmlDocument toastXml = ToastNotificationManager.GetTemplateContent(toastTemplateType);

            // Fill in the text elements
            XmlNodeList toastElements = toastXml.GetElementsByTagName("text");
            toastElements[0].AppendChild(toastXml.CreateTextNode(toastHeader));
            // Index 1 exists only because the Text02 templates define two text elements; header
            // and message must keep this order.
            toastElements[1].AppendChild(toastXml.CreateTextNode(toastMessage));

            if (imagePath != null)
            {
                XmlNodeList imgElements = toastXml.GetElementsByTagName("image");
                ((XmlElement)imgElements[0]).SetAttribute("src", imagePath);
            }

            SendNotification(toastXml);
        }

        public static void ShowDoubleStringTextNotificationWithHeader(String toastHeader, String toastMessageOne, String toastMessageTwo)
        {
            ApplicationNotifications.ShowDoubleStringTextNotificationWithHeader(toastHeader, toastMessageOne, toastMessageTwo, null);
        }

        public static void ShowDoubleStringTextNotificationWithHeader(String toastHeader, String toastMessageOne, String toastMessageTwo, String imagePath)
        {
            // ToastText04 provides three text elements: a header followed by two separate single
            // lines.
            var toastTemplateType = ToastTemplateType.ToastText04;
            if (imagePath != null)
            {
                toastTemplateType = ToastTemplateType.ToastImageAndText04;
            }

            XmlDocument toastXml = ToastNotificationManager.GetTemplateContent(toastTemplateType);

            // Fill in the text elements
            XmlNodeList toastElements = toastXml.GetElementsByTagName("text");
            toastElements[0].AppendChild(toastXml.CreateTextNode(toastHeader));
            toastElements[1].AppendChild(toastXml.CreateTextNode(toastMessageOne));
            // Indices 0, 1 and 2 map to the header, the first line and the second line; a template
            // with fewer text elements would make this indexing throw.
            toastElements[2].AppendChild(toastXml.CreateTextNode(toastMessageTwo));

            if (imagePath != null)
            {
                XmlNodeList imgElements = toastXml.GetElementsByTagName("image");
                ((XmlElement)imgElements[0]).SetAttribute("src", imagePath);
            }

            SendNotification(toastXml);
        }

        private static void SendNotification(XmlDocument xmlDocument)
        {
            ToastNotification toastNotification = new ToastNotification(xmlDocument);
            // A notifier for the calling app is created on each call, and Show displays the toast
            // immediately.
            ToastNotificationManager.CreateToastNotifier().Show(toastNotification);
        }
    }
}
