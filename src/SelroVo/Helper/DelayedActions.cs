/*
 * Runs an action after a delay, either marshalled onto a control's UI thread through Invoke or
 * directly on the thread-pool thread that runs the continuation. Execute is fire-and-forget and
 * logs failures itself, while ExecuteAwaitable lets the caller await completion and logs
 * exceptions that come back through the await.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SelroVo.Helper
{
    public static class DelayedActions
    {
        public static void Execute(int milliseconds, Action action, Control invokeControl)
        {
            try
            {
                Task.Delay(milliseconds)
                    .ContinueWith((c) =>
                    {
                        try
                        {

                            // With a control, Invoke blocks this pool thread until the UI thread
                            // has run the action. Without one, the action runs on the pool thread,
                            // so it must not touch controls.
                            if (invokeControl != null)
                            {
                                invokeControl.Invoke(action);
                            }
                            else
                            {
                                action.Invoke();
                            }
                        }
                        catch (Exception ex)
                        {
                            Logging.Default.Warning(ex.ToString());
                        }
                    });
            }
            catch (Exception)
            {

            }
        }

        public static async Task ExecuteAwaitable(int milliseconds, Action action, Control invokeControl)
        {
            try
            {
                // Awaiting the continuation means an exception thrown by the action comes back
                // here and is logged instead of reaching the caller.
                await Task.Delay(milliseconds)
                    .ContinueWith((c) =>
                    {
                        if (invokeControl != null)
                        {
                            invokeControl.Invoke(action);
                        }
                        else
                        {
                            action.Invoke();
                        }
                    });
            }
            catch (Exception ex)
            {
                Logging.Default.Warning(ex.ToString());
            }
        }
    }
}
