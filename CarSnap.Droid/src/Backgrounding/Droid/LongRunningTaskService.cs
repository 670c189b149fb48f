/*
 * For each start request, runs TaskCounter.RunCounter on the thread pool with the token of a new
 * CancellationTokenSource. OnDestroy cancels that source. An OperationCanceledException from the
 * run is posted to the main thread as a CancelledMessage; any other exception stays in a task that
 * nothing awaits.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;

using Backgrounding.Messages;
using Xamarin.Forms;

namespace Backgrounding.Droid
{
    /// <summary>
    /// Runs TaskCounter.RunCounter in the background until the service is stopped.
    /// </summary>
    [Service]
    public class LongRunningTaskService : Service
    {
        /// <summary>
        /// Holds the source of the latest start only, because each OnStartCommand replaces it.
        /// </summary>
        CancellationTokenSource _cts;

        public override IBinder OnBind(Intent intent)
        {
            // Returns no binder, so clients can only start and stop the service.
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            _cts = new CancellationTokenSource();
            var token = _cts.Token;

            Task.Run(async () =>
            {
                try
                {
                    await new TaskCounter().RunCounter(token);
                }
                catch (OperationCanceledException)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        MessagingCenter.Send(new CancelledMessage(), "CancelledMessage");
                    });
                }
            });

            // Sticky lets Android restart the service after killing it; the restart calls
            // OnStartCommand again and so begins a new run.
            return StartCommandResult.Sticky;
        }

        public override void OnDestroy()
        {
            _cts?.Cancel();
            base.OnDestroy();
        }
    }
}
