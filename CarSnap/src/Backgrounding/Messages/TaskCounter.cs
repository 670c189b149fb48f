/*
 * Holds a cancellable counter and the message types sent between parts of the app. RunCounter
 * loops on a pool thread, adding one every 250 ms and posting the count as a TickedMessage through
 * MessagingCenter on the main thread until the token is cancelled. The other classes are empty
 * marker messages or single-string payloads.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Backgrounding.Messages;
using Xamarin.Forms;
namespace Backgrounding.Messages
{
    public class TaskCounter
    {
        

        public async Task RunCounter(CancellationToken token)
        {
            // Passing the token to Task.Run means a token cancelled before start skips the loop,
            // and awaiting the task rethrows OperationCanceledException to the caller.
            await Task.Run(async () =>
           {
               long count = 0;
               for (; count < long.MaxValue; count++)
               {
                   // Cancellation is only checked here, and the delay does not get the token, so
                   // one more tick can still be sent after cancelling.
                   token.ThrowIfCancellationRequested();
                   await Task.Delay(250);
                   var message = new TickedMessage
                   {
                       Message = count.ToString()
                   };
                   // Subscribers receive each tick on the UI thread, so they can update controls
                   // directly.
                   Device.BeginInvokeOnMainThread(() =>
                   {
                       MessagingCenter.Send<TickedMessage>(message, "TickedMessage");
                   }); 
               }
           }, token);
        }
    }
    public class CancelledMessage
    {
    }

    public class StartLongRunningTaskMessage
    {
    }

    public class StopLongRunningTaskMessage
    {
    }

    public class TickedMessage
    {
        public string Message { get; set; }
    }


    public class LocationSavedMessage
    {
        public string Message { get; set; }
       
    }
}
