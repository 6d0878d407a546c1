/*
 * WinForms control helpers that find the nearest ancestor of a given type, run a delegate on the
 * control's UI thread either queued or blocking, and turn a bitmap into an icon. Both thread
 * helpers skip the work entirely when the control is disposing, disposed or has no window handle
 * yet.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace quameVik.CoreCefSharp.Extension
{
    /// <summary>
    /// 控件拓展.
    /// </summary>
    public static class ControlExtensions
    {
        /// <summary>
        /// 获取指定类型的父控件.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="control"></param>
        /// <returns></returns>
        public static T GetParentOfType<T>(this Control control) where T : Control
        {
            // Returns null before walking when the control is disposed or has no handle yet, even
            // if a matching parent exists.
            if (control.IsDisposed || !control.IsHandleCreated)
            {
                return null;
            }
            var parent = control;
            // The control itself is never tested, because the walk starts at its Parent, so a
            // control of type T is not returned for itself.
            do
            {
                parent = parent.Parent;
                if (parent == null)
                {
                    return null;
                }
            } while (!(parent is T));
            return (T)parent;
        }

        /// <summary>
        /// 线程异步.
        /// </summary>
        /// <param name="control"></param>
        /// <param name="action"></param>
        public static void InvokeOnUiThreadIfRequired(this Control control, Action action)
        {
            if (control.Disposing || control.IsDisposed || !control.IsHandleCreated) { return; }

            if (control.InvokeRequired)
            {
                // BeginInvoke queues the delegate and returns at once. The state is checked again
                // inside because the control can be disposed before the queued call runs.
                control.BeginInvoke(new Action(() =>
                {
                    if (control.Disposing || control.IsDisposed || !control.IsHandleCreated) { return; }
                    action.Invoke();
                }));
            }
            else
            {
                action.Invoke();
            }
        }

        /// <summary>
        /// 线程同步方法.
        /// </summary>
        /// <param name="control"></param>
        /// <param name="action"></param>
        public static void InvokeSyncOnUiThreadIfRequired(this Control control, Action action)
        {
            if (control.Disposing || control.IsDisposed || !control.IsHandleCreated) { return; }
            if (control.InvokeRequired)
            {
                // Invoke blocks the calling thread until the action has finished on the UI thread,
                // and rethrows its exception to the caller.
                control.Invoke(action);
            }
            else
            {
                action.Invoke();
            }
        }

        /// <summary>
        /// Convert a Bitmap into a icon.
        /// </summary>
        /// <param name="img"></param>
        /// <returns></returns>
        public static Icon ImageToIcon(this Image img)
        {
            // The cast throws InvalidCastException when the image is not a Bitmap. GetHicon
            // creates a native icon handle, which Icon.FromHandle wraps.
            return Icon.FromHandle(((Bitmap)img).GetHicon());
        }
    }
}
