/*
 * Lists the list-features of the current SharePoint list in a repeater and lets the user toggle,
 * configure or add them. On load it first handles an optional action query-string value that
 * deletes stored list-feature properties. It then binds a lazily built DataTable with one row per
 * feature. Button clicks carry the feature Guid in CommandArgument, rebuild the feature from the
 * current context and redirect, so every change is shown by a fresh request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;
using System.Data;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Globalization;
using Microsoft.SharePoint.Utilities;
using PelteNix.SharePoint.Helpers;
using Microsoft.SharePoint.Administration;

namespace PelteNix.SharePoint.ListFeatures
{
    /// <summary>
    /// User control whose markup supplies lblEmpty and repeater; every handler reads the list and
    /// web from SPContext.Current rather than from its own state.
    /// </summary>
    public class ListFeatureActivator : System.Web.UI.UserControl
    {
        #region Fields

        /// <summary>
        /// Label that is shown when there are no features available
        /// </summary>
        protected Label lblEmpty;

        /// <summary>
        /// Repeater that displays the list-features
        /// </summary>
        protected Repeater repeater;

        /// <summary>
        /// Datatable that contains the list-features
        /// </summary>
        private DataTable dataTable;

        #endregion

        #region Event handlers

        #region Button: Activate/deactivate list-feature
        /// <summary>
        /// Event handler for activating list-features
        /// </summary>
        /// <param name="objSender"></param>
        /// <param name="evtargs"></param>
        protected void BtnActivateFeature_Click(object objSender, EventArgs evtargs)
        {
            //Button that was pressed
            Button btnSender = (Button)objSender;

            //Feature to activate/deactivate
            Guid featureId = new Guid(btnSender.CommandArgument);
            // CommandArgument holds the FeatureId column value written by
            // BuildDataRowFromListFeature; a value that is not a Guid makes the Guid constructor
            // throw FormatException before anything is changed.
            ListFeature lf = ListFeature.Instantiate(
                featureId,
                SPContext.Current.List,
                SPContext.Current.Web);

            // Toggles the current state: an active feature is deactivated and an inactive one
            // activated. Postback click events fire after OnLoad, so the table already bound on
            // this request still shows the old state; the redirect below reloads the same path and
            // query so the table is rebuilt.
            if (lf.IsActive)
            {
                //Feature is active
                //We deactivate it

                lf.Deactivate();
            }
            else
            {
                //Feature is inactive
                //We activate it

                lf.Activate();
            }

            //Refresh the page
            SPUtility.Redirect(
                                String.Format(
                                                "{0}{1}",
                                                SPHelper.GetAbsoluteUrlOfServer(SPContext.Current.Web),
                                                HttpContext.Current.Request.Url.PathAndQuery),
                                SPRedirectFlags.Default,
                                HttpContext.Current);
        }
        #endregion

        #region Button: Settings
        /// <summary>
        /// Event handler for the settings-button
        /// </summary>
        /// <param name="objSender"></param>
        /// <param name="evtargs"></param>
        protected void BtnSettings_Click(object objSender, EventArgs evtargs)
        {
            //Button that was pressed
            Button btnSender = (Button)objSender;

            //Feature to open settings from
            Guid featureId = new Guid(btnSender.CommandArgument);
            // The feature is rebuilt only to read its relative settings URL; this redirect uses
            // UseSource, unlike the refresh redirect above, which uses Default.
            ListFeature lf = ListFeature.Instantiate(
                featureId,
                SPContext.Current.List,
                SPContext.Current.Web);

            //Open the settings page
            SPUtility.Redirect(
                    lf.SettingsUrlRelative,
                    SPRedirectFlags.UseSource,
                    HttpContext.Current);
        }
        #endregion

        #region Button: Add
        /// <summary>
        /// Event handler for the add-button
        /// </summary>
        /// <param name="objSender"></param>
        /// <param name="evtargs"></param>
        protected void BtnAdd_Click(object objSender, EventArgs evtargs)
        {
            //Open the 'add-feature-page'
            SPUtility.Redirect(
                    this.AddFeatureUrl,
                    SPRedirectFlags.UseSource,
                    HttpContext.Current);
        }
        #endregion

        #region Control: On load
        /// <summary>
        /// <see cref="System.Web.UI.Control.OnLoad"/>
        /// </summary>
        /// <param name="evtargs"></param>
        protected override void OnLoad(EventArgs evtargs)
        {
            base.OnLoad(evtargs);

            // Runs before the repeater and label are touched so that the child controls exist when
            // they are bound and written.
            EnsureChildControls();

            string action = string.Empty;

            // The action is read from Action or action; when neither is present it stays the empty
            // string and all cleanup is skipped.
            if (Request.QueryString["Action"] != null)
            {
                action = Request.QueryString["Action"];
            }
            else if (Request.QueryString["action"] != null)
            {
                action = Request.QueryString["action"];
            }

            if (!string.IsNullOrEmpty(action))
            {
                // Trimming and lowercasing lets values such as ' Clean ' or 'CLEARWEB' match the
                // comparisons below; any other value is ignored.
                action = action.Trim().ToLower();

                if (action == "clean" || action == "clear")
                {
                    // clean and clear delete the properties stored under a key manager built for
                    // the current list.
                    ListFeature.DeleteProperties(new ListFeatureKeyManager(SPContext.Current.List), SPContext.Current.Web);
                }
                else if (action == "cleanweb" || action == "clearweb")
                {
                    // cleanweb and clearweb use a key manager built without a list argument,
                    // together with the current web.
                    ListFeature.DeleteProperties(new ListFeatureKeyManager(), SPContext.Current.Web);
                }
            }

            //Load the feature-list
            this.repeater.DataSource = DataTable;
            // Binding follows the cleanup, so the table is built after any deletion; the DataTable
            // property builds it here and the row-count check below reuses the same instance.
            this.repeater.DataBind();

            //If the datatable is empty, show a label that states there are no features available
            if (DataTable.Rows.Count == 0)
            {
                // The message is HTML-encoded because a Label writes its Text into the page
                // without encoding it.
                this.lblEmpty.Text = SPHttpUtility.HtmlEncode(SPResource.GetString("NoFeaturesText"));
            }
        }
        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// Get the URL to the list-feature-add-page for this list
        /// </summary>
        protected string AddFeatureUrl
        {
            get
            {
                // Placeholder {1} is the web URL and {0} the list Guid, so the result is the web
                // URL followed by /_layouts/AddListFeature.aspx?List= and the list id.
                return String.Format("{1}/_layouts/AddListFeature.aspx?List={0}",
                                        SPContext.Current.ListId,
                                        SPContext.Current.Web.Url);
            }
        }

        /// <summary>
        /// Datatable that contains the information on current list-features
        /// and available list-features
        /// </summary>
        private DataTable DataTable
        {
            get
            {
                // Built on first access and cached in the field for the lifetime of this control
                // instance, which is a single request.
                if (dataTable == null)
                {
                    dataTable = BuildFeatureListDataTable();
                }

                return dataTable;
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Add features to the data-table.
        /// </summary>
        /// <param name="dtblFeatureList">The datatable to add the features to</param>
        private void AddFeaturesToTable(ref DataTable dtblFeatureList)
        {
            //Features of the current list
            List<ListFeature> listFeatures = ListFeature.GetListFeatures(SPContext.Current.List);

            //Create a new datarow
            DataRow drowSiteFeatureToAdd;

            //Loop through all list-features 
            foreach (ListFeature feature in listFeatures)
            {
                //Build a new row from the list-feature
                drowSiteFeatureToAdd = BuildDataRowFromListFeature(feature, dtblFeatureList);

                //Add the row to the datatable
                dtblFeatureList.Rows.Add(drowSiteFeatureToAdd);
            }
        }

        /// <summary>
        /// Build a datarow from a specific list-feature
        /// </summary>
        /// <param name="feature">The feature from which to construct a datarow</param>
        /// <param name="dtblFeatures">The datatable that will contain the new datarow</param>
        /// <returns></returns>
        private DataRow BuildDataRowFromListFeature(ListFeature feature, DataTable dtblFeatures)
        {
            // One culture is used for every localized value of the row: title, image URL, image
            // alt text and description.
            CultureInfo ci = SPHelper.CurrentCultureInfo;

            //Create a new datarow
            DataRow drowSiteFeature = dtblFeatures.NewRow();

            drowSiteFeature["FeatureId"] = feature.Id.ToString();
            drowSiteFeature["Title"] = feature.GetTitle(ci);
            drowSiteFeature["ImageUrl"] = feature.Definition.GetImageUrl(ci);
            drowSiteFeature["ImageAlt"] = feature.Definition.GetImageAltText(ci);
            drowSiteFeature["SettingsUrl"] = feature.SettingsUrlRelative;
            // ClassName defaults to inactiveText and is cleared only for a feature whose
            // definition exists and is active.
            drowSiteFeature["ClassName"] = "inactiveText";
            drowSiteFeature["Description"] = feature.Definition.GetDescription(ci);

            // Three outcomes: a missing definition gives Error true with both Active and Inactive
            // false; an existing inactive feature gives Inactive true; an existing active one
            // gives Active true. Exactly one of Active, Inactive or Error is true in each row.
            if (feature.Definition.Exists)
            {
                drowSiteFeature["Error"] = false;
                drowSiteFeature["ErrorDescription"] = String.Empty;

                if (!feature.IsActive)
                {
                    drowSiteFeature["Active"] = false;
                    drowSiteFeature["Inactive"] = true;                    
                }
                else
                {
                    drowSiteFeature["Active"] = true;
                    drowSiteFeature["Inactive"] = false;
                    drowSiteFeature["ClassName"] = "";
                }
            }
            else
            {
                drowSiteFeature["Error"] = true;
                // The error text is taken from the global resource file lf.
                drowSiteFeature["ErrorDescription"] = HttpContext.GetGlobalResourceObject("lf", "ListFeaturesErrorNotInstalledNotActive");
                drowSiteFeature["Inactive"] = false;
                drowSiteFeature["Active"] = false;
            }

            return drowSiteFeature;
        }

        /// <summary>
        /// Build the datatable that will be used to display all the list-features
        /// </summary>
        /// <returns></returns>
        private DataTable BuildFeatureListDataTable()
        {
            //Columns of the datatable
            string[] tableColumns ={"FeatureId", "ImageUrl", "ImageAlt", "Title", "Description",
									"Active", "Inactive", "Error", "ErrorDescription", "ClassName", "SettingsUrl"};

            DataTable dtblFeatures = new DataTable();

            //Add columns
            foreach (string strColumnName in tableColumns)
            {
                // Every column is typed string, and the names must match the keys written in
                // BuildDataRowFromListFeature, because the DataRow indexer throws
                // ArgumentException for an unknown column name.
                dtblFeatures.Columns.Add(new DataColumn(strColumnName, typeof(string)));
            }

            //Add features to the table
            AddFeaturesToTable(ref dtblFeatures);

            //Locale of the table
            dtblFeatures.Locale = CultureInfo.CurrentUICulture;

            // The sort applies to DefaultView, which is the view a DataTable exposes when bound as
            // a data source, so the repeater shows rows ordered by title using the locale set
            // above, while the Rows collection keeps insertion order.
            dtblFeatures.DefaultView.Sort = "Title ASC";

            //Return the datatable
            return dtblFeatures;
        }

        #endregion
    }
}
