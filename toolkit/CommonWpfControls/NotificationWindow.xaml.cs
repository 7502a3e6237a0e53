/*
 * Shows a notification as one paragraph in NotificationBox: the message body in bold, two line
 * breaks, then an optional bold link. Clicks on the message text raise TextClicked, and link
 * navigation raises LinkClicked, so the subscribers decide what each click does.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;


namespace CommonWpfControls
{
    /// <summary>
    /// Interaction logic for NotificationWindow.xaml
    /// </summary>
    public partial class NotificationWindow : Window
    {

        public event RoutedEventHandler TextClicked;
        public event RoutedEventHandler LinkClicked;

        public NotificationWindow(NotificationData notificationData)
        {
            InitializeComponent();
            
            var messageText = new Run(notificationData.MessageBody);

            var messageHeader = new Paragraph();
            messageHeader.Inlines.Add(new Bold(messageText));
            messageHeader.Inlines.Add(new LineBreak());
            messageHeader.Inlines.Add(new LineBreak());

            if (!String.IsNullOrEmpty(notificationData.LinkText))
            {
                var linkText = new Run(notificationData.LinkText);

                var link = new Hyperlink(linkText);
                link.Foreground = new SolidColorBrush(Colors.GhostWhite);
                // LinkURL must hold an absolute URI whenever LinkText is non-empty, because the
                // Uri constructor throws on an empty or relative string.
                link.NavigateUri = new Uri(notificationData.LinkURL);
                link.RequestNavigate += navHandler;

                messageHeader.Inlines.Add(new Bold(link));
            }

            // Only the message Run gets this handler, so clicks on the link text do not raise
            // TextClicked; marking the event handled stops it from routing further.
            messageText.AddHandler(
                Hyperlink.MouseLeftButtonDownEvent,
                (MouseButtonEventHandler)((sender, e) =>
                {
                    TextClicked?.Invoke(this, e);
                    e.Handled = true;
                }),
                false
            );

            NotificationBox.Document.Blocks.Add(messageHeader);

            NotificationBox.Foreground = new SolidColorBrush(Colors.GhostWhite);
        }

        /// <summary>
        /// Marking the navigation handled leaves opening the URI to the LinkClicked subscribers.
        /// </summary>
        private void navHandler(object sender, RequestNavigateEventArgs e)
        {
            LinkClicked?.Invoke(this, e);
            e.Handled = true;
        }

    }
    public class NotificationData
    {
        /// <summary>
        /// The link parts default to empty strings, and an empty LinkText leaves the window with no
        /// link.
        /// </summary>
        public NotificationData(string messageBody, string linkText="", string linkURL="")
        {
            MessageBody = messageBody;
            LinkText = linkText;
            LinkURL = linkURL;
        }

        public string MessageBody { get; set; }
        public string LinkText { get; set; }
        public string LinkURL { get; set; }
    }
}
