// The control fields of EditKey.ascx (the designer half of LPWASEditKey).
namespace LPWASInterface
{
    public partial class LPWASEditKey
    {
        protected global::System.Web.UI.WebControls.Label lblError;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow trLE1;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow trLE2;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow trPM;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow trK;
        protected global::System.Web.UI.HtmlControls.HtmlTableCell tdRS;
        protected global::System.Web.UI.WebControls.Label lblProjectname;
        protected global::System.Web.UI.WebControls.Label lblModuleId;
        protected global::System.Web.UI.WebControls.Label lblKeytype;
        protected global::System.Web.UI.WebControls.Label lblTheKey;
        protected global::System.Web.UI.WebControls.Label lblTries;
        protected global::System.Web.UI.WebControls.Label lblMaxTries;
        protected global::System.Web.UI.WebControls.Label lblCheckLicenceDays;
        protected global::System.Web.UI.WebControls.Label lblIsLocked;
        protected global::System.Web.UI.WebControls.Label lblCancelCheck;
        protected global::System.Web.UI.WebControls.Label lblModified;
        protected global::System.Web.UI.WebControls.Label lblCreated;
        protected global::System.Web.UI.WebControls.Label lblNotice;
        protected global::System.Web.UI.WebControls.Label lblReseller;
        protected global::System.Web.UI.WebControls.Label lblExternalGroup;
        protected global::System.Web.UI.WebControls.Label lblExternalId;
        protected global::System.Web.UI.WebControls.Label lblCustomernameAct;
        protected global::System.Web.UI.WebControls.Label lblEmailAct;
        protected global::System.Web.UI.WebControls.Label lblProjectnameTxt;
        protected global::System.Web.UI.WebControls.Label lblModuleIdTxt;
        protected global::System.Web.UI.WebControls.Label lblKeytypeTxt;
        protected global::System.Web.UI.WebControls.Label lblTheKeyTxt;
        protected global::System.Web.UI.WebControls.Label lblTriesTxt;
        protected global::System.Web.UI.WebControls.Label lblModifiedTxt;
        protected global::System.Web.UI.WebControls.Label lblCreatedTxt;
        protected global::System.Web.UI.WebControls.Label lblExternalGroupTxt;
        protected global::System.Web.UI.WebControls.Label lblExternalIdTxt;
        protected global::System.Web.UI.WebControls.Label lblCustomernameActTxt;
        protected global::System.Web.UI.WebControls.CheckBox chkIsLocked;
        protected global::System.Web.UI.WebControls.CheckBox chkCancelCheckLic;
        protected global::System.Web.UI.WebControls.TextBox tbMaxTries;
        protected global::System.Web.UI.WebControls.TextBox tbCheckLicenceDays;
        protected global::System.Web.UI.WebControls.TextBox tbNotice;
        protected global::System.Web.UI.WebControls.TextBox tbReseller;
        protected global::System.Web.UI.WebControls.HyperLink hlCreatedBy;
        protected global::System.Web.UI.WebControls.HyperLink hlModifiedBy;
        protected global::System.Web.UI.WebControls.HyperLink hlCustomernameAct;
        protected global::System.Web.UI.WebControls.HyperLink hlEmailAct;
        protected global::System.Web.UI.WebControls.HiddenField hfCustomerResult;
        protected global::System.Web.UI.WebControls.HiddenField hfDeleteKeyQuestion;
        protected global::System.Web.UI.WebControls.LinkButton lbSave;
        protected global::System.Web.UI.WebControls.LinkButton lbCancel;
        protected global::System.Web.UI.WebControls.LinkButton lbDelete;
        protected global::System.Web.UI.WebControls.Image imgDelete;
        protected global::System.Web.UI.WebControls.ImageButton imgbtnClearCustomer;
    }
}
