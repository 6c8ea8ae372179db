public partial class AddActivationRequest
{
    protected global::System.Web.UI.WebControls.Label lblHeader;
    protected global::System.Web.UI.WebControls.Label lblSubHeader;
    protected global::System.Web.UI.WebControls.Label lblInformation;
    protected global::System.Web.UI.WebControls.Label lblReqInfo;
    protected global::System.Web.UI.WebControls.Label lblError;
    protected global::System.Web.UI.WebControls.Label lblInfo;
    protected global::System.Web.UI.HtmlControls.HtmlTable tblAddActivationRequest;
    protected global::System.Web.UI.HtmlControls.HtmlTableCell TRProjectname;
    protected global::System.Web.UI.WebControls.Label lblProjectname;
    protected global::System.Web.UI.WebControls.DropDownList ddlProjects;
    protected global::System.Web.UI.HtmlControls.HtmlTableRow TRModuleID;
    protected global::System.Web.UI.HtmlControls.HtmlTableCell TDModuleID;
    protected global::System.Web.UI.WebControls.Label lblModuleID;
    protected global::System.Web.UI.WebControls.DropDownList ddlModules;
    protected global::System.Web.UI.HtmlControls.HtmlTableCell TREntryKey;
    protected global::System.Web.UI.WebControls.Label lblEntrykey;
    protected global::System.Web.UI.WebControls.TextBox tbEntrykey;
    protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvEntrykey;
    protected global::System.Web.UI.HtmlControls.HtmlTableCell TRCustomername;
    protected global::System.Web.UI.WebControls.Label lblCustomername;
    protected global::System.Web.UI.WebControls.TextBox tbCustomername;
    protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvCustomername;
    protected global::System.Web.UI.HtmlControls.HtmlTableCell TREmail;
    protected global::System.Web.UI.WebControls.Label lblEMail;
    protected global::System.Web.UI.WebControls.TextBox tbEmail;
    protected global::System.Web.UI.HtmlControls.HtmlTableRow trOEM;
    protected global::System.Web.UI.HtmlControls.HtmlTableCell TROEMName;
    protected global::System.Web.UI.WebControls.Label lblOEMname;
    protected global::System.Web.UI.WebControls.TextBox tbOEMname;
    protected global::System.Web.UI.WebControls.Label lblReseller;
    protected global::System.Web.UI.WebControls.TextBox tbReseller;
    protected global::System.Web.UI.WebControls.Label lblVersion;
    protected global::System.Web.UI.WebControls.TextBox tbVersion;
    protected global::System.Web.UI.WebControls.Label lblCopyProtection;
    protected global::System.Web.UI.WebControls.CheckBox chkCopyProtection;
    protected global::System.Web.UI.WebControls.Label lblInstCode;
    protected global::System.Web.UI.WebControls.Label lblInstCodeDescription;
    protected global::System.Web.UI.WebControls.Label lblReactivationDescription;
    protected global::LPWASInterface.DropDownMultiBox ddmbInstCodes;
    protected global::System.Web.UI.WebControls.Label lblCustomer;
    protected global::System.Web.UI.WebControls.TextBox tbCustomer;
    protected global::System.Web.UI.WebControls.HiddenField hfCustomerResult;
    protected global::System.Web.UI.WebControls.LinkButton lbSave;
    protected global::System.Web.UI.WebControls.LinkButton lbCancel;
    protected global::System.Web.UI.WebControls.Label lblKeyHeader;
    protected global::System.Web.UI.WebControls.Label lblKeys;
    protected global::System.Web.UI.WebControls.HiddenField hfRaiseMaxTries;
    protected global::System.Web.UI.WebControls.HiddenField hfRaiseMaxTriesConfirm;
    protected global::System.Web.UI.WebControls.HiddenField hfRaiseMaxTriesConfirmResult;

    public new ASMaster Master
    {
        get
        {
            return (ASMaster)base.Master;
        }
    }
}
