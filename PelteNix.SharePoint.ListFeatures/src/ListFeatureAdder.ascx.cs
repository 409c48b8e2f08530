using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using System.Data;
using System.Globalization;
using PelteNix.SharePoint.Helpers;

namespace PelteNix.SharePoint.ListFeatures
{
    public class ListFeatureAdder : UserControl
    {
        protected Label lblEmptyFeaturesText;
        protected Label lblPageDescription;
        protected Literal ltrlNameHeading;
        protected Literal ltrlStatusHeading;
        protected Repeater rptrFeatureList;

        /// <summary>
        /// Manages the event for the Add Feature button.
        /// </summary>
        protected void BtnAddFeature_Click(object objSender, EventArgs evtargs)
        {
            Button objAddFeatureButton = (Button)objSender;
            // The command argument carries the definition Id that
            // BuildDataRowFromFeatureDefinition stores for each row.
            Guid definitionId = new Guid(objAddFeatureButton.CommandArgument);
            ListFeatureDefinition definition = ListFeatureDefinition.Instantiate(definitionId);

            // The check is repeated at click time because the list may have changed since the page
            // was rendered.
            if(definition.CanBeAddedTo(SPContext.Current.List))
            {
                definition.AddTo(SPContext.Current.List);
            }

            // Reload the page to show the new faeture
            Page.ClientScript.RegisterStartupScript(
                GetType(),
                "SendReload",
                "window.opener.location.reload(true);",
                true);

            // Bind the repeater to the data table, rebuilt now the feature is added
            dtListFeatureDefinitionList = BuildFeatureListDataTable();
            rptrFeatureList.DataSource = FeatureListDataTable;
            rptrFeatureList.DataBind();

            // If repeater is empty display empty message
            if (FeatureListDataTable.Rows.Count == 0)
            {
                lblEmptyFeaturesText.Text = SPHttpUtility.HtmlEncode(SPResource.GetString("NoFeaturesText"));
            }
        }

        /// <summary>
        /// Binds the data to the feature list.
        /// </summary>
        protected override void OnLoad(EventArgs evtargs)
        {
            base.OnLoad(evtargs);

            // Child controls have to exist before the repeater and label are used.
            EnsureChildControls();
            
            // Bind the repeater to the data table
            rptrFeatureList.DataSource = FeatureListDataTable;
            rptrFeatureList.DataBind();

            // If repeater is empty display empty message
            if (FeatureListDataTable.Rows.Count == 0)
            {
                lblEmptyFeaturesText.Text = SPHttpUtility.HtmlEncode(SPResource.GetString("NoFeaturesText"));
            }
        }

        private DataTable FeatureListDataTable
        {
            get
            {
                // Built lazily once per request and cached, so OnLoad queries the definitions only
                // once.
                if (dtListFeatureDefinitionList == null)
                    dtListFeatureDefinitionList = BuildFeatureListDataTable();

                return dtListFeatureDefinitionList;
            }
        }
        private DataTable dtListFeatureDefinitionList;

        /// <summary>
        /// Queries and adds all available applications from site collection feature
        /// definitions to applicationsDataTable.
        /// </summary>
        /// <param name="dataTable">The reference to the data table used in the repeater.</param>
        private void AddItemsToTable(ref DataTable dataTable)
        {
            List<ListFeatureDefinition> listFeatureDefinitions =
                ListFeatureDefinition.GetListFeaturesDefinitions(SPContext.Current.Web);

            foreach (ListFeatureDefinition listFeatureDefinition in listFeatureDefinitions)
            {
                // Only features which can be added to this SPList can be added
                if (listFeatureDefinition.CanBeAddedTo(SPContext.Current.List))
                {
                    DataRow dataRow = BuildDataRowFromFeatureDefinition(listFeatureDefinition, dataTable);
                    dataTable.Rows.Add(dataRow);
                }
            }
        }

        /// <summary>
        /// Creates a new datarow and initializes it with the settings
        /// loaded from the feature definition file xml.
        /// </summary>
        /// <param name="featureDefinition">The definition of the feature to add to the user control.</param>
        /// <param name="dtblFeatures">The datatable of the user control.</param>
        /// <returns>A datarow containing settings for an user control item.</returns>
        private DataRow BuildDataRowFromFeatureDefinition(ListFeatureDefinition featureDefinition, DataTable dtblFeatures)
        {
            // use culture of user language instead of webculture
            CultureInfo culture = SPHelper.CurrentCultureInfo;

            DataRow dataRow = dtblFeatures.NewRow();
            dataRow["DefinitionId"] = featureDefinition.Id.ToString();
            dataRow["ImageUrl"] = featureDefinition.GetImageUrl(culture);
            dataRow["ImageAlt"] = featureDefinition.GetImageAltText(culture);
            dataRow["Title"] = featureDefinition.GetTitle(culture);
            dataRow["Description"] = featureDefinition.GetDescription(culture);
            return dataRow;
        }

        /// <summary>
        /// Creates a datatable containing all non existing applications.
        /// </summary>
        /// <returns>A datatable containing all available features.</returns>
        private DataTable BuildFeatureListDataTable()
        {
            string[] keys = { "DefinitionId", "ImageUrl", "ImageAlt", "Title", "Description" };
            DataTable dt = new DataTable();
            foreach (string key in keys)
            {
                // The column names must match the keys written in
                // BuildDataRowFromFeatureDefinition, and presumably the repeater bindings too.
                dt.Columns.Add(new DataColumn(key, typeof(string)));
            }
            
            AddItemsToTable(ref dt);
            dt.Locale = CultureInfo.CurrentUICulture;
            // Sorting applies only to DefaultView, so binding the DataTable directly shows the
            // rows in insertion order unless the binding goes through that view.
            dt.DefaultView.Sort = "Title ASC";
            return dt;
        }

    }
}
