public partial class Tools
{
    protected global::System.Web.UI.WebControls.Label lblHeader;
    protected global::System.Web.UI.WebControls.Label lblError;
    protected global::System.Web.UI.HtmlControls.HtmlTable tblTools;
    protected global::System.Web.UI.WebControls.HiddenField hfAction;

    public new ASMaster Master
    {
        get
        {
            return (ASMaster)base.Master;
        }
    }
}
