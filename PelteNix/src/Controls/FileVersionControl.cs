namespace PelteNix.Controls
{
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Reflection;
    using PelteNix.Helpers;
    using System.IO;

    public class FileVersionControl : System.Web.UI.UserControl
    {
        /// <summary>
        /// The showInHtmlComment field.
        /// </summary>
        private bool showInHtmlComment = true;

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether [show in HTML comment].
        /// </summary>
        /// <value><c>true</c> if [show in HTML comment]; otherwise, <c>false</c>.</value>
        public bool ShowInHtmlComment
        {
            get{ return this.showInHtmlComment;}
            set{ this.showInHtmlComment = value;}
        }

        /// <summary>
        /// The assembly field.
        /// </summary>
        private string assembly;

        /// <summary>
        /// Gets or sets the assembly.
        /// </summary>
        /// <value>The assembly.</value>
        public string Assembly
        {
            get{ return this.assembly;}
            set{ this.assembly = value;}
        }

        #endregion

        protected override void Render(HtmlTextWriter writer)
        {
            // The comment markers wrap the output even when no assembly is set, which leaves an
            // empty comment.
            if (this.ShowInHtmlComment) writer.Write("<!-- ");

            if (!string.IsNullOrEmpty(this.Assembly))
            {
                // Assembly.Load throws for an unknown name rather than returning null, so a bad
                // name fails the render.
                Assembly loadedAssembly = System.Reflection.Assembly.Load(this.Assembly);
                if (loadedAssembly != null)
                {
                    string assemblyName = Path.GetFileName(loadedAssembly.Location);
                    string version = Helper.GetAssemblyFileVersion(loadedAssembly);
                    writer.Write("File version of {0}: {1}", assemblyName, version);
                }
            }

            if (this.ShowInHtmlComment) writer.WriteLine(" -->");
        }
    }
}
