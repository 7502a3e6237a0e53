/*
 * Checks how NotificationWindow lays out a NotificationData message: the window's content is a
 * Grid holding one RichTextBox whose document has one Paragraph, with the title in bold first and,
 * when link text is given, a bold hyperlink last. Navigating that hyperlink must raise LinkClicked
 * once and mark the navigation handled.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using CommonWpfControls;
using Xunit;

namespace Lanvora.Tests.Wpf
{
    public class NotificationWindowTests
    {
        private static Paragraph Message(NotificationWindow window)
        {
            // The casts and Single calls make a test fail if the layout gains another child or
            // block.
            var box = (RichTextBox)((Grid)window.Content).Children.Single();
            return (Paragraph)box.Document.Blocks.Single();
        }

        [Fact]
        public void ShowsTheMessageAndTheLinkAndRaisesLinkClickedWhenTheLinkNavigates()
        {
            var window = new NotificationWindow(new NotificationData("Model updated", "See what changed", "https://lanvora.example/changes"));
            var clicked = 0;
            window.LinkClicked += (sender, e) => clicked++;

            var inlines = Message(window).Inlines;
            Assert.Equal("Model updated", ((Run)((Bold)inlines[0]).Inlines.Single()).Text);
            var link = (Hyperlink)((Bold)inlines.Last()).Inlines.Single();
            Assert.Equal("See what changed", ((Run)link.Inlines.Single()).Text);
            Assert.Equal(new Uri("https://lanvora.example/changes"), link.NavigateUri);

            // Raising RequestNavigate on the hyperlink runs the same handler a click on the link
            // would.
            var navigation = new RequestNavigateEventArgs(link.NavigateUri, null);
            link.RaiseEvent(navigation);

            Assert.Equal(1, clicked);
            Assert.True(navigation.Handled);
        }

        [Fact]
        public void AMessageWithoutLinkTextHasNoLink()
        {
            var window = new NotificationWindow(new NotificationData("Model updated"));

            Assert.DoesNotContain(Message(window).Inlines.OfType<Bold>(), bold => bold.Inlines.Single() is Hyperlink);
        }
    }
}
