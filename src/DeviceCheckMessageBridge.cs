/*
 * Receives calls from the page's JavaScript, each carrying a message name, a JSON argument string
 * and resolve/reject callbacks, and answers them with DeviceCheckService results. SendMessage
 * fires OnFirstMessageReceived once, runs HandleMessage off the UI thread, and serialises the
 * result to JSON. It then settles the page's promise through whichever callback can still execute,
 * or logs when neither can.
 */
using System;
using System.Threading.Tasks;
using CefSharp;
using Newtonsoft.Json;

namespace SelmeNex.DeviceCheck
{
    public class DeviceCheckMessageBridge : IExternalDependency
    {
        private readonly DeviceCheckService _deviceCheckService;

        /// <summary>
        /// Must be set before the first message arrives, because SendMessage invokes it without a
        /// null check.
        /// </summary>
        public Action OnFirstMessageReceived { get; set; }
        private bool _anyMessageSeenYet = false;

        public DeviceCheckMessageBridge(DeviceCheckService deviceCheckService)
        {
            _deviceCheckService = deviceCheckService;
        }

        public async void SendMessage(string message, string args, IJavascriptCallback resolve, IJavascriptCallback reject)
        {
            if (!_anyMessageSeenYet)
            {
                _anyMessageSeenYet = true;
                OnFirstMessageReceived();
            }
            // Both callbacks are disposed once the request has been settled or logged as
            // unresolvable.
            using (resolve)
            using (reject)
            {
                try
                {
                    var result = (await HandleMessage(message, args)).ToJson();
                    // A null result serialises to null, not to the string "null". If resolve can
                    // no longer execute, reject receives the text returned by Logger.LogError
                    // instead.
                    if (resolve.CanExecute)
                        await resolve.ExecuteAsync(result);
                    else if (reject.CanExecute)
                        await reject.ExecuteAsync(
                            Logger.LogError($"Operation completed successfully, but resolve promise for endpoint '{message}'"));
                    else
                        Logger.LogError($"FATAL error in JS / C# bridge. Api potentially hung, wont resolve anymore requests. Cant resolve promise after calling {message}");
                }
                catch (Exception ex)
                {
                    if (reject.CanExecute)
                        await reject.ExecuteAsync(Logger.LogError(
                            $"Error occured while handling request {message}: {ex.Message}", ex));
                    else
                        Logger.LogError($"FATAL error in JS / C# bridge. Api potentially hung, wont resolve anymore requests. Cant resolve rejection due to error after calling {message}");
                }
            }
        }

        /// <summary>
        /// Dispatches by message name on a thread-pool task. "results" wraps the last saved row in
        /// a one-element array, while "save-results", "exit" and unknown names resolve with null.
        /// Blank args for "save-results" deserialise to null, so the save throws, and SendMessage
        /// reports that through reject.
        /// </summary>
        public Task<object> HandleMessage(string message, string args)
        {
            return Task.Run<object>(() =>
            {
                switch (message)
                {
                    case "connection":
                        return _deviceCheckService.GetConnectionInfo();
                    case "system-info":
                        return _deviceCheckService.GetSystemInfo();
                    case "results":
                        return new []{_deviceCheckService.LastResult()};
                    case "save-results":
                        _deviceCheckService.SaveResult(args.FromJson<SaveResult[]>());
                        break;
                    case "exit":
                        _deviceCheckService.Exit();
                        break;
                    default:
                        Logger.LogError($"Unhandled message: {message}({args})");
                        break;
                }
                return null;
            });
        }
    }
}
