/*
 * Extends the ASP.NET drop-down list so that each item's attributes survive postbacks, which the
 * base control's view state does not carry. SaveViewState packs the base state and every item's
 * attributes into one array. LoadViewState unpacks that array after the base class has restored
 * the items, so the two methods must keep the same layout.
 */
namespace PelteNix.Helpers 
{
    /// <summary>
    /// DropDownList that keeps the attributes of its items in view state
    /// </summary>
    public class DropDownList : System.Web.UI.WebControls.DropDownList
    {
        /// <summary>
        /// Slot 0 holds the base state and slot i+1 holds item i's attributes, or null when it has
        /// none. If only item 1 has class=a and title=b, the result is { base, null,
        /// {"class","a","title","b"} }.
        /// </summary>
        protected override object SaveViewState()
        {
            // allocate array to store states of us + all child items
            object[] states = new object[this.Items.Count + 1];

            // get our state
            object baseState = base.SaveViewState();
            states[0] = baseState;

            // flag
            bool someChildHasAttributes = false;

            // get child viewstate
            for (int i = 0; i < this.Items.Count; i++)
            {
                if (this.Items[i].Attributes.Count > 0)
                {
                    someChildHasAttributes = true;

                    // collection with key, value pairs becoming sequential in array 
                    object[] attr = new object[this.Items[i].Attributes.Count * 2];
                    int idx = 0;

                    foreach (string key in this.Items[i].Attributes.Keys)
                    {
                        attr[idx++] = key;
                        attr[idx++] = this.Items[i].Attributes[key];
                    }

                    // store
                    states[i + 1] = attr;
                }
            }

            // When no item has attributes the array is dropped and the plain base state is
            // returned, so LoadViewState tells the two shapes apart by checking for an object
            // array.
            if (someChildHasAttributes)
            {
                return states;
            }

            return baseState;
        }

        protected override void LoadViewState(object savedState)
        {
            if (savedState == null)
                return;

            if (savedState is object[])
            {
                object[] states = (object[])savedState;
                // The base state is loaded first so the items exist before attributes are
                // attached; item i-1 must sit at the position it had when saved.
                base.LoadViewState(states[0]);

                for (int i = 1; i < states.Length; i++)
                {
                    if (states[i] != null)
                    {
                        object[] attr = (object[])states[i];

                        for (int j = 0; j < attr.Length; j += 2)
                        {
                            // Pairs are read back as key at j and value at j+1, both turned into
                            // strings.
                            this.Items[i - 1].Attributes.Add(attr[j].ToString(), attr[j + 1].ToString());
                        }
                    }
                }
                return;
            }

            base.LoadViewState(savedState);
        }
    }
}
