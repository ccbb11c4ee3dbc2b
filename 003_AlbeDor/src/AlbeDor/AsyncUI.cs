/*
 * Runs UI changes on the thread that owns a control. Each public method checks InvokeRequired.
 * When called from another thread it runs the same work through Control.Invoke; otherwise it does
 * the work directly. UpdateControlUI chooses the property by name at run time through reflection,
 * so the caller passes the name as a string and a value of matching type. A null control is
 * reported on the console and ignored.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
namespace AlbeDor
{
    public static class AsyncUI
    {
        public static void SetControlFront(Control control)
        {
            if (control == null)
            {
                Console.WriteLine("SetControlFront: control is null");
                return;
            }

            if (control.InvokeRequired)
            {
                // Invoke blocks the calling thread until the UI thread has run the delegate. The
                // return right after it keeps the work from being repeated on the calling thread.
                control.Invoke(new Action(() =>
                {
                    control.BringToFront();
                }));
                return;
            }

            // Bring the control to the front
            control.BringToFront();
        }    
        public static void UpdateControlUI(Control control, string propertyName, object value)
        {
            if (control == null)
            {
                Console.WriteLine("UpdateControlUI: control is null");
                return;
            }

            if (control.InvokeRequired)
            {
                control.Invoke(new Action(() =>
                {
                    UpdateControlProperty(control, propertyName, value);
                }));
                return;
            }

            UpdateControlProperty(control, propertyName, value);
        }

        private static void UpdateControlProperty(Control control, string propertyName, object value)
        {
            try
            {
                // Get the property info
                PropertyInfo propertyInfo = control.GetType().GetProperty(propertyName);

                // An unknown name or a read-only property is skipped without notice. A value of
                // the wrong type makes SetValue throw, and the catch below prints that instead of
                // passing it to the caller.
                if (propertyInfo != null && propertyInfo.CanWrite)
                {
                    // Set the value of the property
                    propertyInfo.SetValue(control, value);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
