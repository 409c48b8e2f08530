/*
 * Walks a Web Forms control tree: GetClosestParent climbs Parent links upward, counting the
 * control itself, and GetControlDown searches children, then descendants depth-first, for a
 * control of type T; both return null when nothing matches.
 */
using System.Web.UI;

namespace PelteNix.Controls
{
    public class ControlHelper
    {
        public static T GetClosestParent<T>(Control control) where T:class
        {
            if (control is T)
            {
                return control as T;
            }
            if (control.Parent == null)
            {
                return null;
            }
            return GetClosestParent<T>(control.Parent);
        }

        public static Control GetControlDown<T>(Control parent, bool recursive) where T:Control
        {
            Control result = null;
            // Every direct child is checked, so when several are a T the last one is kept.
            for (int i = 0; i < parent.Controls.Count; ++i)
            {
                if (parent.Controls[i] is T)
                {
                    result = parent.Controls[i];
                }
            }
            if (result == null)
            {
                if (recursive)
                {
                    for (int i = 0; i < parent.Controls.Count && result == null; result = GetControlDown<T>(parent.Controls[i], recursive), ++i) ;
                }
            }
            return result;
        }
    }
}
