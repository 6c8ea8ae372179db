public partial class ManageUser
{
    protected System.Web.UI.WebControls.Label lblHeader;
    protected System.Web.UI.WebControls.Label lblSubHeader;
    protected System.Web.UI.WebControls.Label lblInformation;
    protected System.Web.UI.WebControls.Label lblReqInfo;
    protected System.Web.UI.WebControls.Label lblError;
    protected System.Web.UI.WebControls.Label lblInfo;
    protected System.Web.UI.WebControls.Label lblUsername;
    protected System.Web.UI.WebControls.Label lblAlias;
    protected System.Web.UI.WebControls.Label lblFirstName;
    protected System.Web.UI.WebControls.Label lblLastName;
    protected System.Web.UI.WebControls.Label lblEMail;
    protected System.Web.UI.WebControls.Label lblLanguage;
    protected System.Web.UI.WebControls.Label lblLastLogin;
    protected System.Web.UI.WebControls.Label lblLastLoginTxt;
    protected System.Web.UI.WebControls.Label lblActive;
    protected System.Web.UI.WebControls.Label lblAdminUser;
    protected System.Web.UI.WebControls.Label lblViewAndModify;
    protected System.Web.UI.WebControls.Label lblCanTools;
    protected System.Web.UI.WebControls.Label lblCreateKeys;
    protected System.Web.UI.WebControls.Label lblReports;
    protected System.Web.UI.WebControls.Label lblDefaultProject;
    protected System.Web.UI.WebControls.Label lblProjects;
    protected System.Web.UI.WebControls.Label lblNoProjectsAssigned;
    protected System.Web.UI.WebControls.TextBox tbUsername;
    protected System.Web.UI.WebControls.TextBox tbAlias;
    protected System.Web.UI.WebControls.TextBox tbFirstName;
    protected System.Web.UI.WebControls.TextBox tbLastName;
    protected System.Web.UI.WebControls.TextBox tbEmail;
    protected System.Web.UI.WebControls.DropDownList ddlLanguages;
    protected System.Web.UI.WebControls.DropDownList ddlDefaultProject;
    protected System.Web.UI.WebControls.CheckBox chkActive;
    protected System.Web.UI.WebControls.CheckBox chkAdminUser;
    protected System.Web.UI.WebControls.CheckBox chkViewAndModify;
    protected System.Web.UI.WebControls.CheckBox chkCanTools;
    protected System.Web.UI.WebControls.CheckBox chkCreateKeys;
    protected System.Web.UI.WebControls.CheckBox chkReports;
    protected System.Web.UI.WebControls.HyperLink lbProjects;
    protected System.Web.UI.WebControls.HiddenField hfUserId;
    protected System.Web.UI.WebControls.HiddenField hfPageCount;
    protected System.Web.UI.WebControls.HiddenField hfDoDelete;
    protected System.Web.UI.WebControls.HiddenField hfDoReset;
    protected System.Web.UI.WebControls.HiddenField hfReloadProjects;
    protected System.Web.UI.WebControls.HiddenField hfProjectError;
    protected System.Web.UI.WebControls.HiddenField hfDeleteQuestion;
    protected System.Web.UI.WebControls.HiddenField hfResetQuestion;
    protected System.Web.UI.WebControls.LinkButton lbSave;
    protected System.Web.UI.WebControls.LinkButton lbCancel;
    protected System.Web.UI.WebControls.LinkButton lbDelete;
    protected System.Web.UI.WebControls.LinkButton lbResetPassword;
    protected System.Web.UI.WebControls.Image imgResetPassword;
    protected System.Web.UI.HtmlControls.HtmlTable TableLinks;
    protected System.Web.UI.WebControls.HyperLink hlChangePassword;
    protected System.Web.UI.WebControls.HyperLink hlCustomizeViewAndModifyScreen;
    protected System.Web.UI.WebControls.HyperLink hlUserSettings2;

    public new ASMaster Master
    {
        get
        {
            return (ASMaster)base.Master;
        }
    }
}
