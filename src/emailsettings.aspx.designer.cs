public partial class EmailSettings
{
    protected System.Web.UI.WebControls.Label lblHeader;
    protected System.Web.UI.WebControls.Label lblSubHeader;
    protected System.Web.UI.WebControls.Label lblInformation;
    protected System.Web.UI.WebControls.Label lblError;
    protected System.Web.UI.WebControls.Label lblServer;
    protected System.Web.UI.WebControls.Label lblPort;
    protected System.Web.UI.WebControls.Label lblAccount;
    protected System.Web.UI.WebControls.Label lblPassword;
    protected System.Web.UI.WebControls.Label lblRepetition;
    protected System.Web.UI.WebControls.Label lblSender;
    protected System.Web.UI.WebControls.TextBox tbServer;
    protected System.Web.UI.WebControls.TextBox tbPort;
    protected System.Web.UI.WebControls.TextBox tbAccount;
    protected System.Web.UI.WebControls.TextBox tbPassword;
    protected System.Web.UI.WebControls.TextBox tbRepetition;
    protected System.Web.UI.WebControls.TextBox tbSender;
    protected System.Web.UI.WebControls.HiddenField hfTmp;
    protected System.Web.UI.WebControls.LinkButton lbSave;
    protected System.Web.UI.WebControls.LinkButton lbCancel;

    public new ASMaster Master
    {
        get
        {
            return (ASMaster)base.Master;
        }
    }
}
