using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;
using CommonWpfControls;
using Serilog;

namespace RalmeVel
{
    /// <summary>
    /// Helpers for preloading and showing transient popup windows.
    /// </summary>
    public static class WpfWindowHelper
    {
        /// <summary>
        /// Preload any WPF windows on another thread at lower priority
        /// </summary>
        public static void Preload()
        {
            // The windows are built and thrown away on a low-priority background thread so that
            // their first real construction later costs less. Nothing here waits for the thread.
            var thread = new Thread(() =>
            {
                new UpdateFinishedWindow();
                new DropInTemplateInserterWindow();
            })
            {
                Priority = ThreadPriority.Lowest
            };
            // WPF objects can only be created on an STA thread. Without this line the window
            // constructors throw on the background thread.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Shows a transient "Update finished" notification popup.
        /// </summary>
        /// <returns></returns>
        public static async Task ShowTransientUpdateFinishedPopup(ILogger logger)
        {
            Window finishedWindow = null;
            try
            {
                var workingArea = SystemParameters.WorkArea;

                finishedWindow = new UpdateFinishedWindow();
                // This places the popup 100 units in from the bottom-right of the work area, which
                // excludes the taskbar. For example, a work-area bottom of 1040 and a height of
                // 120 give Top = 820.
                finishedWindow.Top = workingArea.Bottom - finishedWindow.Height - 100;
                finishedWindow.Left = workingArea.Right - finishedWindow.Width - 100;
                finishedWindow.ShowInTaskbar = false;
                finishedWindow.Visibility = Visibility.Visible;

                // As Excel steals topmost, we need to keep bringing our window back topmost
                await finishedWindow.Dispatcher.Invoke(async () =>
                {
                    // Wait 2s
                    var elapsedMs = 0;
                    // The check is inclusive, so the loop runs 21 ticks of 100 ms, about 2.1 s,
                    // before the fade starts.
                    while (elapsedMs <= 2000)
                    {
                        await Task.Delay(100);
                        elapsedMs += 100;
                        // Every 100ms, bark back to overlap Excel if Excel is in front.
                        finishedWindow.Topmost = true;
                    }
                });

                await FadeOut(finishedWindow);
            }
            catch (Exception err)
            {
                logger.Error(err.Demystify(), nameof(ShowTransientUpdateFinishedPopup));
                finishedWindow?.Dispatcher.Invoke(() => finishedWindow.Close());
            }
        }

        public static async Task<bool> ShowTransientNotificationPopup(NotificationData notificationData, ILogger logger)
        {
            var clicked = false;
            NotificationWindow notifyWindow = null;
            try
            {
                var workingArea = SystemParameters.WorkArea;

                notifyWindow = new NotificationWindow(notificationData);
                notifyWindow.Top = workingArea.Bottom - notifyWindow.Height - 100;
                notifyWindow.Left = workingArea.Right - notifyWindow.Width - 100;
                notifyWindow.ShowInTaskbar = false;
                // Only one click source is wired up. If there is link text, only the link counts
                // as a click; otherwise only the text does.
                if (!string.IsNullOrEmpty(notificationData.LinkText))
                {
                    notifyWindow.LinkClicked += (s, e) => { clicked = true; };
                }
                else
                {
                    notifyWindow.TextClicked += (s, e) => { clicked = true; };
                }
             
                notifyWindow.Visibility = Visibility.Visible;

                // As Excel steals topmost, we need to keep bringing our window back topmost
                await notifyWindow.Dispatcher.Invoke(async () =>
                {
                    // Wait 10s
                    var elapsedMs = 0;
                    while (elapsedMs <= 10000)
                    {
                        await Task.Delay(100);
                        elapsedMs += 100;
                        // Every 100ms, bark back to overlap Excel if Excel is in front.
                        notifyWindow.Topmost = false;
                        notifyWindow.Topmost = true;
                        // The click handlers and this loop run on the same dispatcher, so a click
                        // ends the wait within about 100 ms.
                        if(clicked) break;
                    }
                });

                await FadeOut(notifyWindow);

                // The flag is read after the fade, so a click during the fade still counts.
                return clicked;
            }
            catch (Exception err)
            {
                logger.Error(err.Demystify(), nameof(ShowTransientUpdateFinishedPopup));
                notifyWindow?.Dispatcher.Invoke(() => notifyWindow.Close());
            }

            // Any failure reports the popup as not clicked.
            return false;
        }

        private static async Task FadeOut(Window window)
        {
            await window.Dispatcher.Invoke(async () =>
            {
                // Fade out the window into nothingness
                var fadeAnimation = new DoubleAnimation()
                {
                    From = window.Opacity,
                    To = 0,
                    Duration = TimeSpan.FromMilliseconds(500)
                };
                // The 500 ms delay below has to match this duration. If it were shorter, the
                // window would close mid-fade.
                window.BeginAnimation(UIElement.OpacityProperty, fadeAnimation);

                // Wait for the fade to complete
                await Task.Delay(500);

                // Close the window
                window.Close();
            });
        }
    }
}
