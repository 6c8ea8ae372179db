public partial class frmSecuritySettings
{
    protected System.Web.UI.WebControls.Image imgHeader;
    protected System.Web.UI.WebControls.Label lblHeader;
    protected System.Web.UI.WebControls.Label lblInformation;
    protected System.Web.UI.WebControls.Label lblSubHeader;
    protected System.Web.UI.WebControls.Label lblReqInfo;
    protected System.Web.UI.WebControls.Label lblError;
    protected System.Web.UI.WebControls.Label lblInfo;
    protected System.Web.UI.WebControls.Label lblIPAdresses;
    protected System.Web.UI.WebControls.TextBox tbIPAdresses;
    protected System.Web.UI.WebControls.Label lblPassword;
    protected System.Web.UI.WebControls.TextBox tbPassword;
    protected System.Web.UI.WebControls.LinkButton lbSave;
    protected System.Web.UI.WebControls.LinkButton lbCancel;
    protected System.Web.UI.WebControls.HiddenField hfTmp;

    public new ASMaster Master
    {
        get
        {
            return (ASMaster)base.Master;
        }
    }
}
