/*
 * Stand-in of the phone's launchers and choosers (Microsoft.Phone.Tasks), its licence
 * (Microsoft.Phone.Marketplace) and vibration (Microsoft.Devices): each prints what the phone
 * would do. Every Show leaves the app and comes back after the current handler returns.
 */
using System;
using System.IO;
using WindowsPhone;

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult { None, OK, Cancel }
    public enum MarketplaceContentType { Applications = 1, Music = 2 }

    public class TaskEventArgs : EventArgs
    {
        public TaskResult TaskResult { get; internal set; }
    }

    public class PhotoResult : TaskEventArgs
    {
        public Stream ChosenPhoto { get; internal set; }
    }

    public sealed class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }

        public void Show()
        {
            Device.Print("[email] To: " + To);
            Device.Print("[email] Subject: " + Subject);
            Device.Print("[email] Body: " + Body);
            Device.Post(() => Device.LeaveAndReturn(null));
        }
    }

    public sealed class MarketplaceReviewTask
    {
        public void Show()
        {
            Device.Print("[store] review page of this app");
            Device.Post(() => Device.LeaveAndReturn(null));
        }
    }

    public sealed class MarketplaceDetailTask
    {
        public string ContentIdentifier { get; set; }
        public MarketplaceContentType ContentType { get; set; }

        public void Show()
        {
            Device.Print("[store] detail page of " + ContentType + " " + ContentIdentifier);
            Device.Post(() => Device.LeaveAndReturn(null));
        }
    }

    // The camera takes the host's next answer as the photo's file path, or "cancel".
    public sealed class CameraCaptureTask
    {
        public event EventHandler<PhotoResult> Completed;

        public void Show()
        {
            Device.Post(() =>
            {
                string path = Device.Ask("[camera] photo file path (or cancel)?")?.Trim();
                var result = new PhotoResult { TaskResult = TaskResult.Cancel };
                if (path != null && File.Exists(path))
                    result = new PhotoResult { TaskResult = TaskResult.OK, ChosenPhoto = new MemoryStream(File.ReadAllBytes(path)) };
                else if (path != "cancel")
                    Device.Print("[camera] no such file");
                Device.LeaveAndReturn(() => Completed?.Invoke(this, result));
            });
        }
    }
}

namespace Microsoft.Phone.Marketplace
{
    public sealed class LicenseInformation
    {
        // The stand-in store never holds a purchase: the app always runs as a trial.
        public bool IsTrial()
        {
            Device.Print("[licence] trial");
            return true;
        }
    }
}

namespace Microsoft.Devices
{
    public sealed class VibrateController
    {
        public static VibrateController Default { get; } = new VibrateController();

        public void Start(TimeSpan duration) => Device.Print("[vibrate] " + duration.TotalMilliseconds + " ms");
    }
}
