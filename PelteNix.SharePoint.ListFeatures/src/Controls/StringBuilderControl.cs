/*
 * Collects markup in a StringBuilder that callers append to, then writes the builder's whole
 * contents unchanged to the output when the control renders.
 */
namespace PelteNix.SharePoint.ListFeatures.Controls {
  using System.Text;
  using System.Web;
  using System.Web.UI;

  public class StringBuilderControl : Control {
    private StringBuilder stringBuilder;

    public StringBuilder StringBuilder {
      get { return stringBuilder; }
      set { stringBuilder = value; }
    }

    public StringBuilderControl() {
      this.StringBuilder = new StringBuilder();
    }

    protected override void Render(HtmlTextWriter writer) {
      writer.Write(this.StringBuilder);
    }
  }
}
